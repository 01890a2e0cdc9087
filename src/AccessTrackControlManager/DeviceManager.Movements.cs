/*
 * Turns each verification event from a connected device into a recorded movement and, where this
 * process drives the door, into a grant or deny relay command. ProcessNewMoviment finds the
 * DeviceConnection by commonIdDevice and decides whether the enrolled number is a visitor. It then
 * sets the movement fields on the Doors object and routes the event to one of four registrars.
 * RegisterEmployeeMoviment and RegisterVisitorMoviment only record movements from the type already
 * set on the door, while RegisterProcessedEmployeeMoviment and RegisterProcessedVisitorMoviment
 * check access themselves, can change parking occupancy and can fire relays. Each registrar leaves
 * its result in EmpMoviments or VisitorMovs, and the MovimentType read back from them decides
 * whether zone capacity is checked again. DisconnectAllDevices closes every connection in the
 * device list and logs each failure without stopping.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Windows.Forms;

using AccessLogic;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DeviceConnections;

using AccessUtils;

using log4net;
using System.Linq;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        #region Methods

        #region Notification Events

        #region Access Manipulation Events

        /// <summary>
        /// processNewMovimentInfo
        /// </summary>
        private void ProcessNewMoviment(int attState, int enrollNumber, string idDevice, string ipAdress, DateTime movimentDate,
            string deviceName, int verifyMethod, AccessLogic.AccessDevices.Doors accessDoor, bool accessDoneByDoor,
            AccessLogic.AccessEntities.CardRequisition cardReq, Hashtable digitalInput, string commonIdDevice, int doorID,
            int tnaEvent, int eventType, string workCode)
        {
            // Any exception in the processing below is caught and logged at the end, so the method
            // never throws to its caller; in that case the closing LCD write is skipped.
            try
            {
                // The connection is looked up by commonIdDevice, while idDevice is the key passed
                // to the data-layer and relay calls below.
                DeviceConnection objDevice = (DeviceConnection)this._deviceList[commonIdDevice];

                //Check if the moviment is of a visitor;
                Visitors objVis = new Visitors(_acTrack.DataLayer);
                // Visitor status is decided once here and selects the visitor or employee branch
                // on every path that follows.
                bool isVisitor = objVis.IsVisitor(enrollNumber);

                AccessUtils.AccessUtils.Log.Debug("device_OnVerifyUser - " + deviceName + ": " + enrollNumber + "|"
                                + movimentDate.ToString("yyyy-MM-dd HH:mm:ss") + "| visitor: " + isVisitor);

                //Check Employee Access
                Employees objEmp = new Employees(_acTrack.DataLayer);
                // The employee is loaded by enrollment number up front; RegisterEmployeeMoviment
                // calls LoadEmployeeData again and acts on that result itself.
                objEmp.LoadEmployeeData(enrollNumber);


                // The message written back to the device LCD at the end of both the -1 path and
                // the normal path; it stays empty unless a keyboard manager is registered under
                // commonIdDevice.
                string defaultKBMessage = string.Empty;
                if (_devicesKeyManagers != null)
                    if (_devicesKeyManagers.ContainsKey(commonIdDevice))
                        defaultKBMessage = ((KimaldiKeyboardManager.KeyboardManager)_devicesKeyManagers[commonIdDevice]).DefaultLCDMessage;

                // Passed to the Processed registrars as their mustCheckAccessSchedules argument,
                // so every call from this method asks for schedules to be checked.
                bool mustShowGrantedAccess = true;

                // Enrollment number -1 is handled as an unknown user: the deny relay fires, the
                // LCD is reset and the method returns without recording any movement.
                if (enrollNumber == -1)
                {
                    AccessUtils.AccessUtils.Log.Warn("HasEmployeeAccess : Employee nr -1 dont exist! ");

                    _acTrack.Devs.DenyAccess(idDevice, objDevice, accessDoor.RelayDenyNumber);

                    if (objDevice.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.AdmsSuprema || objDevice.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.AdmsVirdi)
                    {
                        string doorName = "";
                        try
                        {
                            doorName = objDevice.getDoorName();
                        }
                        catch (Exception exDoorLPR)
                        {
                            AccessUtils.AccessUtils.Log.Warn("HasEmployeeAccess : First - objDevice.getDoorName() Error! " + exDoorLPR.Message);
                        }
                    }
                    

                    // The default message is restored here because the early return below skips
                    // the reset at the end of the method.
                    objDevice.WriteToLCD(0, 0, defaultKBMessage);
                    return;
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Debug("User exists!");

                    //Define open/close door moviment flag
                    accessDoor.MovimentType = "-1";

                    // Outside this branch MovimentType stays "-1", which the plain registrars read
                    // as "let the device schedule decide". For NPR6K and NPR6000S, attState 0 or 1
                    // sets DoorMovimentType, which the parking logic compares against; any other
                    // attState leaves DoorMovimentType as it came in.
                    if (objDevice.DeviceType == DeviceConnection.DevicesType.NPR6K || objDevice.DeviceType == DeviceConnection.DevicesType.NPR6000S)
                    {
                        if (attState == 0)
                        {
                            //entry
                            accessDoor.MovimentType = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
                            accessDoor.DoorMovimentType = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";
                        }
                        else if (attState == 1)
                        {
                            accessDoor.MovimentType = "15fdeb65-f005-4af2-bce3-b65007b2044a";
                            accessDoor.DoorMovimentType = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                        }

                        // The MovimentType set just above is always replaced here, so for these
                        // devices only DoorMovimentType keeps the attState value. eventType 20–25,
                        // 27–31, 33–37 or 102 gives 1915450a…, the type the registrars pair with
                        // denied motives; any other code, such as 26 or 32, gives 36fed3ea…, which
                        // they pair with granted motives.
                        if ((eventType >= 20 && eventType <= 25) || (eventType >= 27 && eventType <= 31) ||
                            (eventType >= 33 && eventType <= 37) || eventType == 102)
                        {
                            accessDoor.MovimentType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                        }
                        else
                        {
                            accessDoor.MovimentType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                        }

                        // A doorID of 0 or less keeps the DoorName already on accessDoor;
                        // otherwise the first row of the per-door lookup replaces it, and an empty
                        // lookup leaves it unchanged.
                        if (doorID > 0)
                        {
                            DataTable dtDoorNames = _acTrack.Devs.GetInbioDoorName(idDevice, doorID);
                            if (dtDoorNames != null && dtDoorNames.Rows.Count > 0)
                            {
                                accessDoor.DoorName = dtDoorNames.Rows[0]["doorName"].ToString();
                            }
                        }
                    }

                    // Starts at the 1915450a… type; each branch below overwrites it with the type
                    // of the movement object its registrar leaves behind.
                    string doorMov = "1915450a-6903-4e24-9bfc-ef107adb1c11";

                    //Check if device don't need to process the moviment by accesslog
                    if (!AccessLogic.AccessDevices.Devices.MustDeviceProcessMoviments(_acTrack.Devs.DtDevices, idDevice))
                    {
                        // When MustDeviceProcessMoviments returns false, nothing on this path
                        // fires a relay. Anviz, C3, NPR6K and NPR6000S go to the plain registrars,
                        // and other device types go to the Processed registrars with
                        // mustOpenCloseDoor false.
                        AccessUtils.AccessUtils.Log.Debug("devices does not need to process moviments");

                        //Process Moviments by device
                        if (objDevice.DeviceType == DeviceConnection.DevicesType.Anviz ||
                            objDevice.DeviceType == DeviceConnection.DevicesType.C3 ||
                            objDevice.DeviceType == DeviceConnection.DevicesType.NPR6K ||
                            objDevice.DeviceType == DeviceConnection.DevicesType.NPR6000S)
                        {
                            if (!isVisitor) // Employee
                            {
                                AccessUtils.AccessUtils.Log.Debug("process employee on device ANVIZ, C3 or Inbio");

                                // Records the movement using the type already set on accessDoor;
                                // afterwards EmpMoviments holds the new movement, and its type is
                                // copied into doorMov.
                                RegisterEmployeeMoviment(objEmp, enrollNumber, movimentDate, idDevice, accessDoor, verifyMethod, doorID, eventType, workCode);

                                doorMov = ((Moviments)objEmp.EmpMoviments).MovimentType.ToString();
                            }
                            else   // Visitor
                            {
                                AccessUtils.AccessUtils.Log.Debug("process visitor on device ANVIZ, C3 or Inbio");

                                // cardReq.CardNumber is read here, so the visitor path needs a
                                // non-null card requisition.
                                RegisterVisitorMoviment(objVis, movimentDate, enrollNumber, idDevice, accessDoor, verifyMethod, cardReq.CardNumber, doorID);

                                #region Create Visitor Movements by Master Card                                
                                // If the visitor is flagged allowMasterAssociation, objVis is
                                // reloaded with the first visitor associated under it, so the
                                // visitor data it holds afterwards belongs to that dependent. A
                                // lookup that finds no rows leaves objVis unchanged, and any error
                                // is only logged.
                                try
                                {
                                    DataTable dtVis = objVis.GetVisitor(objVis.IdVisitors, false);
                                    if (dtVis != null && dtVis.Rows.Count > 0)
                                    {
                                        if (Convert.ToBoolean(dtVis.Rows[0]["allowMasterAssociation"]))
                                        {
                                            //Get dependent visitors
                                            DataTable dtVisUsd = objVis.GetVisitorsAssociationsUnder(objVis.IdVisitors);
                                            if (dtVisUsd != null && dtVisUsd.Rows.Count > 0)
                                            {
                                                DataTable dtDepVis = objVis.GetVisitor(dtVisUsd.Rows[0]["idVisitorsUnder"].ToString(), false);
                                                if (dtDepVis != null && dtDepVis.Rows.Count > 0)
                                                {
                                                    // The number column is converted through its string
                                                    // form; a non-numeric value throws into the local
                                                    // catch.
                                                    objVis.LoadVisitorData(Convert.ToInt32(dtDepVis.Rows[0]["number"].ToString()));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AccessUtils.AccessUtils.Log.Error("", ex);
                                }
                                #endregion

                                doorMov = ((Moviments)objVis.VisitorMovs).MovimentType.ToString();
                            }
                        }
                        else
                        {
                            if (!isVisitor) // Employee
                            {
                                // mustOpenCloseDoor is false here, so access is evaluated and
                                // logged but no relay is triggered.
                                RegisterProcessedEmployeeMoviment(enrollNumber, movimentDate, idDevice, verifyMethod,
                                    accessDoor, accessDoneByDoor, objEmp, objDevice, deviceName, false,
                                    mustShowGrantedAccess, commonIdDevice, doorID, tnaEvent, eventType, attState, workCode);
                                doorMov = ((Moviments)objEmp.EmpMoviments).MovimentType.ToString();
                            }
                            else   // Visitor
                            {
                                RegisterProcessedVisitorMoviment(objVis, cardReq, enrollNumber, movimentDate, idDevice,
                                     verifyMethod, accessDoor, accessDoneByDoor, deviceName, objDevice, false, mustShowGrantedAccess, commonIdDevice, doorID);
                                doorMov = ((Moviments)objVis.VisitorMovs).MovimentType.ToString();
                            }
                        }
                    }
                    else
                    {
                        // When this process must handle the movements, employees and visitors both
                        // go through the Processed registrars with mustOpenCloseDoor true. Their
                        // access result then fires the grant or deny relay, except that employee
                        // events on AdmsSuprema and AdmsVirdi devices get no relay command.
                        AccessUtils.AccessUtils.Log.Debug("MustDeviceProcessMoviments: else");
                        //Process Moviments by Accesstrack Application
                        if (!isVisitor) // Employee
                        {
                            AccessUtils.AccessUtils.Log.Debug("is employee");
                            RegisterProcessedEmployeeMoviment(enrollNumber, movimentDate, idDevice, verifyMethod, accessDoor, accessDoneByDoor,
                                objEmp, objDevice, deviceName, true, mustShowGrantedAccess,
                                commonIdDevice, doorID, tnaEvent, eventType, attState, workCode);
                            doorMov = ((Moviments)objEmp.EmpMoviments).MovimentType.ToString();
                        }
                        else   // Visitor
                        {
                            AccessUtils.AccessUtils.Log.Debug("is visitor");
                            RegisterProcessedVisitorMoviment(objVis, cardReq, enrollNumber, movimentDate, idDevice, verifyMethod, accessDoor,
                                accessDoneByDoor, deviceName, objDevice, true, mustShowGrantedAccess, commonIdDevice, doorID);
                            doorMov = ((Moviments)objVis.VisitorMovs).MovimentType.ToString();
                        }
                    }

                    // The zone capacity check runs only when the final movement has the 36fed3ea…
                    // type, the one the registrars pair with granted motives.
                    if (doorMov == "36fed3ea-aede-4fa4-b826-b2e647d372b4")
                    {
                        CheckAccessZoneCapacity(idDevice, "");
                    }
                }

                // Restores the default LCD message after normal processing.
                objDevice.WriteToLCD(0, 0, defaultKBMessage);
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("ProcessNewMoviment error: " + ex.Message, ex);
            }


        }

        /// <summary>
        /// Checks visitor access itself and, when mustOpenCloseDoor is true, fires either the grant
        /// relay or the deny relay. A parking-lot controller whose lot is at or over capacity
        /// forces a denial without calling HasVisitorAccess. The method ends with the same
        /// master-card reload as ProcessNewMoviment.
        /// </summary>
        private void RegisterProcessedVisitorMoviment(Visitors objVis, CardRequisition cardReq, int enrollNumber, DateTime movimentDate,
            string idDevice, int verifyMethod, AccessLogic.AccessDevices.Doors accessDoor, bool accessDoneByDoor,
            string deviceName, DeviceConnection objDevice, bool mustOpenCloseDoor, bool mustCheckAccessSchedules, string commonIdDevice, int doorID)
        {
            if (DateTime.Now < _lastBioMaxLastVisitorProcess.AddSeconds(3))
            {
                AccessUtils.AccessUtils.Log.Debug("Ignore moviment");
            }
            _lastBioMaxLastVisitorProcess = DateTime.Now;


            AccessUtils.AccessUtils.Log.Debug("RegisterProcessedVisitorMoviment");
            // CardReq must be set before the access check, because HasVisitorAccess receives
            // objVis.CardReq.CardNumber.
            objVis.CardReq = cardReq;
            // A movement already logged for the same enrollment number and timestamp returns
            // before any check, so a repeated event neither grants nor denies.
            if (_acTrack.VisitorMoviments.IsDuplicatedMovementLog(enrollNumber, movimentDate))
            {
                AccessUtils.AccessUtils.Log.Warn("Visitor nr : " + enrollNumber + " Moviment ignored ! moviment date : " + movimentDate.ToString("yyyy-MM-dd HH:mm:ss"));
                return;
            }

            bool mustCheckParking = true;

            //Check if is PLOT device and if its full
            if (Devices.IsParkingLotControler(_acTrack.Devs.DtDevices, idDevice))
            {
                // Occupancy comes from the lot bound to idDevice. For example, ActualOcupation 50
                // with MaxCapacity 50 meets the >= test, and the visitor is then denied without
                // HasVisitorAccess being called.
                ParkingLots objPLots = _acTrack.ParkingLots;

                objPLots.LoadParkingLotsDataByDevice(idDevice);
                if (objPLots.ActualOcupation >= objPLots.MaxCapacity)
                {
                    AccessUtils.AccessUtils.Log.Debug("Parking Lot actual ocupation " + objPLots.ActualOcupation + " > " + objPLots.MaxCapacity);
                    mustCheckParking = false;
                }
            }

            bool hasVisitorAccess;
            if (mustCheckParking)
            {
                AccessUtils.AccessUtils.Log.Debug("check if visitor has access");

                // Get Visitors Access                
                int visitorAccess = objVis.HasVisitorAccess(enrollNumber, idDevice, movimentDate, verifyMethod, accessDoor,
                     _acTrack.Param.AllowAccessOnHolidays, accessDoneByDoor, false, _acTrack.Param.ToleranceEntry, _acTrack.Param.ToleranceOut, mustCheckAccessSchedules,
                     objVis.CardReq.CardNumber, _acTrack.Param.IsAntiPassback, doorID, _acTrack.DataLayer.VerifyQualeno,
                     Devices.GetDeviceTypeOids(objDevice.DeviceType), false, false);
                // HasVisitorAccess returns an int: 0 or more counts as access, and any negative
                // value counts as refusal.
                hasVisitorAccess = visitorAccess >= 0;
            }
            else
            {
                hasVisitorAccess = false;
            }

            if (mustOpenCloseDoor)
            {
                if (hasVisitorAccess == true)
                {
                    // nTimes is 1, so the loop runs once and never reaches the 5000 ms sleep. With
                    // a larger nTimes the grant relay would fire that many times, sleeping before
                    // each repeat.
                    for (int i = 0, nTimes = 1, tSleep = 5000; i < nTimes; i++)
                    {
                        if (i != 0)
                        {
                            Thread.Sleep(tSleep);
                        }

                        _acTrack.Devs.GrantAccess(idDevice, objDevice, accessDoor.RelayNumber, -1);
                    }
                }
                else
                {
                    // Denial drives the door's separate RelayDenyNumber, not RelayNumber.
                    _acTrack.Devs.DenyAccess(idDevice, objDevice, accessDoor.RelayDenyNumber);
                }
            }

            #region Create Visitor Movements by Master Card
            // Same master-card step as in ProcessNewMoviment: for a flagged visitor, objVis
            // reloads the first dependent's data; failures are logged and swallowed.
            try
            {
                DataTable dtVis = objVis.GetVisitor(objVis.IdVisitors, false);
                if (dtVis != null && dtVis.Rows.Count > 0)
                {
                    if (Convert.ToBoolean(dtVis.Rows[0]["allowMasterAssociation"]))
                    {
                        //Get dependent visitors
                        DataTable dtVisUsd = objVis.GetVisitorsAssociationsUnder(objVis.IdVisitors);
                        if (dtVisUsd != null && dtVisUsd.Rows.Count > 0)
                        {
                            DataTable dtDepVis = objVis.GetVisitor(dtVisUsd.Rows[0]["idVisitorsUnder"].ToString(), false);
                            if (dtDepVis != null && dtDepVis.Rows.Count > 0)
                            {
                                objVis.LoadVisitorData(Convert.ToInt32(dtDepVis.Rows[0]["number"]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("", ex);
            }
            #endregion

        }

        /// <summary>
        /// Checks employee access and, when mustOpenCloseDoor is true and the device is neither
        /// AdmsSuprema nor AdmsVirdi, grants or denies through the relays, moving parking occupancy
        /// on grants. A duplicate log returns early, and every exception is logged instead of
        /// rethrown.
        /// </summary>
        private void RegisterProcessedEmployeeMoviment(int enrollNumber, DateTime movimentDate, string idDevice,
            int verifyMethod, AccessLogic.AccessDevices.Doors accessDoor, bool accessDoneByDoor, Employees objEmp,
            DeviceConnection objDevice, string deviceName, bool mustOpenCloseDoor, bool mustCheckAccessSchedules, string commonIdDevice,
            int doorID, int tnaEvent, int eventType, int attState, string workCode)
        {
            AccessUtils.AccessUtils.Log.Debug("RegisterProcessedEmployeeMoviment");
            try
            {
                // An event with the same enrollment number and timestamp as an already logged
                // movement is dropped before any access check or relay action.
                if (_acTrack.EmployeeMoviments.IsDuplicatedMovimentLog(enrollNumber, movimentDate))
                {
                    AccessUtils.AccessUtils.Log.Warn("Employee nr : " + enrollNumber + " Moviment ignored ! moviment date : " + movimentDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    return;
                }
                
                // This is the shared ParkingLots instance from _acTrack; the Increment, Decrement
                // and UpdateActualOcupation calls further down act on whatever data was last
                // loaded into it.
                ParkingLots objPLots = _acTrack.ParkingLots;

                bool mustCheckParking = true;
                bool checkPLotsAccess = true;

                // On a parking-lot controller, checkPLotsAccess is cleared when the attState-0
                // door type arrives at a full lot or the attState-1 door type arrives at an empty
                // one. Group "02" is exempt from both tests. The flag goes to HasEmployeeAccess,
                // which makes the decision, instead of causing a denial here.
                if (Devices.IsParkingLotControler(_acTrack.Devs.DtDevices, idDevice))
                {
                    objPLots.LoadParkingLotsDataByDevice(idDevice);
                    string isOperator = objEmp.GetEmployeeGroupFromNumber(enrollNumber);
                    // This second load uses the lot id held in _in_Out_Sequence.PLotSensors, and
                    // the capacity tests run only when it returns true.
                    bool plotsLoaded = objPLots.LoadParkingLotsData(_in_Out_Sequence.PLotSensors.IdParkingLots);

                    if (plotsLoaded)
                    {
                        // Equality test: for example, ActualOcupation 50 with MaxCapacity 50 and
                        // the attState-0 door type clears checkPLotsAccess for any group other
                        // than "02".
                        if (objPLots.ActualOcupation == objPLots.MaxCapacity 
                            && accessDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b"  && isOperator != "02")
                        {
                            AccessUtils.AccessUtils.Log.Debug("Parking Lot actual ocupation " + objPLots.ActualOcupation + " ==" + objPLots.MaxCapacity);
                            checkPLotsAccess = false;
                        }

                        if (objPLots.ActualOcupation == 0 && 
                            accessDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae" && isOperator != "02")
                        {
                            AccessUtils.AccessUtils.Log.Debug("Parking Lot actual ocupation " + objPLots.ActualOcupation + " == 0");
                            checkPLotsAccess = false;
                        }
                    }
                }

                // From here on, mustCheckParking holds the HasEmployeeAccess result, and that
                // result decides both the gate update and the grant or deny.
                if (mustCheckParking)
                {
                    mustCheckParking = objEmp.HasEmployeeAccess(enrollNumber, idDevice, movimentDate, verifyMethod, accessDoor,
                        _acTrack.Param.AllowAccessOnHolidays, _acTrack.Param.AllowAccessOnVacations,
                        _acTrack.Param.AllowAccessOnAbsences, accessDoneByDoor,
                        _acTrack.Param.ToleranceEntry, _acTrack.Param.ToleranceOut, mustCheckAccessSchedules, checkPLotsAccess, 
                        doorID, tnaEvent, eventType, attState, workCode, _acTrack.DataLayer.VerifyQualeno, false);
                }


                if (mustCheckParking)
                {
                    // On granted access, the first gate linked to the device gets its last-open
                    // time set to now, whether or not a relay fires below.
                    DataTable dtGates = _acTrack.Gates.GetGatesDetailsByDevice(idDevice);
                    if (dtGates != null && dtGates.Rows.Count > 0)
                    {
                        _acTrack.Gates.UpdateGatesLastOpen(dtGates.Rows[0]["idGates"].ToString(), DateTime.Now);
                    }
                }

                // AdmsSuprema and AdmsVirdi devices get no grant or deny command here, even when
                // mustOpenCloseDoor is true.
                if (mustOpenCloseDoor && 
                    (objDevice.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.AdmsSuprema
                        && objDevice.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.AdmsVirdi
                    )
                )
                {
                    if (mustCheckParking)
                    {
                        // Occupancy changes only on grants at a parking-lot controller: +1 for the
                        // attState-0 door type and −1 for the attState-1 type, each saved
                        // immediately by UpdateActualOcupation. Group "02" leaves the count
                        // unchanged.
                        if (Devices.IsParkingLotControler(_acTrack.Devs.DtDevices, idDevice))
                        {
                            string isOperator = objEmp.GetEmployeeGroupFromNumber(enrollNumber);
                            if ((accessDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b") && mustCheckParking && isOperator != "02")
                            {
                                objPLots.IncrementActualOcupation();
                                objPLots.UpdateActualOcupation();
                            }
                            else if ((accessDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae") && mustCheckParking && isOperator != "02")
                            {
                                objPLots.DecrementActualOcupation();
                                objPLots.UpdateActualOcupation();
                            }

                        }
                        AccessUtils.AccessUtils.Log.Debug("Employee nr : " + enrollNumber + " Access GRANTED ");
                        _acTrack.Devs.GrantAccess(idDevice, objDevice, accessDoor.RelayNumber, -1);
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("Employee nr : " + enrollNumber + " Access DENIED ");
                        _acTrack.Devs.DenyAccess(idDevice, objDevice, accessDoor.RelayDenyNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error RegisterProcessedEmployeeMoviment: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Records a visitor movement without touching any relay. An unknown enrollNumber gets a
        /// 1915450a… movement with the not-identified motive under visitor id "1", and no log row
        /// or AddMoveDB call follows. A known visitor gets a log row and a movement saved by
        /// AddMoveDB, and either result is left in objVisitor.VisitorMovs.
        /// </summary>
        private void RegisterVisitorMoviment(Visitors objVisitor, DateTime date, int enrollNumber, string idDevice, AccessLogic.AccessDevices.Doors accessDoor, int verifyMethod, string cardNumber, int doorID)
        {
            AccessUtils.AccessUtils.Log.Debug("RegisterVisitorMoviment");

            string movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
            string moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);

            if (!objVisitor.LoadVisitorData(enrollNumber))
            {
                AccessUtils.AccessUtils.Log.Warn("HasVisitorsAccess : Visitors nr " + enrollNumber + " is not identify: idDev " + idDevice + ", idDoor : " + accessDoor.IdDoor);

                objVisitor.VisitorMovs = new VisitorMoviments(_acTrack.DataLayer,
                        "1", date.Day, date.Month, date.Year, date, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice,
                        string.Empty, false, AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedVisitorNotIdentify),
                        accessDoor, accessDoor.DoorMovimentType, cardNumber, doorID);
            }
            else
            {
                // A MovimentType of "-1" means the device schedule decides. Access is granted only
                // when AllowAcess and IsMovementInSchedule are both true, and the granted motive
                // then gets the schedule's hour interval appended. A denial reports inactivity
                // first, otherwise out-of-schedule.
                if (accessDoor.MovimentType == "-1")
                {
                    // Resets the shared DevicesSchedules instance before it is used again for this
                    // device and date.
                    _acTrack.DevicesSchedules.InitializeThisClassVariables();

                    // Check Entry/Exite Schedules
                    DevicesSchedules objDevSch = _acTrack.DevicesSchedules;
                    bool isMovementInSchedule = objDevSch.IsMovementInSchedule(idDevice, date, ref objDevSch);

                    if (objVisitor.AllowAcess & isMovementInSchedule)
                    {
                        movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                        moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedSchedule) + objDevSch.GetStringHourInterval();
                    }
                    else
                    {
                        movType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                        if (!objVisitor.AllowAcess)
                        {
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedIsInactive);
                        }
                        else
                        {
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.VisitorOutOfSchedule);
                        }
                    }
                }
                else
                {
                    // Any other preset type is mapped here: 36fed3ea… keeps its value with the
                    // granted motive, and every other value becomes 1915450a… with the denied
                    // motive.
                    if (accessDoor.MovimentType == "36fed3ea-aede-4fa4-b826-b2e647d372b4")
                    {
                        movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                        moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);
                    }
                    else
                    {
                        movType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                        moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedMove);
                    }
                }

                AccessUtils.AccessUtils.Log.Debug("AddMovimentsVisitorLogs");
                // The raw log row is written before the movement object and carries the door's
                // DoorMovimentType and the card number.
                _acTrack.VisitorMoviments.AddMovimentsVisitorLogs(objVisitor.IdVisitors, date, date.Day, date.Month, date.Year, verifyMethod, idDevice, accessDoor.IdDoor, accessDoor.DoorMovimentType.ToString(), cardNumber);

                AccessUtils.AccessUtils.Log.Debug("VisitorMoviments");
                objVisitor.VisitorMovs = new VisitorMoviments(_acTrack.DataLayer, objVisitor.IdVisitors, date.Day, date.Month, date.Year, date, movType, idDevice,
                        string.Empty, false, moveMotive, accessDoor, accessDoor.DoorMovimentType, cardNumber, doorID);

                AccessUtils.AccessUtils.Log.Debug("AddMoveDB");
                objVisitor.VisitorMovs.AddMoveDB(false, "");

                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + enrollNumber + " is not active: idDev " + idDevice + ", idDoor : " + accessDoor.IdDoor);
            }
        }

        /// <summary>
        /// Employee counterpart of RegisterVisitorMoviment and likewise free of relay commands. It
        /// also works out isTimeDoor and isAccessDevice for the device or door; these change how a
        /// preset movement type is mapped and are stored with the movement.
        /// </summary>
        private void RegisterEmployeeMoviment(Employees objEmp, int enrollNumber, DateTime movimentDate, string idDevice,
            AccessLogic.AccessDevices.Doors accessDoor, int verifyMethod, int doorID, int eventType, string workCode)
        {
            AccessUtils.AccessUtils.Log.Debug("RegisterEmployeeMoviment");

            string movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
            string moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);

            //when you register a visitor as a employee in device, the system crash.
            if (!objEmp.LoadEmployeeData(enrollNumber))
            {
                // An unknown employee gets a movement under a fixed employee id with the
                // not-identified motive; as in the visitor case, no log row or AddMoveDB call
                // follows.
                objEmp.EmpMoviments = new EmployeeMoviments(_acTrack.DataLayer,
                            "2f890c23-f934-4b95-ad6d-8a7cbda52b22", movimentDate.Day,
                            movimentDate.Month, movimentDate.Year, movimentDate,
                            "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false,
                            AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedNotIdentify),
                            accessDoor, accessDoor.DoorMovimentType, doorID, false, true, eventType, workCode);

                AccessUtils.AccessUtils.Log.Warn("HasEmployeeAccess : Employee nr " + enrollNumber + " is not identify :" +
                    idDevice + ", idDoor : " + accessDoor.IdDoor);
            }
            else
            {
                bool isTimeDoor = false;
                bool isAccessDevice = true;


                // Looks up the device row in the cached DtDevices table. Single quotes in idDevice
                // are doubled so the DataTable.Select filter stays a valid string literal, and a
                // null id becomes an empty string.
                DataRow[] dr = _acTrack.Devs.DtDevices.Select("idDevices = '" + (idDevice ?? string.Empty).Replace("'", "''") + "'");
                if (dr != null && dr.Length > 0)
                {
                    // For the two device types matched by these type ids, the flags come from the
                    // device's door configuration rows. With no configuration rows, or for any
                    // other type, they come from the device row's isAccessDevice and isTimeDevice
                    // columns.
                    if (dr[0]["type"].ToString() == "57da021f-b2a9-4104-93c2-f4a38d73524b" || (dr[0]["type"].ToString() == "304014cd-fdd7-4996-ad41-fdcd0e1455f0"))
                    {
                        DataTable dtConfigs = _acTrack.Devs.getDevicesInbioConfigurations(idDevice);
                        if (dtConfigs != null && dtConfigs.Rows.Count > 0)
                        {
                            // The row whose doorNumber equals doorID sets both flags: 0 means
                            // false, 1 means true, and any other value keeps the current value. If
                            // several rows match, the last one wins; if none match, the defaults
                            // of false and true remain.
                            for (int i = 0; i < dtConfigs.Rows.Count; i++)
                            {
                                if (doorID == Convert.ToInt32(dtConfigs.Rows[i]["doorNumber"]))
                                {
                                    int isTimeDoorInt = Convert.ToInt32(dtConfigs.Rows[i]["isTimeDoor"]);
                                    int isAccessDeviceInt = Convert.ToInt32(dtConfigs.Rows[i]["isAccessDevice"]);

                                    if (isTimeDoorInt == 0)
                                    {
                                        isTimeDoor = false;
                                    }
                                    else if (isTimeDoorInt == 1)
                                    {
                                        isTimeDoor = true;
                                    }

                                    if (isAccessDeviceInt == 0)
                                    {
                                        isAccessDevice = false;
                                    }
                                    else if (isAccessDeviceInt == 1)
                                    {
                                        isAccessDevice = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Each column is read separately, and a failed conversion such as
                            // DBNull is swallowed, keeping that flag's default of isTimeDoor false
                            // and isAccessDevice true.
                            try
                            {
                                isAccessDevice = Convert.ToBoolean(dr[0]["isAccessDevice"]);
                            }
                            catch
                            {
                            }

                            try
                            {
                                isTimeDoor = Convert.ToBoolean(dr[0]["isTimeDevice"]);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            isAccessDevice = Convert.ToBoolean(dr[0]["isAccessDevice"]);
                        }
                        catch
                        {
                        }

                        try
                        {
                            isTimeDoor = Convert.ToBoolean(dr[0]["isTimeDevice"]);
                        }
                        catch
                        {
                        }
                    }
                }

                // Same schedule test as for visitors, but based on objEmp.HasAccess. A denial
                // takes the denied-move motive when HasAccess is false, otherwise the
                // out-of-schedule motive.
                if (accessDoor.MovimentType == "-1")
                {
                    _acTrack.DevicesSchedules.InitializeThisClassVariables();

                    // Check Entry/Exite Schedules
                    DevicesSchedules objDevSch = _acTrack.DevicesSchedules;
                    bool isMovementInSchedule = objDevSch.IsMovementInSchedule(idDevice, movimentDate, ref objDevSch);

                    if (objEmp.HasAccess & isMovementInSchedule)
                    {
                        movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                        moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedSchedule) + objDevSch.GetStringHourInterval();
                    }
                    else
                    {
                        movType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                        if (!objEmp.HasAccess)
                        {
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedMove);
                        }
                        else if (!isMovementInSchedule)
                        {
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.OutOfSchedule);
                        }
                    }
                }
                else
                {
                    // A non-time door maps a preset type only to granted (36fed3ea…) or denied. A
                    // time door also keeps 47dbbf47… and 15fdeb65… with the granted motive, and
                    // any other unrecognised value becomes 1915450a….
                    if (!isTimeDoor)
                    {
                        if (accessDoor.MovimentType == "36fed3ea-aede-4fa4-b826-b2e647d372b4")
                        {
                            movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);
                        }
                        else
                        {
                            movType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedMove);
                        }
                    }
                    else
                    {
                        if (accessDoor.MovimentType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce")
                        {
                            movType = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);
                        }
                        else if (accessDoor.MovimentType == "15fdeb65-f005-4af2-bce3-b65007b2044a")
                        {
                            movType = "15fdeb65-f005-4af2-bce3-b65007b2044a";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);
                        }
                        else if (accessDoor.MovimentType == "36fed3ea-aede-4fa4-b826-b2e647d372b4")
                        {
                            movType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessGrantedMove);
                        }
                        else
                        {
                            movType = "1915450a-6903-4e24-9bfc-ef107adb1c11";
                            moveMotive = AccessLogic.AccessEntities.Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedMove);
                        }
                    }
                }

                // The log row is written first; then the movement object carrying isTimeDoor and
                // isAccessDevice is built and saved by AddMoveDB.
                _acTrack.EmployeeMoviments.AddMovimentsLogs(objEmp.IdEmployees, movimentDate, movimentDate.Day, movimentDate.Month,
                    movimentDate.Year, verifyMethod, idDevice, accessDoor.IdDoor, accessDoor.DoorMovimentType.ToString());

                objEmp.EmpMoviments = new EmployeeMoviments(_acTrack.DataLayer, objEmp.IdEmployees, movimentDate.Day, movimentDate.Month,
                    movimentDate.Year, movimentDate, movType, idDevice, string.Empty, false,  moveMotive, accessDoor, accessDoor.DoorMovimentType,
                    doorID, isTimeDoor, isAccessDevice, true, eventType, workCode);

                objEmp.EmpMoviments.AddMoveDB();

                AccessUtils.AccessUtils.Log.Info("HasEmployeeAccess : Employee nr " + enrollNumber + " is not in door of device :" + idDevice + ", idDoor : " + accessDoor.IdDoor);
            }
        }
        #endregion

        #endregion

        #region Disconnect Events

        /// <summary>
        /// Disconect from all device
        /// </summary>
        public void DisconnectAllDevices()
        {
            // Each connection is disconnected in turn; one that throws is logged, and the loop
            // goes on with the rest.
            foreach (DeviceConnection connection in _deviceList.Values)
            {
                try
                {
                    connection.Disconnect();
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("", ex);
                }
            }
        }
        #endregion

        #endregion

    }
}
