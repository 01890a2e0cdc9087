/*
 * Sends one visitor, found by enrollment number, to an access-control device held in _deviceList.
 * It first checks that the device is known, is not ADMS and is connected, then reads the visitor
 * row. For the UHF, LPR and some InBio types it only writes the visitor–device link in the
 * database. For all other devices it works out the name, password, card, fingerprints and a
 * time-zone window, writes the user info and the link, and sends each filtered fingerprint and at
 * most one face. For the older InBio models it also sends a complete user record, and on success
 * it calls ScheduleToInBioVisitor with the resolved time zones.
 */
using System;
using System.Data;
using System.Threading;
using System.Collections;
using AccessLogic;
using DeviceConnections;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using AccessUtils;

/// <summary>Device Manager Class</summary>
namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        /// <summary>
        /// Returns true when the visitor was handled and false when the device is unknown, ADMS or
        /// unreachable, or when the final device write fails. Handled includes the device "0"
        /// shortcut and the database-only path for UHF, LPR and some InBio types. Each has* flag is
        /// stored as 0 or 1 through Convert.ToInt32 and also decides which data is sent. When
        /// isReserve is true, reserveTimeZones replaces the schedule lookup.
        /// </summary>
        public bool SetVisitorDevice(string deviceID, int enrollNumber, bool hasPassword, bool hasCard, bool hasFingerPrint, bool hasFace, bool hasAccess, int privilege, int doorsInBio, bool hasPalm,bool isReserve = false, string reserveTimeZones = "")
        {
            //Nao efetua o envio a Device0
            if (deviceID == "0")
            {
                AccessUtils.AccessUtils.Log.Debug("deviceID == 0");
                // The shortcut reports success without touching any device or database row.
                return true;
            }

            //Conferencia se o Device esta no Hashtable
            if (!_deviceList.ContainsKey(deviceID))
            {
                AccessUtils.AccessUtils.Log.Debug("Device is not on list");
                // Returning here happens before any database read, so an unknown id has no side
                // effects.
                return false;
            }
            // _deviceList is a non-generic collection, so the stored value must be cast back to
            // DeviceConnection.
            DeviceConnection device = (DeviceConnection)_deviceList[deviceID];

            if (device.IsAdms)
            {
                AccessUtils.AccessUtils.Log.Debug("Device is ADMS");
                return false;
            }


            //conferencia de ligação do device 
            if (!device.Connected)
            {
                // Only one reconnect attempt is made, with a 100 ms pause on each side; there is
                // no retry loop, so a second failure ends at the check below.
                AccessUtils.AccessUtils.Log.Debug("Device not connected, try to connect");
                Thread.Sleep(100);
                device.ConnectEthernet();
                Thread.Sleep(100);
            }

            if (!device.Connected)
            {
                AccessUtils.AccessUtils.Log.Debug("Device is not connected: " + device.Name);
                return false;
            }

            // The last-communication time is updated before anything is sent, so it changes even
            // if later steps fail.
            UpdateDeviceLastCommunication(deviceID);
            DataTable visitors = _acTrack.Visitors.GetVisitorFromNumber(enrollNumber, false);

            // Rows[0] is read without a count check, so the enrollment number must match an
            // existing visitor.
            string idVisitor = visitors.Rows[0]["idVisitors"].ToString();

            // Caso juntarem visitor a um device UHF, inbio ou LPR, envia as configurações do visitor correntes
            if (device.DeviceType == DeviceConnection.DevicesType.UHFREADERONLY
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.UHFREADERONLY
                || device.DeviceType == DeviceConnection.DevicesType.UHFREADERONLY2 
                || device.DeviceType == DeviceConnection.DevicesType.UHFREADER200
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.UHFREADER200
                || device.DeviceType == DeviceConnection.DevicesType.UHFREADER292
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.UHFREADER292
                || device.DeviceType == DeviceConnection.DevicesType.INBIO160S2 
                || device.DeviceType == DeviceConnection.DevicesType.INBIO462S2 
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INBIO462S2
                || device.DeviceType == DeviceConnection.DevicesType.INBIO460S2 
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INBIO460S2
                || device.DeviceType == DeviceConnection.DevicesType.INBIO260S2 
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INBIO260S2
                || device.DeviceType == DeviceConnection.DevicesType.INBIO460PROE
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INBIO460PROE
                || device.DeviceType == DeviceConnection.DevicesType.LPR
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.LPR
                || device.DeviceType == DeviceConnection.DevicesType.LPR2
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.LPR2
                || device.DeviceType == DeviceConnection.DevicesType.UHFREADER300
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.UHFREADER300)
            {
                AccessUtils.AccessUtils.Log.Debug("Device is UHF OR LPR");
                // For these types only the database association is written, with every flag
                // converted to 0 or 1, and nothing is pushed to the device here.
                _acTrack.Devs.AddVisitorToDevice(idVisitor, device.IdDevice, doorsInBio, privilege, Convert.ToInt32(hasPassword), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(hasAccess), enrollNumber);
                return true;
            }

            //Inicio do envio
            string name = visitors.Rows[0]["name"].ToString();
            // Names longer than 8 characters are cut down, so "Visitor Name" becomes "Visitor ".
            if (name.Length > 8)
                name = name.Substring(0, 8);

            int password = 0;
            try
            {
                // If the password is null (DBNull) or not numeric, the conversion throws and the
                // value falls back to 0, which is later sent as "0".
                password = Convert.ToInt32(visitors.Rows[0]["password"]);
            }
            catch
            {
                password = 0;
            }

            //Buscar dados do cartao
            UInt32 cardNumber = 0;
            // cardStatus stays 0 and is passed only to SetCompleteUserInfo.
            int cardStatus = 0;
            // The card number is also kept as text for INBIO835CM. A value above 4294967295 fails
            // the UInt32 conversion and leaves cardNumber at 0, but this string keeps the full
            // number.
            string strCardNumberInbio = "";
            string idCardVisRequisition = visitors.Rows[0]["idVisitorCardRequisition"].ToString();
            if (idCardVisRequisition != "")
            {
                // An id that is not a GUID is skipped, so the visitor goes without a card.
                if (Guid.TryParse(idCardVisRequisition, out _))
                {
                    DataTable cardsVisitors = _acTrack.CardRequisition.GetVisitorCardRequisition(idCardVisRequisition);
                    // With hasCard false, no card is sent even when a requisition exists.
                    if (cardsVisitors != null && cardsVisitors.Rows.Count > 0 && hasCard)
                    {
                        strCardNumberInbio = cardsVisitors.Rows[0]["cardNumber"].ToString(); //numero vero do cartão
                        try
                        {
                            cardNumber = Convert.ToUInt32(cardsVisitors.Rows[0]["cardNumber"]);
                        }
                        catch (Exception ex)
                        {
                            AccessUtils.AccessUtils.Log.Error("Error convert number to UInt, ignore conversion", ex);
                        }
                    }
                }
            }

            DataTable fingerprints = _acTrack.FingerPrints.GetVisitorFingerPrint(idVisitor);
            // Replacing the table with an empty one when hasFingerPrint is false leaves the
            // filtered list below empty, so the loop sends no templates.
            if (fingerprints == null || !hasFingerPrint)
                fingerprints = new DataTable();

            // dtFaces is passed empty to BuildFaceList together with the enrollment number.
            DataTable dtFaces = new DataTable();
            bool successRefresh = device.RefreshData();
            bool success;

            AccessUtils.AccessUtils.Log.Debug("send visitor: " + enrollNumber);
            //Obtain scheduleTimeZones from visitor
            string idTimeZones = "";
            string startDate = "";
            string endDate = "";
            // Time zones are resolved in order. First comes the visitor's own schedule for today
            // on this device, then each of the visitor's groups in turn. Last comes the device's
            // defaultTimeZones, which covers a 50-year window starting today.
            if (!isReserve)
            {
                DataTable scheduleTimeZones = _acTrack.Schedules.GetTimeZonesVisitorsSchedulesDate(idVisitor, device.IdDevice, DateTime.Now);

                if (scheduleTimeZones == null || scheduleTimeZones.Rows.Count == 0)
                {
                    // These calls load this visitor's data and today's group schedules into
                    // _acTrack.Visitors before its group list is read below.
                    _acTrack.Visitors.LoadVisitorData(enrollNumber);
                    _acTrack.Visitors.LoadVisGroupsSchedules(DateTime.Now);
                    if (_acTrack.Visitors.Groups.ListVisitorsGroups.Count > 0)
                    {
                        // The loop stops at the first group whose schedule returns rows, so
                        // earlier groups take priority.
                        for (int i = 0; i < _acTrack.Visitors.Groups.ListVisitorsGroups.Count && (scheduleTimeZones == null || scheduleTimeZones.Rows.Count == 0); i++)
                        {
                            Groups group = (Groups)_acTrack.Visitors.Groups.ListVisitorsGroups[i];
                            scheduleTimeZones = _acTrack.Schedules.GetTimeZonesGroupsSchedulesDate(group.IdGroups, device.IdDevice, DateTime.Now);
                        }
                    }
                }


                bool hasDefaultTimeZones = false;
                if (scheduleTimeZones == null || scheduleTimeZones.Rows.Count == 0)
                {
                    DataTable dtDevice = _acTrack.Devs.GetDevicesById(deviceID);
                    if (dtDevice != null && dtDevice.Rows.Count > 0)
                    {
                        // An empty defaultTimeZones value counts as no default, and idTimeZones
                        // and the dates then stay empty.
                        if (dtDevice.Rows[0]["defaultTimeZones"].ToString() != "")
                        {
                            hasDefaultTimeZones = true;

                            idTimeZones = dtDevice.Rows[0]["defaultTimeZones"].ToString();
                            // Both dates use the yyyyMMdd format that SetUserInfo receives; the
                            // end date is exactly 50 years after today.
                            startDate = DateTime.Now.ToString("yyyyMMdd");
                            endDate = DateTime.Now.AddYears(50).ToString("yyyyMMdd");
                        }
                    }
                }

                // When no default was used, the first schedule row supplies the time-zone id and
                // the start and end dates.
                if (!hasDefaultTimeZones)
                {
                    if (scheduleTimeZones != null && scheduleTimeZones.Rows.Count > 0)
                    {
                        try
                        {
                            idTimeZones = scheduleTimeZones.Rows[0]["idTimeZones"].ToString();
                            DateTime startDay = Convert.ToDateTime(scheduleTimeZones.Rows[0]["startDate"]);
                            startDate = startDay.ToString("yyyyMMdd");
                            DateTime endDay = Convert.ToDateTime(scheduleTimeZones.Rows[0]["endDate"]);
                            endDate = endDay.ToString("yyyyMMdd");

                        }
                        catch (Exception ex)
                        {
                            // A conversion failure is only logged. idTimeZones may already be set
                            // while startDate and endDate stay empty.
                            AccessUtils.AccessUtils.Log.Error("", ex);
                        }
                    }
                }
            }

            else
            {
                // On the reserve path no dates are resolved, so empty start and end strings go to
                // SetUserInfo.
                idTimeZones = reserveTimeZones;
            }

            // The card goes as a decimal string, "0" when there is no card, and hasAccess fills
            // two arguments.
            success = device.SetUserInfo(enrollNumber, name, password.ToString(), 0, hasAccess, cardNumber.ToString(), hasAccess, "", startDate, endDate);
            AccessUtils.AccessUtils.Log.Debug("sucessSetingUserInfo " + success.ToString());
            successRefresh = device.RefreshData();

            // The database link is written whatever SetUserInfo returned.
            _acTrack.Devs.AddVisitorToDevice(idVisitor, device.IdDevice, doorsInBio, privilege, Convert.ToInt32(hasPassword), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(hasAccess), enrollNumber);

            //Enviar todas as FingerPrints
            ArrayList list = _acTrack.FingerPrints.GetFilteredFingerPrintsList(fingerprints, device.DeviceType, idVisitor);

            for (int i = 0; i < list.Count; i++)
            {
                bool sucessSending = true;
                FingerPrints fp = (FingerPrints)list[i];

                #region Biometric readers
                if (device.DeviceType == DeviceConnections.DeviceConnection.DevicesType.BIOMETRICREADER || device.DeviceType == DeviceConnections.DeviceConnection.DevicesType.BIOMETRICREADER2)
                {
                    // Biometric readers also receive the raw template bytes, not only the string
                    // form.
                    sucessSending = device.SetEnrollData(enrollNumber, fp.Index, 0, fp.TemplateStr, Convert.ToInt32(fp.PasswordFP), fp.TemplateBytes);
                }
                #endregion

                #region INBIO
                else if (
                    device.DeviceType == DeviceConnection.DevicesType.INBIO160S
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460ECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460S2ECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460S
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460PRO
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO2600
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO4800
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460SECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO160PRO
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO260PRO
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO835CM
                )
                {
                    // These InBio types get no per-finger send; their templates go out packed in
                    // SetCompleteUserInfo below.
                    sucessSending = false;
                }
                else if (
                    device.DeviceType == DeviceConnection.DevicesType.INBIO260PROE
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO160PROE
                )
                {
                    bool canSendFingerprint = false;
                    try
                    {
                        // For the PROE models, sending depends on a per-device setting read from
                        // the full device list. If that lookup throws, sending is treated as
                        // disabled.
                        canSendFingerprint = _acTrack.Devs.IsGetFingerPrintsSet(
                            _acTrack.Devs.GetAllDevices(), 
                            deviceID);
                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error("error getFingerPrints: ", ex);
                    }
                    if (canSendFingerprint)
                    {
                        sucessSending = device.SetEnrollData(enrollNumber, fp.Index, 0, fp.TemplateStr, Convert.ToInt32(fp.PasswordFP));
                        AccessUtils.AccessUtils.Log.Debug(string.Format("result send finger {0} for device: {1}", fp.Index, sucessSending));
                        // There is a 500 ms pause after each template sent.
                        Thread.Sleep(500);
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("device is inbio but has fingerprint disable, ignore");
                    }
                }
                #endregion

                else
                {
                    // Every other device type receives each template through the standard
                    // SetEnrollData call.
                    sucessSending = device.SetEnrollData(enrollNumber, fp.Index, 0, fp.TemplateStr, Convert.ToInt32(fp.PasswordFP));
                    AccessUtils.AccessUtils.Log.Debug(string.Format("result send finger {0} for device: {1}", fp.Index, sucessSending));
                    Thread.Sleep(500);
                }

                // The device data is refreshed after every fingerprint, including skipped ones.
                successRefresh = device.RefreshData();
            }

            //Enviar Todas as Faces suportadas pelo device
            if (hasFace)
            {
                // INBIOPRO10 is passed as the device type whatever the connected device is. Only
                // the first face built is sent.
                ArrayList listFaces = _acTrack.Faces.BuildFaceList(enrollNumber.ToString(), dtFaces, Devices.DeviceType.INBIOPRO10);
                if (listFaces.Count > 0)
                {
                    device.SetFace(device.MachineNumber, enrollNumber, 50, ((Faces)listFaces[0]).TemplateStr, ((Faces)listFaces[0]).TemplateStr.Length);
                }
            }
            
            // The count of filtered fingerprints is sent together with the packed template bytes.
            int filteredFingerCount = list.Count;

            // This is the same set of eleven InBio types that the loop skipped, so their
            // fingerprints reach the device only here.
            if ((device.DeviceType == DeviceConnection.DevicesType.INBIO160S
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460S
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460ECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460SECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460S2ECP
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO460PRO
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO2600
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO4800
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO160PRO
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO260PRO) 
                    || device.DeviceType == DeviceConnection.DevicesType.INBIO835CM)
            {
                // This value is passed to FingerprintsToBytes as its length argument.
                int maxlen = 768;

                int inbioPassword = -1;
                
                try
                {
                    // inbioPassword always ends up equal to the password parsed above, 0 when that
                    // parse failed.
                    inbioPassword = password;
                }catch { }

                // tz stays 255 unless FCP is on and a schedule supplies a NumberTimeZones other
                // than 1.
                int tz = 255;
                bool isVisDefined = true;
                // With FCP on, the complete record is sent only if the visitor, or the visitor's
                // first group, has a schedule today on this device.
                if (_acTrack.DataLayer.FCP)
                {
                    isVisDefined = false;
                    
                    DataTable tzVis = _acTrack.Schedules.GetTimeZonesVisitorsSchedulesDate(idVisitor, deviceID, DateTime.Now);
                    if (tzVis != null && tzVis.Rows.Count > 0)
                    {
                        isVisDefined = true;
                        // tzCur refers to the shared _acTrack.AccessTimeZone object, so loading
                        // overwrites its state for other users of _acTrack.
                        AccessTimeZone tzCur = _acTrack.AccessTimeZone;
                        tzCur.LoadAccessTimeZone(tzVis.Rows[0]["idTimeZones"].ToString());
                        // A NumberTimeZones of 1 keeps the 255 default.
                        if (tzCur.NumberTimeZones != 1)
                            tz = tzCur.NumberTimeZones;
                    }
                    else
                    {
                        DataTable groupVis = _acTrack.Groups.GetAllGroupsFromOneVisitor(idVisitor);
                        if (groupVis != null && groupVis.Rows.Count > 0)
                        {
                            // Only the first group is checked here, unlike the loop that tries
                            // every group earlier.
                            string idGroup = groupVis.Rows[0]["idGroups"].ToString();
                            tzVis= _acTrack.Schedules.GetTimeZonesGroupsSchedulesDate(idGroup, deviceID, DateTime.Now);
                            if (tzVis != null && tzVis.Rows.Count > 0)
                            {
                                isVisDefined = true;
                                AccessTimeZone tzCur = _acTrack.AccessTimeZone;
                                tzCur.LoadAccessTimeZone(tzVis.Rows[0]["idTimeZones"].ToString());
                                if (tzCur.NumberTimeZones != 1)
                                    tz = tzCur.NumberTimeZones;
                            }
                        }
                    }
                }

                // When isVisDefined is false, SetCompleteUserInfo is skipped and success keeps the
                // result of SetUserInfo.
                if (isVisDefined)
                {
                    if (device.DeviceType == DeviceConnection.DevicesType.INBIO835CM)
                    {
                        // INBIO835CM takes the card as the text string and an empty DataTable. The
                        // other InBio models take the UInt32 card and an empty byte array.
                        success = device.SetCompleteUserInfo(enrollNumber, name, inbioPassword, hasAccess, privilege, strCardNumberInbio,
                    filteredFingerCount, FingerprintsToBytes(list, maxlen), cardStatus, tz, new DataTable());
                    }
                    else
                    {
                        success = device.SetCompleteUserInfo(enrollNumber, name, inbioPassword, hasAccess, privilege, cardNumber,
                        filteredFingerCount, FingerprintsToBytes(list, maxlen), cardStatus, tz, new byte[0]);
                    }
                    
                }
            }
            
            // success comes from SetCompleteUserInfo when that ran, and otherwise from
            // SetUserInfo.
            if (success)
            {
                // idTimeZones is whatever the resolution above produced, the reserve zones, or an
                // empty string.
                ScheduleToInBioVisitor(device, idVisitor, enrollNumber, doorsInBio, idTimeZones);
                AccessUtils.AccessUtils.Log.Debug("Send succes");
                return true;
            }
            else
            {
                AccessUtils.AccessUtils.Log.Debug("Error send");
                return false;
            }

        }
    }
}
