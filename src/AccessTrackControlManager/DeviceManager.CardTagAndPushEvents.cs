/*
 * Handles events from the readers and controllers that the device manager listens to. A UHF tag
 * read opens a gate relay for an employee who has access. A keyboard reader's card read either
 * goes through the printed-ticket check or becomes an employee or visitor number for
 * ProcessNewMoviment. Digital inputs move a parking lot's occupation up or down. A push event
 * resolves a card or employee and opens a relay once access is granted. The handlers share the
 * manager's tables (_deviceList, _deviceDoors, _deviceDigitalInputs, _devicesKeyManagers) and the
 * sensor sequence in _in_Out_Sequence. The push handler is the only one that does not refresh the
 * device's last communication.
 */
using AccessLogic;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;
using DeviceConnections;
using KimaldiKeyboardManager;
using PanelDeviceConnection;
using PushServer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;


namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        /// <summary>
        /// Opens a gate for an employee whose UHF tag is known and who has access at this moment.
        /// It follows the chain tag, then employee id, then employee number, then
        /// HasEmployeeAccess. Only when that check allows it is the gate's last opening updated and
        /// the relay pulsed. Any exception is logged by the catch at the end and nothing opens.
        /// </summary>
        private void _device_OnTagUHFReceived(object sender, TagUHFReceived e)
        {
            try
            {
                // This runs before the gate lookup, so a read from a device with no gate still
                // counts as communication.
                this.UpdateDeviceLastCommunication(e.IdDevice);
                // Get door configuration
                DataTable gates = _acTrack.Gates.GetGatesDetailsByDevice(e.IdDevice);
                // A device with no gate row ignores the read without writing any log line.
                if (gates != null && gates.Rows.Count > 0)
                {
                    // Only the first gate row is used when the device has several.
                    var gate = gates.Rows[0];
                    
                    // The relay is pulsed on idDeviceOpen, which comes from the gate and may be a
                    // different device from the reader.
                    var idDeviceOpen = gate["idDeviceOpen"].ToString();
                    var relayOpen = gate["relayOpen"].ToString();
                    
                    int relay = 0;

                    // Four fixed ids map to relays 1 to 4. Any other value must itself be a
                    // number, so "2" gives relay 2. A non-numeric value throws FormatException,
                    // which the outer catch logs, and no relay opens.
                    if (relayOpen == "aac4f646-cdd6-443a-90b1-f71b2478bdf0")
                    {
                        relay = 1;
                    }
                    else if (relayOpen == "7bb77d99-ad72-4984-829f-302519267a11")
                    {
                        relay = 2;
                    }
                    else if (relayOpen == "d53a23f4-df46-4612-a5d7-1f12b476f1fc")
                    {
                        relay = 3;
                    }
                    else if (relayOpen == "0912054b-3003-4eec-b7e3-999e64527190")
                    {
                        relay = 4;
                    }
                    else
                    {
                        relay = Convert.ToInt32(gate["relayOpen"]);
                    }

                    var tagNumber = e.TagNumber;

                    AccessUtils.AccessUtils.Log.Debug($"Process tag: {tagNumber}");

                    // Verify Employee
                    var tags = _acTrack.Employees.GetEmployeeTag(tagNumber);
                    // The first row found for the tag decides the employee. An unknown tag or a
                    // missing employee row only writes a debug line.
                    if (tags != null && tags.Rows.Count > 0)
                    {
                        var employees = _acTrack.Employees.GetEmployee(tags.Rows[0]["idEmployees"].ToString(), false);

                        if (employees != null && employees.Rows.Count > 0)
                        {
                            // Employee found
                            int employeeNumber = Convert.ToInt32(employees.Rows[0]["number"]);

                            Hashtable deviceDoors = new Hashtable();
                            // The table is keyed by device id, and each entry is a table of doors
                            // keyed by door type. The door under key -1 is passed to the access
                            // check. If the device has no entry, indexing it throws and the catch
                            // logs the error.
                            deviceDoors = _acTrack.Doors.GetDeviceDoors(deviceDoors, e.IdDevice);

                            AccessLogic.AccessEntities.Employees anEmployee = new Employees(_acTrack.DataLayer);
                            // The check uses the current clock rather than a time sent by the
                            // reader. It takes the holiday, vacation, absence and tolerance
                            // settings from _acTrack.Param and the data layer's VerifyQualeno
                            // flag.
                            bool allowed = anEmployee.HasEmployeeAccess(employeeNumber, e.IdDevice, DateTime.Now, 1, (Doors)((Hashtable)deviceDoors[e.IdDevice])[-1], _acTrack.Param.AllowAccessOnHolidays, _acTrack.Param.AllowAccessOnVacations, _acTrack.Param.AllowAccessOnAbsences, false, _acTrack.Param.ToleranceEntry, _acTrack.Param.ToleranceOut, true, true, -1, -1, -1, -1, "-1", _acTrack.DataLayer.VerifyQualeno, false);
                            if (allowed)
                            {
                                // The gate's last opening is stamped before GrantAccess runs, so
                                // the stamp is written even if opening the relay then fails.
                                _acTrack.Gates.UpdateGatesLastOpen(gate["idGates"].ToString(), DateTime.Now);
                                AccessUtils.AccessUtils.Log.Debug("Acesso garantido ao utilizador: ");
                                
                                // The connection is looked up in _deviceList by the opening
                                // device's id. If none is registered, the cast gives null and that
                                // null is passed to GrantAccess.
                                DeviceConnection aConnection = ((DeviceConnection)(_deviceList[idDeviceOpen]));
                                
                                _acTrack.Devs.GrantAccess(idDeviceOpen, aConnection, relay, -1);
                            }
                            else
                            {
                                AccessUtils.AccessUtils.Log.Debug("Utilizador sem permissão de acesso: ");
                            }
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("Utilizador não reconhecido: ");
                        }
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("Tag não reconhecida: ");
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error process tag UHF", ex);
            }
        }

        /// <summary>
        /// Handles a card read on a keyboard reader according to the authentication type set for
        /// the device. In the card modes the read either runs the ticket check below or is resolved
        /// to an employee or visitor number for ProcessNewMoviment. Key-only mode ignores the read,
        /// and card-and-keys mode asks for a password on the LCD. No try/catch wraps this handler,
        /// so an exception goes back to whatever raised the event.
        /// </summary>
        private void _device_OnCardVerifyKimaldi(object sender, CardVerifyKimaldiEventArgs e)
        {
            UpdateDeviceLastCommunication(e.IdDevice);
            // Created up front so that ProcessNewMoviment receives the requisition that
            // GetVisitorCardRequisition fills when the card is not an employee's.
            CardRequisition aCardRequisition = new CardRequisition(_acTrack.DataLayer);

            // Stays -1 unless a lookup below replaces it. After a failed employee match it takes
            // whatever VisitorNumber the requisition holds.
            int userNumber = -1;
            KimaldiKeyboardManager.KeyboardManager.AutenticationType aAutenticationType = _acTrack.Devs.GetAutenticationType(e.IdDevice);
            if (aAutenticationType == KimaldiKeyboardManager.KeyboardManager.AutenticationType.aRFIDCard || aAutenticationType == KimaldiKeyboardManager.KeyboardManager.AutenticationType.aRFIDCardAndKeys)
            {
                // This door, chosen by reader and door type, supplies the direction and relay used
                // by the ticket path, and is also passed to ProcessNewMoviment.
                Doors aDoor = (Doors)((Hashtable)_deviceDoors[e.IdDevice])[(int)e.DoorType];

                if (_acTrack.DataLayer.VerifyQualeno)
                {
                    // The ticket check runs only when VerifyQualeno is set and the card data
                    // starts with "560". If no ticket matches, the read falls through to the
                    // employee and visitor lookup further down.
                    if (e.AllCardInfo.StartsWith("560"))
                    {
                        AccessUtils.AccessUtils.Log.Debug("Barcode number, check permissions direct in dailly table");
                        DataTable aDT = _acTrack.Visitors.GetVisitorsTickets(e.AllCardInfo);
                        // The first ticket row found for the number is used.
                        if (aDT != null && aDT.Rows.Count > 0)
                        {
                            AccessUtils.AccessUtils.Log.Debug("Ticket exist, number: " + e.AllCardInfo);

                            // The current time is read once for the movement records, while the
                            // expiry tests below call DateTime.Now again.
                            DateTime aDateTimeNow = DateTime.Now;
                            DateTime aDateTimePrint = Convert.ToDateTime(aDT.Rows[0]["datePrint"]);

                            string aNr = e.AllCardInfo;
                            string ticketId = aDT.Rows[0]["idVisitorsPrintTickets"].ToString();
                            string idDevicePrint = aDT.Rows[0]["idDevices"].ToString();
                            string idDevice = e.IdDevice;
                            // The ticket's visitor id is stored in every movement that this path
                            // writes.
                            string id = aDT.Rows[0]["idVisitors"].ToString();

                            // These flags live on the ticket row and are set by the
                            // UpdateVisitorsPrintTickets calls below. They drive the dual-entry
                            // and dual-exit checks.
                            bool alreadyEnter = Convert.ToBoolean(aDT.Rows[0]["alreadyEnter"]);
                            bool alreadyExit = Convert.ToBoolean(aDT.Rows[0]["alreadyExit"]);

                            AccessUtils.AccessUtils.Log.Debug("DateTime.Now.Date: " + aDateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                            AccessUtils.AccessUtils.Log.Debug("datePrint: " + aDateTimePrint.ToString("yyyy-MM-dd HH:mm:ss"));
                            AccessUtils.AccessUtils.Log.Debug("aDoor.DoorMovimentType: " + aDoor.DoorMovimentType);
                            AccessUtils.AccessUtils.Log.Debug("idDevice: " + idDevice);
                            AccessUtils.AccessUtils.Log.Debug("idDevicePrint: " + idDevicePrint);
                            AccessUtils.AccessUtils.Log.Debug("idVisitors: " + id);
                            AccessUtils.AccessUtils.Log.Debug("cardNumber: " + aNr);

                            AccessUtils.AccessUtils.Log.Debug("alreadyEnter: " + alreadyEnter.ToString());
                            AccessUtils.AccessUtils.Log.Debug("alreadyExit: " + alreadyExit.ToString());

                            // The checks run in order, and the first one that fails records a
                            // denied movement (Shared.DeniedMoviment) and returns without opening.
                            // An entry must come within 15 minutes of printing and any passage
                            // within 60. For a ticket printed at 10:00: an entry at 10:10 goes on,
                            // an entry at 10:20 is denied here, an exit at 10:50 goes on, and an
                            // exit at 11:05 is denied as expired. The two ids compared here are
                            // Shared.EntryDoor and Shared.EntryMoviment.
                            if (DateTime.Now > aDateTimePrint.AddMinutes(15) && (
                                aDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b" || aDoor.DoorMovimentType == "9e2bd17b-a423-48be-b412-8d1b898cd3df"
                                ))
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access Denied because of entry after 15min");
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.InvalidAccessCardInDevice), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + " expired: idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            else if (DateTime.Now > aDateTimePrint.AddMinutes(60))
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access Denied because of card expired");
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.CardExpired), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + " expired: idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            // Once the time limits are met, the ticket flags apply: a second entry
                            // is a dual entry, an exit with no entry recorded is refused, and a
                            // second exit is a dual exit. The exit ids compared here are
                            // Shared.ExitDoor and Shared.ExitMoviment.
                            if (((alreadyEnter) && (aDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b" || aDoor.DoorMovimentType == "9e2bd17b-a423-48be-b412-8d1b898cd3df")))
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access Denied because of dual entry");
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.DualEntry), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + ": idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            else if (((!alreadyEnter) && (aDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae" || aDoor.DoorMovimentType == "d4a7affe-5bb3-421f-a164-9165291a737f")))
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access Denied because no entry before exit");
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.NoEntry), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + ": idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            else if (((alreadyExit) && (aDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae" || aDoor.DoorMovimentType == "d4a7affe-5bb3-421f-a164-9165291a737f")))
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access Denied because of dual exit");
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.DualExit), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + ": idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            else if (aDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b" || aDoor.DoorMovimentType == "9e2bd17b-a423-48be-b412-8d1b898cd3df")
                            {
                                // An entry must be made on the same device that printed the
                                // ticket.
                                if (idDevice != idDevicePrint)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Access Denied because visitors does not print ticket on this device");
                                    VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.DeviceIsNotCorrectToProcessRequest), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                    vis.AddMoveDB(false);
                                    AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " has card " + aNr + ": idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                    return;
                                }
                            }
                            // Starts as allowed, so every entry passes this rule, and so does an
                            // exit whose printing device is outside the three groups below.
                            // Otherwise a visitor may leave only through a device in the same
                            // group as the printing device, with the groups as named in the log
                            // lines. Any other device, known or not, is denied.
                            bool permitExit = true;
                            if (aDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae" || aDoor.DoorMovimentType == "d4a7affe-5bb3-421f-a164-9165291a737f")
                            {
                                AccessUtils.AccessUtils.Log.Debug("id device visitor is in: " + idDevicePrint);
                                // Each group is tested with a separate if rather than else if; at
                                // most one can match because the device ids differ.
                                if (idDevicePrint == "d3ccff05-4988-43a9-994c-926d6b1c3940" || idDevicePrint == "6a43bb9f-b98e-47c6-86d7-e23e988acd7e")
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Visitor is on PRAGAL");
                                    if (idDevice == "6a43bb9f-b98e-47c6-86d7-e23e988acd7e" || idDevice == "d3ccff05-4988-43a9-994c-926d6b1c3940")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on PRAGAL. Permit Access!");
                                        permitExit = true;
                                    }
                                    else if (idDevice == "2b0d4069-7583-4add-8b11-dcd6edf49043" || idDevice == "f7638c8a-424c-4635-9408-664eb1612e81")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on FOGUETEIRO. Denied Access!");
                                        permitExit = false;
                                    }
                                    else if (idDevice == "3b765107-c4c1-4d29-9c1a-c74de091f7be")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on CORROIOS. Denied Access!");
                                        permitExit = false;
                                    }
                                    else
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on ID DEVICE NOT RECOGNIZED. Denied Access!");
                                        permitExit = false;
                                    }
                                }
                                if (idDevicePrint == "2b0d4069-7583-4add-8b11-dcd6edf49043" || idDevicePrint == "f7638c8a-424c-4635-9408-664eb1612e81")
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Visitor is on FOGUETEIRO");
                                    if (idDevice == "2b0d4069-7583-4add-8b11-dcd6edf49043" || idDevice == "f7638c8a-424c-4635-9408-664eb1612e81")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on FOGUETEIRO. Permit Access!");
                                        permitExit = true;
                                    }
                                    else if (idDevice == "6a43bb9f-b98e-47c6-86d7-e23e988acd7e" || idDevice == "d3ccff05-4988-43a9-994c-926d6b1c3940")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on PRAGAL. Denied Access!");
                                        permitExit = false;
                                    }
                                    else if (idDevice == "3b765107-c4c1-4d29-9c1a-c74de091f7be")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on CORROIOS. Denied Access!");
                                        permitExit = false;
                                    }
                                    else
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on ID DEVICE NOT RECOGNIZED. Denied Access!");
                                        permitExit = false;
                                    }
                                }

                                if (idDevicePrint == "3b765107-c4c1-4d29-9c1a-c74de091f7be")
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Visitor is on CORROIOS");
                                    if (idDevice == "3b765107-c4c1-4d29-9c1a-c74de091f7be")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on CORROIOS. Permit Access!");
                                        permitExit = true;
                                    }
                                    else if (idDevice == "2b0d4069-7583-4add-8b11-dcd6edf49043" || idDevice == "f7638c8a-424c-4635-9408-664eb1612e81")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on FOGUETEIRO. Denied Access!");
                                        permitExit = false;
                                    }
                                    else if (idDevice == "6a43bb9f-b98e-47c6-86d7-e23e988acd7e" || idDevice == "d3ccff05-4988-43a9-994c-926d6b1c3940")
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on PRAGAL. Denied Access!");
                                        permitExit = false;
                                    }
                                    else
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor try to exit on ID DEVICE NOT RECOGNIZED. Denied Access!");
                                        permitExit = false;
                                    }
                                }
                            }
                            // A refused exit is recorded with VisitorNotInThisDeviceExit and
                            // nothing opens.
                            if (!permitExit)
                            {
                                VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, id, aDateTimeNow.Day, aDateTimeNow.Month, aDateTimeNow.Year, aDateTimeNow, "1915450a-6903-4e24-9bfc-ef107adb1c11", idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.VisitorNotInThisDeviceExit), aDoor, aDoor.DoorMovimentType, aNr, -1);
                                vis.AddMoveDB(false);
                                AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " is not in device: idDev " + idDevice + ", idDoor : " + aDoor.IdDoor);
                                return;
                            }
                            AccessUtils.AccessUtils.Log.Debug("Qualeno: Discount card ");
                            // The ticket's entry or exit flag is set before the granted movement
                            // is written and the relay opened. A door whose direction is neither
                            // entry nor exit updates no flag but still opens.
                            if (aDoor.DoorMovimentType == "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b" || aDoor.DoorMovimentType == "9e2bd17b-a423-48be-b412-8d1b898cd3df")
                            {
                                _acTrack.Visitors.UpdateVisitorsPrintTicketsAlreadyEnter(ticketId);
                            }
                            else if (aDoor.DoorMovimentType == "0f123128-449c-4c6a-b401-43aa66ba91ae" || aDoor.DoorMovimentType == "d4a7affe-5bb3-421f-a164-9165291a737f")
                            {
                                _acTrack.Visitors.UpdateVisitorsPrintTicketsAlreadyExit(ticketId);
                            }
                            // Writes the granted movement with Shared.GrantedMoviment, the door's
                            // own direction, the ticket number as the card, and doorID -1.
                            VisitorMoviments vis1 = new VisitorMoviments(
                                _acTrack.DataLayer,
                                id,
                                aDateTimeNow.Day,
                                aDateTimeNow.Month,
                                aDateTimeNow.Year,
                                aDateTimeNow,
                                "36fed3ea-aede-4fa4-b826-b2e647d372b4",
                                idDevice,
                                string.Empty, false,
                                Moviments.GetMovInfoString(Moviments.MovInfoString.GrantedAccess),
                                aDoor,
                                aDoor.DoorMovimentType,
                                aNr,
                                -1);
                            vis1.AddMoveDB(false);
                            AccessUtils.AccessUtils.Log.Info("HasVisitorsAccess : Visitors nr " + id + " access on parking lot device " + idDevice + "  idDoor : " + aDoor.IdDoor);

                            // The door's relay is pulsed through the connection of
                            // e.CommonIdDevice, not e.IdDevice. The return keeps a ticket read out
                            // of the employee and visitor processing below.
                            _acTrack.Devs.GrantAccess(idDevice, (DeviceConnection)_deviceList[e.CommonIdDevice], aDoor.RelayNumber, -1);
                            return;
                        }
                    }
                }

                // Employee cards are tried first. A result of -1 means no employee has this card,
                // and only then is the visitor card requisition searched.
                userNumber = _acTrack.Employees.GetEmployeeEnrollEmployeeByRfidCard(e.AllCardInfo);
                AccessUtils.AccessUtils.Log.Debug("User number from card kimaldi : " + userNumber);
                if (userNumber == -1)
                {
                    aCardRequisition.GetVisitorCardRequisition(e.AllCardInfo, false);
                    userNumber = aCardRequisition.VisitorNumber;
                }
                AccessUtils.AccessUtils.Log.Debug("_device_OnCardVerifyKimaldi: e.IdDevice: " + e.IdDevice + "  e.DoorType: " + (int)e.DoorType);
                AccessUtils.AccessUtils.Log.Debug("aDoor:  " + aDoor.RelayNumber);
                // The common movement path receives the number, the current time, the Verify check
                // mode, the door, the requisition and the reader's digital input state. The
                // trailing -1 values and "-1" are passed as given.
                ProcessNewMoviment(0, userNumber, e.IdDevice, e.IpAddressDevice, DateTime.Now, AccessLogic.AccessDevices.Devices.GetDeviceName(_acTrack.Devs.DtDevices, e.IdDevice), (int)AccessUtils.AccessUtils.CheckDevice.Verify, aDoor, true, aCardRequisition, ((DeviceConnection)_acTrack.Devs.AllDevices[e.IdDevice]).DigitalInput, e.CommonIdDevice, -1, -1, -1, "-1");
            }
            else if (aAutenticationType == KimaldiKeyboardManager.KeyboardManager.AutenticationType.aKey)
            {
                // In key-only mode a card read does nothing.
                return;
            }
            else if (aAutenticationType == KimaldiKeyboardManager.KeyboardManager.AutenticationType.aCardAndKeys)
            {
                ((KimaldiKeyboardManager.KeyboardManager)(_devicesKeyManagers[e.IdDevice])).StartKeysListen();

                // The card number is kept in the manager's single _readedCardNumber field, so a
                // later card-and-keys read on any device overwrites it.
                _readedCardNumber = e.CardNumber.ToString();

                ((DeviceConnection)(_deviceList[e.IdDevice])).WriteToLCD(0, 0, "Introduza Password: ");
                ((KimaldiKeyboardManager.KeyboardManager)(_devicesKeyManagers[e.IdDevice])).StopTimer();
                ((KimaldiKeyboardManager.KeyboardManager)(_devicesKeyManagers[e.IdDevice])).StartTimer();
            }
        }

        /// <summary>
        /// Logs the four inputs and stores a copy of the device's input states. When a parking lot
        /// sensor sequence applies, it changes that lot's occupation by one. Three separate try
        /// blocks keep a failure in logging or storing from skipping the parking lot step.
        /// </summary>
        private void _device_OnKimaldiDigitalInput(object sender, KimaldiOnDigitalInputEventArgs e)
        {
            try
            {
                UpdateDeviceLastCommunication(e.IdDevice);
                AccessUtils.AccessUtils.Log.Debug("entry on _device_OnKimaldiDigitalInput! idDevice : " + e.IdDevice);
                // Inputs are read under keys 1 to 4. A missing key gives null and the ToString
                // call throws, which the first catch logs only at debug level.
                AccessUtils.AccessUtils.Log.Debug("digital input 1 : " + e.DigitalInputs[1].ToString());
                AccessUtils.AccessUtils.Log.Debug("digital input 2 : " + e.DigitalInputs[2].ToString());
                AccessUtils.AccessUtils.Log.Debug("digital input 3 : " + e.DigitalInputs[3].ToString());
                AccessUtils.AccessUtils.Log.Debug("digital input 4 : " + e.DigitalInputs[4].ToString());
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Debug("error loging digital inputs on device", ex);
            }
            try
            {
                //Copy Hashtable
                if (!_deviceDigitalInputs.ContainsKey(e.IdDevice))
                {
                    // A device's first event adds the event's own table. The next line replaces it
                    // at once with the CopyHash result, so the stored entry is a separate table
                    // unless CopyHash falls back to the original.
                    _deviceDigitalInputs.Add(e.IdDevice, e.DigitalInputs);
                }
                _deviceDigitalInputs[e.IdDevice] = CopyHash(e.DigitalInputs);
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Digital input error!", ex);
            }
            // A new sequence starts only when none is in progress, meaning PerformedSequence is
            // empty. Otherwise this event continues the sequence already in _in_Out_Sequence with
            // its sensors and direction.
            try
            {   
                //Parking lot
                if (_in_Out_Sequence.PerformedSequence.Count == 0)
                {
                    ParkingLotSensors aParkingLotSensors = _acTrack.ParkingLotSensors;

                    // GetSensorsSequence fills the lot sensors, passed by ref, from the stored
                    // inputs. A false result means no sensor is active, and the event ends with
                    // occupation unchanged.
                    if (!aParkingLotSensors.GetSensorsSequence(_deviceDigitalInputs[e.IdDevice], e.IdDevice, ref aParkingLotSensors))
                    {
                        AccessUtils.AccessUtils.Log.Info("No one sensor is active");
                        return;
                    }
                    _in_Out_Sequence = new IN_OUT_SensorsSequence(_acTrack.DataLayer, aParkingLotSensors.MovDirection, aParkingLotSensors);
                }

                // The lot is reloaded on every event so the capacity checks use the stored
                // occupation.
                _acTrack.ParkingLots.LoadParkingLotsData(this._in_Out_Sequence.PLotSensors.IdParkingLots);
                // A full lot ignores entries and an empty lot ignores exits, which keeps
                // occupation between 0 and MaxCapacity. With capacity 50 and 50 cars an entry is
                // dropped; with 0 cars an exit is dropped.
                if ((this._acTrack.ParkingLots.ActualOcupation >= this._acTrack.ParkingLots.MaxCapacity) && (this._in_Out_Sequence.MovimentType == Moviments.MovDirectionType.Entry))
                {
                    AccessUtils.AccessUtils.Log.Debug("Parking Lot actual ocupation " + this._acTrack.ParkingLots.ActualOcupation + " > " + this._acTrack.ParkingLots.MaxCapacity);
                    return;
                }
                if ((this._acTrack.ParkingLots.ActualOcupation == 0) && (this._in_Out_Sequence.MovimentType == Moviments.MovDirectionType.Exit))
                {
                    AccessUtils.AccessUtils.Log.Debug("Parking Lot actual ocupation " + this._acTrack.ParkingLots.ActualOcupation + " == 0");
                    return;
                }
                // The count changes in memory and is then written with UpdateActualOcupation. A
                // sequence that is neither entry nor exit changes nothing.
                if (this._in_Out_Sequence.MovimentType == Moviments.MovDirectionType.Entry)
                {
                    //actualOcupation + 1
                    this._acTrack.ParkingLots.IncrementActualOcupation();
                    //updateOcupation
                    this._acTrack.ParkingLots.UpdateActualOcupation();
                }
                else if (this._in_Out_Sequence.MovimentType == Moviments.MovDirectionType.Exit)
                {
                    //actualOcupation - 1
                    this._acTrack.ParkingLots.DecrementActualOcupation();
                    //updateOcupation
                    this._acTrack.ParkingLots.UpdateActualOcupation();
                }
            }
            catch
            {
                // This catch takes no exception object, so only the fixed message is logged.
                AccessUtils.AccessUtils.Log.Fatal("Error on digital input!!");
            }
        }

        /// <summary>
        /// Door status events only refresh the device's last communication; the status itself is
        /// not read.
        /// </summary>
        private void _device_DoorStatusHandler(object sender, DoorStatusEventArgs e)
        {
            UpdateDeviceLastCommunication(e.IdDevice);
        }

        /// <summary>
        /// Copy Hashtable
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        private Hashtable CopyHash(Hashtable hash)
        {
            // Builds a new table with the same keys and the same value objects; the values
            // themselves are not duplicated.
            Hashtable a_hash = new Hashtable();
            try
            {
                // Each key is cast to int, so a key of any other type throws InvalidCastException.
                foreach (int aKey in hash.Keys)
                {
                    if (!a_hash.ContainsKey(aKey))
                    {
                        a_hash.Add(aKey, hash[aKey]);
                    }
                }
            }
            catch(Exception e)
            {
                AccessUtils.AccessUtils.Log.Error("Error copying hash!!!", e);
                // On any error the original table is returned, and the caller then stores the
                // event's own instance.
                return hash;
            }
            return a_hash;
        }

        /// <summary>
        /// Handles a push event. It resolves the user from the card when no employee id was sent,
        /// runs the visitor or employee access check, and opens a relay when access is granted. A
        /// data layer is created from the event's ClientId, so each event works against that
        /// client's data. This handler has no try/catch.
        /// </summary>
        private void _device_OnPushEvent(object sender, PushEventArgs e)
        {
            AccessUtils.AccessUtils.Log.Debug("_device_OnPushEvent :  IdDevice: " + e.IdDevice + "; IdEmployees:" + e.IdEmployees + "; MovementDate:" + e.MovementDate + "; SerialNumber:" + e.SerialNumber + "; Card: " + e.Cardno + "; ClientId: " + e.ClientId);

            DataLayerAccess aDataLayerAccess = new DataLayerAccess(e.ClientId);

            string idEmployee = e.IdEmployees;
            int number = -1;

            // "-1" means the device sent only a card, with no employee.
            if (idEmployee == "-1")
            {
                //Get number from card
                CardRequisition aCardRequisition = new CardRequisition(aDataLayerAccess);
                // The card is searched as sent and, if nothing matches, again after
                // ConvertHexaToDecimal. The first row decides: userType "0" gives an employee id,
                // and any other type gives a visitor number.
                DataTable anUsers = aCardRequisition.GetUsersWithCardNumber(e.Cardno);
                if (anUsers != null && anUsers.Rows.Count > 0)
                {
                    if (anUsers.Rows[0]["userType"].ToString() == "0")
                    {
                        //Funcionários
                        idEmployee = anUsers.Rows[0]["id"].ToString();
                    }
                    else
                    {
                        // A card that matches nobody leaves idEmployee at "-1" and number at -1,
                        // so the event still goes to the employee check below with that id.
                        number = AccessUtils.AccessUtils.GetInt(anUsers.Rows[0]["number"], 0);
                    }
                }
                else
                {
                    DataTable anUsersConversion = aCardRequisition.GetUsersWithCardNumber(AccessUtils.AccessUtils.ConvertHexaToDecimal(e.Cardno));
                        if (anUsersConversion != null && anUsersConversion.Rows.Count > 0)
                    {
                        if (anUsersConversion.Rows[0]["userType"].ToString() == "0")
                        {
                            //Funcionários
                            idEmployee = anUsersConversion.Rows[0]["id"].ToString();
                        }
                        else
                        {
                            number = AccessUtils.AccessUtils.GetInt(anUsersConversion.Rows[0]["number"], 0);
                        }
                    }
                }
            }
            //Process visitor
            if (number != -1)
            {
                AccessUtils.AccessUtils.Log.Debug(string.Format("_device_OnPushEvent :  Process visitor: {0}", number));
                Visitors aVisitor = new Visitors(aDataLayerAccess);
                Doors aDoor = new Doors(aDataLayerAccess);

                Parameters parameters = new Parameters(aDataLayerAccess);
                parameters.LoadAccessConfigurationParameters();

                // The door is new and only its direction is set, from the event's entry or exit
                // status (Shared.EntryDoor or Shared.ExitDoor). Any other status leaves the
                // direction as the new door was constructed.
                if (e.Inoutstatus == (int)AccessLogic.AccessUtils.InOutMovement.Entry )
                {
                    aDoor.DoorMovimentType = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";
                }
                else if (e.Inoutstatus == (int)AccessLogic.AccessUtils.InOutMovement.Exit)
                {
                    aDoor.DoorMovimentType = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                }

                // HasVisitorAccess writes the read and the movement, and returns the number when
                // granted or -1 when refused. The holiday, tolerance and anti-passback settings
                // come from the loaded parameters, and schedules are always checked.
                int visitorAccess = aVisitor.HasVisitorAccess(number, e.IdDevice, e.MovementDate, 1, aDoor, parameters.AllowAccessOnHolidays, false, false, parameters.ToleranceEntry, parameters.ToleranceOut, true, e.Cardno, parameters.IsAntiPassback, -1, false, "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2", true, true);
                AccessUtils.AccessUtils.Log.Debug(string.Format("_device_OnPushEvent :  has visitor access: {0}", visitorAccess));
                // A visitor number of 0 also passes this test.
                if (visitorAccess >= 0)
                {
                    Devices aDevice = new Devices(aDataLayerAccess);
                    DataTable devicesById = aDevice.GetDevicesById(e.IdDevice);
                    if (devicesById != null && devicesById.Rows.Count > 0)
                    {
                        DataRow device = devicesById.Rows[0];

                        string deviceType = device["type"].ToString();

                        // Only devices of these two types open a relay here; for any other type a
                        // granted visitor opens nothing.
                        if (deviceType == "57da021f-b2a9-4104-93c2-f4a38d73524b" || deviceType == "304014cd-fdd7-4996-ad41-fdcd0e1455f0")
                        {
                            AccessUtils.AccessUtils.Log.Debug("_device_OnPushEvent :  device is inbio / c3");
                            // The first configuration row gives the device and relay to open for
                            // each direction. An event status that is neither entry nor exit opens
                            // nothing.
                            DataTable inbioConfigurations = aDevice.getDevicesInbioConfigurations(e.IdDevice);
                            string idDeviceToOpen = ""; int relayToOpen = 0;
                            if (inbioConfigurations != null && inbioConfigurations.Rows.Count > 0)
                            {
                                DataRow inConfig = inbioConfigurations.Rows[0];
                                //Entry
                                if (e.Inoutstatus == (int)AccessLogic.AccessUtils.InOutMovement.Entry)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("_device_OnPushEvent :  Proccess entry movement");
                                    idDeviceToOpen = inConfig["idDevicesEntry"].ToString();
                                    relayToOpen = Convert.ToInt32(inConfig["relayDevicesEntry"]);
                                    OpenRelay(aDevice, idDeviceToOpen, relayToOpen);
                                }
                                //Exit
                                else if (e.Inoutstatus == (int)AccessLogic.AccessUtils.InOutMovement.Exit)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("_device_OnPushEvent :  Process exit movement");
                                    idDeviceToOpen = inConfig["idDevicesExit"].ToString();
                                    relayToOpen = Convert.ToInt32(inConfig["relayDevicesExit"]);
                                    OpenRelay(aDevice, idDeviceToOpen, relayToOpen);
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                //Verify Employee QR Code
                string idDeviceToOpen = null; int relayToOpen = 0;
                // The employee must be in the fixed state id passed here and have access on the
                // device. The QR code is empty, and relayToOpen comes back as -1 when access is
                // refused or no relay is configured.
                AccessLogic.Shared.CheckEmployeeQRCode(e.ClientId, idEmployee, e.MovementDate, "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", e.IdDevice, null, null, null, null, ref idDeviceToOpen, ref relayToOpen, e.Inoutstatus, null);
                // Only events from the last minute open the relay, so late-delivered events are
                // still checked but do not open. With the clock at 10:01:10, an event at 10:00:30
                // opens and one at 10:00:00 does not.
                if (relayToOpen != -1 && e.MovementDate > DateTime.Now.AddMinutes(-1))
                {
                    OpenRelay(new Devices(aDataLayerAccess), idDeviceToOpen, relayToOpen);
                }
            }
        }

        private bool HasVisitorAccessGum()
        {
            return false;
        }
    }
}
