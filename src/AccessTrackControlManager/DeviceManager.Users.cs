/*
 * Pushes one employee's record and credentials to a connected access or time device, and sends
 * task codes to devices as pseudo-users. SetUserDevice resolves the employee from the data layer,
 * then takes one of two routes. For a fixed list of device types it only records the assignment
 * through AddUserToDevice. For all other devices it reconnects if needed, chooses a card, works
 * out a schedule window and time zone, and sends the user record. It then sends fingerprints, a
 * face, an all-in-one record for the Suprema_ types, multi-card door entries and time-zone slots.
 * The private helpers pack fingerprint templates into fixed-size slots and return the first entry
 * of a Hashtable, and the panel handlers only log.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using AccessLogic;
using AccessLogic.AccessDevices;
using System.Diagnostics;
using AccessLogic.AccessEntities;
using DeviceConnections;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Device Manager
    /// </summary>
    public partial class DeviceManager
    {
        /// <summary>
        /// Returns true when the user was written (btResult), or when there was nothing to send: a
        /// device id of "0", an unknown or disabled employee, a device type that is only recorded
        /// in the database, or a user skipped for lacking a schedule. Returns false when the device
        /// id is not in _deviceList, when the device stays disconnected, when the device rejects
        /// the user record, or when any exception escapes the outer try.
        /// </summary>
        public bool SetUserDevice(string deviceID, int enrollNumber, bool hasPassword, bool hasCard, bool hasFingerPrint, bool hasFace, bool hasAccess, int privilege, int doorsInBio, bool hasPalm, bool sendPassword, bool sendCard, bool sendFingerPrint, bool sendFace, bool sendPalm,bool sendVisibleLight ,bool sendBioPhoto)
        {
            // A device id of "0" short-circuits before any lookup, so no device or database work
            // is done for it.
            if (deviceID == "0")
            {
                return true;
            }
            try
            {
                if (_deviceList.ContainsKey(deviceID))
                {
                    DeviceConnection device = (DeviceConnection)_deviceList[deviceID];

                    // Looks the employee up by device number first. The lookup by employee number
                    // is tried only when the first query returns an empty table. If it returns
                    // null, the second lookup is skipped and the null check below ends the call.
                    DataTable employee = _acTrack.Employees.GetEmployeeFromDeviceNumber(enrollNumber, false, true);
                    if(employee != null && employee.Rows.Count == 0)
                    {
                        employee = _acTrack.Employees.GetEmployeeFromNumber(enrollNumber, false, true);
                    }

                    // A missing or disabled employee is reported as success, so this case returns
                    // true rather than false.
                    if (employee == null || employee.Rows.Count == 0)
                    {
                        AccessUtils.AccessUtils.Log.Debug("User does not exist or is disable: " + enrollNumber);
                        return true;
                    }

                    // sID is the employee's database key. Every later card, fingerprint, face,
                    // group and schedule query uses it, while enrollNumber is what goes to the
                    // device itself.
                    string sID = employee.Rows[0]["idEmployees"].ToString();

                    // A match on either DeviceType or TimeTrackDeviceType sends these devices down
                    // a path that only records the user/device link and its credential flags in
                    // the database. The device is never contacted here and the method returns
                    // true.
                    if ( (device.DeviceType == DeviceConnection.DevicesType.Mx8Face || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Mx8Face) ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema ||
                        (device.DeviceType == DeviceConnection.DevicesType.Inbio4Panel || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Inbio4Panel) ||
                         (device.DeviceType == DeviceConnection.DevicesType.Inbio || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Inbio) ||
                         device.DeviceType == DeviceConnection.DevicesType.Network ||
                         (device.DeviceType == DeviceConnection.DevicesType.Access_Time || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Access_Time) ||
                         (device.DeviceType == DeviceConnection.DevicesType.KingOfClocks || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.KingOfClocks) ||
                         (device.DeviceType == DeviceConnection.DevicesType.NetworkV8 || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.NetworkV8) ||
                         (device.DeviceType == DeviceConnection.DevicesType.Mb20 || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Mb20) ||
                         (device.DeviceType == DeviceConnection.DevicesType.FRA206F || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.FRA206F) ||
                         (device.DeviceType == DeviceConnection.DevicesType.Virdi || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Virdi)  ||
                         (device.DeviceType == DeviceConnection.DevicesType.Duo_Px500 || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Duo_Px500))
                    {
                        // Each credential flag is stored only when the employee has that
                        // credential and the caller asked for it to be sent. For example, hasCard
                        // = true with sendCard = false stores 0 for the card.
                        bool sendPasswordF = hasPassword && sendPassword;

                        bool sendCardF = hasCard && sendCard;
                        bool sendFingerPrintF = hasFingerPrint && sendFingerPrint;
                        bool sendFaceF = hasFace && sendFace;
                        bool sendPalmF = hasPalm && sendPalm;

                        _acTrack.Devs.AddUserToDevice(device.IdDevice, sID, doorsInBio, privilege, Convert.ToInt32(sendPasswordF), Convert.ToInt32(sendCardF), Convert.ToInt32(sendFingerPrintF), Convert.ToInt32(sendFaceF), Convert.ToInt32(sendPalmF), Convert.ToInt32(hasAccess), enrollNumber);

                        return true;
                    }
                    // Makes one reconnection attempt over Ethernet, with 100 ms pauses on either
                    // side, before giving up on a disconnected device.
                    if (!device.Connected)
                    {
                        Thread.Sleep(100);
                        device.ConnectEthernet();
                        Thread.Sleep(100);
                    }
                    if (!device.Connected)
                    {
                        AccessUtils.AccessUtils.Log.Debug("Device is not connected: " + device.Name);
                        return false;
                    }
                    // Last-communication time is updated only after the connection is confirmed,
                    // so a device that failed to reconnect keeps its previous timestamp.
                    UpdateDeviceLastCommunication(deviceID);

                    // devNumber is the employee's "devicename" column. It is passed to the device
                    // as the user's name and appears in the log lines.
                    string devNumber = employee.Rows[0]["devicename"].ToString();

                    int password = 0;
                    if (sendPassword)
                    {
                        try
                        {
                            // A null or non-numeric password column throws and is swallowed, so
                            // the password sent stays 0.
                            password = Convert.ToInt32(employee.Rows[0]["password"]);
                        }
                        catch { }
                    }
                    // pCard is the card as text, used by most SetUserInfo calls and by
                    // Suprema_Access. Card is its numeric form for the other Suprema_ types and
                    // the DigitalPersona path. customCardID, originalCard and CardIntegration stay
                    // at their defaults unless an active card is found.
                    string pCard = "0";
                    uint Card = 0;
                    int customCardID = 0;
                    string originalCard = "";
                    string CardIntegration = "";
                    if (sendCard & hasCard)
                    {
                        DataTable cards = _acTrack.Cards.GetEmployeeRFID_Card(sID, true);
                        if (cards != null && cards.Rows.Count > 0)
                        {
                            // Cards are considered only when the query returns rows and
                            // HasEmployeeActiveCard accepts the table. Otherwise every card
                            // variable keeps its default and no card is sent.
                            bool employeeHasCard = AccessUtils.AccessUtils.HasEmployeeActiveCard(cards);
                            if (employeeHasCard)
                            {
                                try
                                {
                                    // rowID stays 0 when there is a single card row, or when none
                                    // of the selection rules below matches any row.
                                    int rowID = 0;
                                    if (cards.Rows.Count > 1)
                                    {
                                        // These two device ids pick the card whose "number" text
                                        // is longest. For example, with "1234" and "98765432" the
                                        // second row is chosen. A tie keeps the earlier row
                                        // because the comparison is strict.
                                        if(deviceID == "9c492cb3-abf3-465c-8d0b-e54c0c88465d" || deviceID == "a3b9f02a-645e-4bdf-963c-bff83f0700e1") // devices that use custom ids
                                        {
                                            AccessUtils.AccessUtils.Log.Debug("custom ids devices ");
                                            int maxLength = 0;
                                            for (int i = 0; i < cards.Rows.Count; i++)
                                            {
                                                if (cards.Rows[i]["number"].ToString().Length > maxLength)
                                                {
                                                    rowID = i;
                                                    maxLength = cards.Rows[i]["number"].ToString().Length;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // && binds tighter than ||, so this branch runs either
                                            // when two cards are needed with a positive offset, or
                                            // when the device is integrated.
                                            if (device.NeedSentTwoCards && device.NumberToAddTwoCards > 0 || device.IsIntegrated)
                                            {
                                                AccessUtils.AccessUtils.Log.Debug("Need to send two cards or is integrated, check what line has the two cards");
                                                //if need to send two cards
                                                for (int i = 0; i < cards.Rows.Count; i++)
                                                {
                                                    // Picks the first row whose originalNumber is not
                                                    // "-1", which is the row that carries a second,
                                                    // integration number. Without such a row, rowID
                                                    // stays 0.
                                                    if (cards.Rows[i]["originalNumber"].ToString() != "-1")
                                                    {
                                                        rowID = i;
                                                        break;
                                                    }
                                                }
                                            }
                                            else//should be the shorter card id
                                            {
                                                // Among rows whose originalNumber is "-1", picks the
                                                // shortest "number". For example, "5678" beats
                                                // "123456789". The 999 start means any row that
                                                // passes the filter wins the first comparison.
                                                int minLength = 999;
                                                for (int i = 0; i < cards.Rows.Count; i++)
                                                {
                                                    if (cards.Rows[i]["number"].ToString().Length < minLength &&
                                                        cards.Rows[i]["originalNumber"].ToString() == "-1")
                                                    {
                                                        rowID = i;
                                                        minLength = cards.Rows[i]["number"].ToString().Length;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    #region set the sent cards 
                                    // In two-card mode originalCard holds the plain number and
                                    // CardIntegration holds the second number. Later, both being
                                    // non-empty triggers a second user record and a second
                                    // ScheduleToInBio call at enrollNumber + NumberToAddTwoCards.
                                    if (device.NeedSentTwoCards && device.NumberToAddTwoCards > 0)
                                    {
                                        originalCard = cards.Rows[rowID]["number"].ToString();
                                        if (cards.Rows[rowID]["originalNumber"].ToString() != "-1")
                                        {
                                            CardIntegration = cards.Rows[rowID]["originalNumber"].ToString();
                                        }
                                        else
                                        {
                                            CardIntegration = cards.Rows[rowID]["numberIntegration"].ToString();
                                        }
                                    }
                                    // Integrated devices that need conversion send the integration
                                    // number as pCard. The numeric Card is then left at 0, which
                                    // lets the DigitalPersona tag conversion below fill it in.
                                    if (device.IsIntegrated && device.NeedCardConversion)
                                    {
                                        pCard = cards.Rows[rowID]["numberIntegration"].ToString();
                                    }
                                    // When no integration number was set, or it was empty or "0",
                                    // the plain card number is sent instead and Card gets a
                                    // numeric value too.
                                    if (pCard == "" || pCard == "0")
                                    {
                                        pCard = cards.Rows[rowID]["number"].ToString();
                                        ulong pCardULong = Convert.ToUInt64(cards.Rows[rowID]["number"]);
                                    
                                        // 4294967295 is uint.MaxValue. A number below it fits in
                                        // Card. A larger one, such as 5000000000, sets Card to 1
                                        // while pCard still carries the full text.
                                        if (pCardULong < 4294967295)
                                        {
                                            Card = Convert.ToUInt32(cards.Rows[rowID]["number"]);
                                        }
                                        else
                                        {
                                            Card = 1;
                                        }
                                    }
                                    #endregion

                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Cards to send, normal: {0}; integration: {1}; orignal: {2}", pCard, CardIntegration, originalCard));
                                     
                                    
                                    // A non-numeric customID throws into the catch below. Values
                                    // already assigned to pCard, Card and the two-card fields are
                                    // kept, and customCardID stays 0.
                                    customCardID = Convert.ToInt32(cards.Rows[rowID]["customID"]);
                                }
                                catch (Exception ex)
                                {
                                    AccessUtils.AccessUtils.Log.Error("", ex);
                                }
                            }

                        }
                    }

                    try
                    {
                        // Runs only for DigitalPersona time devices that have no numeric card yet.
                        // It derives Card from the employee's tag instead.
                        if ((device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.DigitalPersona ||
                             device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.DigitalPersona_Strict) &&
                             Card == 0)
                        {
                            //CONVERT TO 6 DIGITS AND THEN IN AN INT
                            string employeeTag = "";
                            DataTable tag = _acTrack.Employees.GetTagOfEmployee(sID);
                            if (tag != null && tag.Rows.Count > 0)
                            {
                                employeeTag = tag.Rows[0]["number"].ToString();
                                if (employeeTag.Length > 6)
                                {
                                    // Keeps the last six characters and parses them as
                                    // hexadecimal. For example, tag "12AB34CD" becomes "AB34CD",
                                    // which is 11220173. Six hex digits always fit in an int. A
                                    // non-hex tag throws and is logged, leaving Card at 0.
                                    employeeTag = employeeTag.Substring(employeeTag.Length - 6, 6);
                                }
                                int cardHex = int.Parse(employeeTag, System.Globalization.NumberStyles.HexNumber);
                                Card = Convert.ToUInt32(cardHex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error(ex.Message, ex);
                    }


                    // Both tables start empty and stay empty when a credential is not requested or
                    // the query returns null. That way the fingerprint filter and the face builder
                    // below always get a non-null table.
                    DataTable dTable = new DataTable();
                    if (sendFingerPrint & hasFingerPrint)
                    {
                        //Get employee fingers 
                        dTable = _acTrack.FingerPrints.GetEmployeeFingerPrint(sID);
                        if (dTable == null)
                        {
                            dTable = new DataTable();
                        }
                    }
                    DataTable faceTable = new DataTable();
                    if (sendFace & hasFace)
                    {
                        //Get employee faces 
                        faceTable = _acTrack.Faces.GetEmployeeFace(sID);
                        if (faceTable == null)
                        {
                            faceTable = new DataTable();
                        }
                    }

                    bool btResult = false;

                    // The device's data is refreshed before the user is written, and again after
                    // SetUserInfo and after each fingerprint.
                    bool dataRefreshed = device.RefreshData();

                    string startDate = "";
                    string endDate = "";
                    string timeZone = "";

                    DateTime currentDate = DateTime.Now;

                    DataTable groupSchedule = null;
                    DataTable groups = null;

                    // Group schedules are used only when the device has UseGroups set and the
                    // employee belongs to at least one group. Only the first group row is
                    // consulted. Otherwise the employee's own schedule for this device and the
                    // current date is used.
                    if (device.UseGroups)
                    {
                        groups = _acTrack.Groups.GetAllGroupsFromOneEmployee(sID);
                    }

                    if (groups != null && groups.Rows.Count > 0)
                    {
                        AccessUtils.AccessUtils.Log.Debug("Employees has group, check schedule of group");
                        groupSchedule = _acTrack.Schedules.GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(groups.Rows[0]["idGroups"].ToString(), currentDate, device.IdDevice);
                    }
                    else
                    {
                        //check if employee has schedule to this device for the period of time
                        groupSchedule = _acTrack.Schedules.GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(sID, currentDate, device.IdDevice);
                    }

                    bool hasDefaultTimeZone = false;
                    // With no schedule rows, the device's own defaultTimeZones column is used when
                    // it is not empty. The window then starts today and ends 50 years later, both
                    // formatted as yyyyMMdd like the schedule dates.
                    if (groupSchedule == null || groupSchedule.Rows.Count == 0)
                    {
                        //if does not have normal schedule, check if have default to apply:
                        DataTable device_ = _acTrack.Devs.GetDevicesById(deviceID);
                        if (device_ != null && device_.Rows.Count > 0)
                        {
                            if (device_.Rows[0]["defaultTimeZones"].ToString() != "")
                            {
                                hasDefaultTimeZone = true;
                                timeZone = device_.Rows[0]["defaultTimeZones"].ToString();
                                startDate = DateTime.Now.ToString("yyyyMMdd");
                                endDate = DateTime.Now.AddYears(50).ToString("yyyyMMdd");
                            }
                        }
                    }

                    // sendUserToDevice becomes false only when there is no default time zone,
                    // OnlySendUserIfHaveSchedule is on, no schedule rows were found, and the
                    // device is not a time device. In that case the method returns true below
                    // without writing anything.
                    bool sendUserToDevice = true;
                    if (hasDefaultTimeZone == false)
                    {
                        if (_acTrack.DataLayer.OnlySendUserIfHaveSchedule)
                        {
                            AccessUtils.AccessUtils.Log.Debug("OnlySendUserIfHaveSchedule, check if user has schedule to send: ");
                            sendUserToDevice = false;
                            if (groupSchedule != null && groupSchedule.Rows.Count > 0)
                            {
                                AccessUtils.AccessUtils.Log.Debug("Need schedule to send has true");
                                sendUserToDevice = true;
                            }

                            if (sendUserToDevice == false && device.IsTimeDevice)
                            {
                                sendUserToDevice = true;
                            }
                        }

                        if (groupSchedule != null && groupSchedule.Rows.Count > 0)
                        {
                            try
                            {
                                //if the user has schedule to the group or have to the employee 
                                startDate = Convert.ToDateTime(groupSchedule.Rows[0]["startDate"]).ToString("yyyyMMdd");
                                endDate = Convert.ToDateTime(groupSchedule.Rows[0]["endDate"]).ToString("yyyyMMdd");
                                timeZone = groupSchedule.Rows[0]["idTimezones"].ToString();
                            }
                            catch (Exception ex)
                            {
                                AccessUtils.AccessUtils.Log.Error("", ex);
                            }
                        }
                        else if (device.DeviceType == DeviceConnection.DevicesType.DigitalPersona || device.DeviceType == DeviceConnection.DevicesType.DigitalPersona_Strict)
                        {
                            // With no current schedule, DigitalPersona devices load every schedule
                            // for the employee and device, without a date filter. They take the
                            // first row whose start date is after now. If none qualify, the window
                            // and time zone stay empty.
                            groupSchedule = _acTrack.Schedules.GetTimeZonesEmployeesSchedulesFromEmployeeAndDevice(sID, device.IdDevice);
                            //is needed to be use on Digital Persona time devices in order to receive the start date corrected! DO NOT REMOVE THIS!
                            if (groupSchedule != null && groupSchedule.Rows.Count > 0)
                            {
                                foreach (DataRow row in groupSchedule.Rows)
                                {
                                    DateTime rowDate = Convert.ToDateTime(row["startDate"]);
                                    if (rowDate > DateTime.Now)
                                    {
                                        startDate = Convert.ToDateTime(row["startDate"]).ToString("yyyyMMdd");
                                        endDate = Convert.ToDateTime(row["endDate"]).ToString("yyyyMMdd");
                                        timeZone = row["idTimezones"].ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    string employeeGroupNumber = "";
                    // For DigitalPersona devices, the group value sent is the employee's group
                    // number when it parses as an int, and the enroll number otherwise. For
                    // example, a group of "abc" with enroll 25 sends "25". For other device types
                    // it stays empty.
                    if (device.DeviceType == DeviceConnection.DevicesType.DigitalPersona || device.DeviceType == DeviceConnection.DevicesType.DigitalPersona_Strict)
                    {
                        try
                        {
                            int groupNumber = -1;
                            if(Int32.TryParse(_acTrack.Employees.GetEmployeeGroupFromNumber(enrollNumber), out groupNumber))
                            {
                                employeeGroupNumber = groupNumber.ToString();
                            }
                            else
                            {
                                employeeGroupNumber = enrollNumber.ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            AccessUtils.AccessUtils.Log.Error("", ex);
                        }
                    }
                    if (sendUserToDevice)
                    {
                        AccessUtils.AccessUtils.Log.Debug("send user: " + enrollNumber + ", to device: " + devNumber);
                        // hasAccess is passed twice, in two separate argument positions. Only this
                        // first call's result goes into btResult, which decides the method's
                        // return unless the Suprema_ block below replaces it.
                        btResult = device.SetUserInfo(enrollNumber, devNumber, password.ToString(), privilege, hasAccess, pCard, hasAccess, employeeGroupNumber, startDate, endDate);

                        if(originalCard != "" && CardIntegration != "")
                        {
                            Thread.Sleep(500);

                            // The second record uses the integration card at an offset enroll
                            // number. For example, enroll 25 with NumberToAddTwoCards 10000 writes
                            // user 10025. Its result is not checked, and the 500 ms pauses bracket
                            // the write.
                            device.SetUserInfo(enrollNumber + device.NumberToAddTwoCards, devNumber, password.ToString(), privilege, hasAccess, CardIntegration, hasAccess, employeeGroupNumber, startDate, endDate);
                            Thread.Sleep(500);
                        }

                        AccessUtils.AccessUtils.Log.Debug("sucessSetingUserInfo " + btResult);
                        dataRefreshed = device.RefreshData();
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("Employee does not have schedule, do not send to device!");
                        return true;
                    }
                    //sending user to the device
                    bool sendPasswordF1 = hasPassword && sendPassword;
                    bool sendCardF1 = hasCard && sendCard;
                    bool sendFingerPrintF1 = hasFingerPrint && sendFingerPrint;
                    bool sendFaceF1 = hasFace && sendFace;
                    bool sendPalmF1 = hasPalm && sendPalm;

                    // The database link is recorded after the device write regardless of btResult.
                    // Each flag is again the employee's credential combined with the matching send
                    // request.
                    _acTrack.Devs.AddUserToDevice(device.IdDevice, sID, doorsInBio, privilege, Convert.ToInt32(sendPasswordF1), Convert.ToInt32(sendCardF1), Convert.ToInt32(sendFingerPrintF1), Convert.ToInt32(sendFaceF1), Convert.ToInt32(sendPalmF1), Convert.ToInt32(hasAccess), enrollNumber);

                    // The template list comes from dTable, which is empty when fingerprints were
                    // not requested. In that case the loop and the Suprema_ template count both
                    // see zero entries.
                    ArrayList templateList = _acTrack.FingerPrints.GetFilteredFingerPrintsList(dTable, device.DeviceType, sID);
                    AccessUtils.AccessUtils.Log.Debug("Number of fingers: " + templateList.Count);

                    for (int i = 0; i < templateList.Count; i++)
                    {
                        bool enrollSucess = true;
                        FingerPrints fp = (FingerPrints)templateList[i];
                        // UniNFC devices also receive the raw template bytes. Every other type
                        // outside the Suprema_ list gets the string template only, with a 100 ms
                        // pause after each finger.
                        if (device.DeviceType == DeviceConnection.DevicesType.UniNFC_Mini || device.DeviceType == DeviceConnection.DevicesType.UniNFC_All_In_One)
                        {
                            enrollSucess = device.SetEnrollData(enrollNumber, fp.Index, 0 , fp.TemplateStr, Convert.ToInt32(fp.PasswordFP), fp.TemplateBytes);
                        }
                        else if (device.DeviceType == DeviceConnection.DevicesType.Suprema_Biolite ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_Faceid ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationL2 ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_Biominiplus ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationL2B ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_XPass ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationAE ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_Faceid2 ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationA2 ||
                            device.DeviceType == DeviceConnection.DevicesType.Suprema_BioEntryW2 || device.DeviceType == DeviceConnection.DevicesType.Suprema_Access)
                        {
                            // The listed Suprema_ types get no per-finger write. Their templates
                            // are sent together through SetCompleteUserInfo further down.
                            enrollSucess = false;

                        }
                        else
                        {
                            enrollSucess = device.SetEnrollData(enrollNumber, fp.Index, 0 ,fp.TemplateStr, Convert.ToInt32(fp.PasswordFP));
                            #region FCP
                            AccessUtils.AccessUtils.Log.Debug(string.Format("result send finger {0} for device: {1}", fp.Index, enrollSucess));
                            Thread.Sleep(100);
                            #endregion
                        }

                        device.RefreshData();
                    }

                    if (sendFace & hasFace)
                    {
                        // Only the first face built from faceTable is sent. The list is always
                        // built with the Mx8_Face device type, whatever the connected device is.
                        ArrayList empPhotoList = _acTrack.Faces.BuildFaceList(enrollNumber.ToString(), faceTable, AccessLogic.AccessDevices.Devices.DeviceType.Mx8_Face);
                        if (empPhotoList.Count > 0)
                        {
                            // The fixed value 50 is passed as the third argument. The template's
                            // own length is given as the data size.
                            device.SetFace(device.MachineNumber, enrollNumber, 50, ((Faces)empPhotoList[0]).TemplateStr, ((Faces)empPhotoList[0]).TemplateStr.Length);
                        }
                    }


                    if(device.DeviceType == DeviceConnection.DevicesType.Suprema_Biolite || device.DeviceType == DeviceConnection.DevicesType.Suprema_Biominiplus ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema_Faceid || device.DeviceType == DeviceConnection.DevicesType.Suprema_Faceid2 ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationL2 || device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationL2B ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema_XPass || device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationAE ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema_BiostationA2 || device.DeviceType == DeviceConnection.DevicesType.Suprema_BioEntryW2 ||
                        device.DeviceType == DeviceConnection.DevicesType.Suprema_Access)
                    {
                        
                        // Each fingerprint takes a 768-byte slot in the packed buffer built by
                        // FingerprintsToBytes.
                        int maxSize = 768;

                        int passw = -1;
                        try
                        {
                            passw = password;
                        }
                        catch
                        {

                        }

                        // Without FCP, proceedSend stays true and 255 is sent as the time-zone
                        // value. With FCP, the user is sent only when a time zone was found, or
                        // when the device is a time device, which then gets 8.
                        int timezonesSchedule = 255;
                        bool proceedSend = true;

                        if (_acTrack.DataLayer.FCP)
                        {
                            proceedSend = false;

                            if (timeZone != "")
                            {
                                proceedSend = true;

                                AccessTimeZone atz = _acTrack.AccessTimeZone;
                                atz.LoadAccessTimeZone(timeZone);
                                // The loaded zone's NumberTimeZones replaces 255 unless it equals
                                // 1, in which case 255 is kept.
                                if (atz.NumberTimeZones != 1)
                                {
                                    timezonesSchedule = atz.NumberTimeZones;
                                }
                                
                            }

                            if(!proceedSend && device.IsTimeDevice)
                            {
                                timezonesSchedule = 8;
                                proceedSend = true;
                            }
                        }

                        if(proceedSend)
                        {
                            // Suprema_Access gets the card as text plus the face table. The other
                            // Suprema_ types get the numeric Card and an empty byte array. Either
                            // result overwrites btResult from SetUserInfo.
                            if (device.DeviceType == DeviceConnection.DevicesType.Suprema_Access)
                            {
                                btResult = device.SetCompleteUserInfo(enrollNumber, devNumber, passw, hasAccess, privilege, pCard, templateList.Count, FingerprintsToBytes(templateList, maxSize), customCardID, timezonesSchedule, faceTable);
                            }
                            else
                            {
                                btResult = device.SetCompleteUserInfo(enrollNumber, devNumber, passw, hasAccess, privilege, Card, templateList.Count, FingerprintsToBytes(templateList, maxSize), customCardID, timezonesSchedule, new byte[] { });
                            }
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("User does not have schedule: " + enrollNumber);
                        }
                        
                    }

                    // ScheduleToInBio is called for every device that reaches this point, even
                    // when timeZone is empty. In two-card mode it is repeated for the offset
                    // enroll number, with 500 ms pauses around it.
                    ScheduleToInBio(device, sID, enrollNumber, doorsInBio, timeZone, groupSchedule);

                    if(originalCard !="" && CardIntegration != "")
                    {
                        Thread.Sleep(500);

                        ScheduleToInBio(device, sID, enrollNumber + device.NumberToAddTwoCards, doorsInBio, timeZone, groupSchedule);
                        Thread.Sleep(500);
                    }

                    if(_acTrack.DataLayer.InbioMultiCard)
                    {
                        if (device.DeviceType == DeviceConnection.DevicesType.DigitalPersona || device.DeviceType == DeviceConnection.DevicesType.DigitalPersona_Strict)
                        {
                            try
                            {

                                // Existing multi-card entries for this group number are deleted
                                // first, so rewriting a user does not leave stale door entries
                                // behind.
                                device.deleteInbioMultiCard("", employeeGroupNumber);

                                bool door1 = false;
                                bool door2 = false;
                                bool door3 = false;
                                bool door4 = false;
                                // doorsInBio is treated as a bit mask: 1 is door 1, 2 is door 2, 4
                                // is door 3 and 8 is door 4. For example, 5 = 1 + 4 opens doors 1
                                // and 3, and 15 opens all four. Any value outside 1–15 leaves
                                // every door false, so no entries are written.
                                switch (doorsInBio)
                                {
                                    case 1:
                                        door1 = true;
                                        door2 = false;
                                        door3 = false;
                                        door4 = false;
                                        break;
                                    case 2:
                                        door1 = false;
                                        door2 = true;
                                        door3 = false;
                                        door4 = false;
                                        break;
                                    case 3:
                                        door1 = true;
                                        door2 = true;
                                        door3 = false;
                                        door4 = false;
                                        break;
                                    case 4:
                                        door1 = false;
                                        door2 = false;
                                        door3 = true;
                                        door4 = false;
                                        break;
                                    case 5:
                                        door1 = true;
                                        door2 = false;
                                        door3 = true;
                                        door4 = false;
                                        break;
                                    case 6:
                                        door1 = false;
                                        door2 = true;
                                        door3 = true;
                                        door4 = false;
                                        break;
                                    case 7:
                                        door1 = true;
                                        door2 = true;
                                        door3 = true;
                                        door4 = false;
                                        break;
                                    case 8:
                                        door1 = false;
                                        door2 = false;
                                        door3 = false;
                                        door4 = true;
                                        break;
                                    case 9:
                                        door1 = true;
                                        door2 = false;
                                        door3 = false;
                                        door4 = true;
                                        break;
                                    case 10:
                                        door1 = false;
                                        door2 = true;
                                        door3 = false;
                                        door4 = true;
                                        break;
                                    case 11:
                                        door1 = true;
                                        door2 = true;
                                        door3 = false;
                                        door4 = true;
                                        break;
                                    case 12:
                                        door1 = false;
                                        door2 = false;
                                        door3 = true;
                                        door4 = true;
                                        break;
                                    case 13:
                                        door1 = true;
                                        door2 = false;
                                        door3 = true;
                                        door4 = true;
                                        break;
                                    case 14:
                                        door1 = false;
                                        door2 = true;
                                        door3 = true;
                                        door4 = true;
                                        break;
                                    case 15:
                                        door1 = true;
                                        door2 = true;
                                        door3 = true;
                                        door4 = true;
                                        break;
                                }

                                // When the employee has dependencies, one entry per door is
                                // written for each dependency. The key is indexNumber + group
                                // number + a two-digit door. For example, indexNumber "3", group
                                // "12" and door 2 give "31202", and the dependency's number is
                                // passed as its card field.
                                DataTable dependences = _acTrack.Employees.GetEmployeesDependencies(sID);
                                if (dependences != null && dependences.Rows.Count > 0)
                                {
                                    foreach (DataRow dependence in dependences.Rows)
                                    {
                                        if (door1)
                                        {
                                            // Each enabled door also gets its
                                            // DoorNMultiCardOpenDoor parameter set to 1. This is
                                            // repeated for every dependency.
                                            device.setInbioMultiCard(dependence["indexNumber"].ToString() + employeeGroupNumber + "01",
                                            "1",
                                            employeeGroupNumber,
                                            dependence["number"].ToString(),
                                            "",
                                            "",
                                            "");

                                            device.setInbioParameters("Door1MultiCardOpenDoor=1");
                                        }
                                        if (door2)
                                        {
                                            device.setInbioMultiCard(dependence["indexNumber"].ToString() + employeeGroupNumber + "02",
                                                "2",
                                                employeeGroupNumber,
                                                dependence["number"].ToString(),
                                                "",
                                                "",
                                                "");

                                            device.setInbioParameters("Door2MultiCardOpenDoor=1");
                                        }
                                        if (door3)
                                        {
                                            device.setInbioMultiCard(dependence["indexNumber"].ToString() + employeeGroupNumber + "03",
                                                "3",
                                                employeeGroupNumber,
                                                dependence["number"].ToString(),
                                                "",
                                                "",
                                                "");

                                            device.setInbioParameters("Door3MultiCardOpenDoor=1");
                                        }
                                        if (door4)
                                        {
                                            device.setInbioMultiCard(dependence["indexNumber"].ToString() + employeeGroupNumber + "04",
                                                "4",
                                                employeeGroupNumber,
                                                dependence["number"].ToString(),
                                                "",
                                                "",
                                                "");

                                            device.setInbioParameters("Door4MultiCardOpenDoor=1");
                                        }
                                    }
                                }
                                else
                                {
                                    //add the employee to the table
                                    if (door1)
                                    {
                                        // Without dependencies, the key is the enroll number
                                        // followed by a four-digit door. For example, enroll 25
                                        // and door 1 give "250001", and no card is passed.
                                        device.setInbioMultiCard(enrollNumber + "0001",
                                        "1",
                                        employeeGroupNumber,
                                        "",
                                        "",
                                        "",
                                        "");

                                        device.setInbioParameters("Door1MultiCardOpenDoor=1");
                                    }
                                    if (door2)
                                    {
                                        device.setInbioMultiCard(enrollNumber + "0002",
                                            "2",
                                            employeeGroupNumber,
                                            "",
                                            "",
                                            "",
                                            "");

                                        device.setInbioParameters("Door2MultiCardOpenDoor=1");
                                    }
                                    if (door3)
                                    {
                                        device.setInbioMultiCard(enrollNumber + "0003",
                                            "3",
                                            employeeGroupNumber,
                                            "",
                                            "",
                                            "",
                                            "");

                                        device.setInbioParameters("Door3MultiCardOpenDoor=1");
                                    }
                                    if (door4)
                                    {
                                        device.setInbioMultiCard(enrollNumber + "0004",
                                            "4",
                                            employeeGroupNumber,
                                            "",
                                            "",
                                            "",
                                            "");

                                        device.setInbioParameters("Door4MultiCardOpenDoor=1");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AccessUtils.AccessUtils.Log.Error("", ex);
                            }
                        }
                    }

                    //for inbio devices
                    if (sendUserToDevice && timeZone != "")
                    {
                        // Inbio-family devices receive their time-zone slots only when a time zone
                        // was resolved above.
                        if (device.DeviceType == DeviceConnection.DevicesType.Inbio4 || device.DeviceType == DeviceConnection.DevicesType.Inbio5 ||
                            device.DeviceType == DeviceConnection.DevicesType.Inbio160 || device.DeviceType == DeviceConnection.DevicesType.Inbio260 ||
                            device.DeviceType == DeviceConnection.DevicesType.Inbio460 || device.DeviceType == DeviceConnection.DevicesType.SIC_260 ||
                            device.DeviceType == DeviceConnection.DevicesType.Inbio_Workstation
                            || device.DeviceType == DeviceConnection.DevicesType.Inbio460Panel)
                        {
                            AccessUtils.AccessUtils.Log.Debug("Employee has schedulee: " + timeZone);
                            //else it has schedule so we need to set the timeZone of the user and the ID key to the device.
                            ArrayList schedule = new ArrayList();
                            AccessTimeZone acZone = _acTrack.AccessTimeZone;
                            acZone.LoadAccessTimeZone(timeZone);
                            {
                                schedule.Clear();
                                if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.Inbio_Workstation)
                                {
                                    // Workstation devices get three consecutive slots per zone
                                    // plus a trailing 1. For example, NumberTimeZones 2 gives
                                    // 2*3-2 = 4 and the list [4, 5, 6, 1]. This branch tests
                                    // TimeTrackDeviceType, while the surrounding check tests
                                    // DeviceType.
                                    int timeZoneNumber = acZone.NumberTimeZones * 3 - 2;
                                    schedule.Add(timeZoneNumber);
                                    schedule.Add(timeZoneNumber + 1);
                                    schedule.Add(timeZoneNumber + 2);
                                    schedule.Add(1);
                                }
                                else
                                {
                                    schedule.Add(acZone.NumberTimeZones);
                                }
                            }

                            // The result of setting the time zone is only logged. It does not
                            // affect the method's return value.
                            bool result2 = device.SetUserTZ(enrollNumber, schedule);

                            AccessUtils.AccessUtils.Log.Debug("Result set schedule: " + result2);
                        }
                    }
                    if (btResult == true)
                    {
                        // The employee's access flag is updated in the database only when the last
                        // user write succeeded. Otherwise execution falls through to return false.
                        _acTrack.Employees.UpdateEmployee(sID, hasAccess);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("SetUserDevice error: " + ex.Message, ex);
            }
            return false;

        }

        /// <summary>
        /// Sends a task-management code to a device as a user record. The code is used as the
        /// enroll number, the row's name and card are sent, and the password is empty with
        /// privilege 0 and access enabled. Connection handling matches SetUserDevice. The result is
        /// false when no task row exists for the code, when the device stays disconnected, or when
        /// an exception is caught.
        /// </summary>
        public bool SetTaskDevice(string deviceID, int code)
        {
            if (deviceID == "0")
            {
                return true;
            }
            try
            {
                if (_deviceList.ContainsKey(deviceID))
                {
                    DeviceConnection device = (DeviceConnection)_deviceList[deviceID];

                    if (!device.Connected)
                    {
                        Thread.Sleep(100);
                        device.ConnectEthernet();
                        Thread.Sleep(100);
                    }
                    if (!device.Connected)
                    {
                        AccessUtils.AccessUtils.Log.Debug("Device is not connected: " + device.Name);
                        return false;
                    }
                    UpdateDeviceLastCommunication(deviceID);

                    bool result = false;
                    DataTable table = _acTrack.Devs.GetTaskManagementByCode(code.ToString());
                    if (table != null && table.Rows.Count > 0)
                    {
                        result = device.SetUserInfo(code, table.Rows[0]["name"].ToString(), "", 0, true, table.Rows[0]["card"].ToString(), true, "", "", "");
                    }
                    return result;

                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("SetTaskDevice error: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// transform a fp VALID list in a byte array contracted with max size , with empty spaces in the end if needed
        /// </summary>
        /// <param name="fingerPrints"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        private byte[] FingerprintsToBytes(ArrayList fingerPrints, int maxSize)
        {
            // The buffer is zero-filled, with one maxSize slot per template. For example, two
            // templates at 768 bytes give 1536 bytes.
            byte[] bytes = new byte[fingerPrints.Count * maxSize];
            for (int i = 0; i < fingerPrints.Count; i++)
            {
                FingerPrints fp = (FingerPrints)fingerPrints[i];
                // Template i is copied to offset i * maxSize and cut off at maxSize bytes. A
                // 500-byte template fills bytes 0–499 of its slot and leaves 500–767 zero.
                Buffer.BlockCopy(fp.TemplateBytes, 0, bytes, i * maxSize, Math.Min(fp.TemplateBytes.Length, maxSize));
            }
            return bytes;
        }

        /// <summary>
        /// Returns the first door found while enumerating the device's Hashtable, whose order is
        /// not guaranteed. If the device has no doors, it logs a warning and returns a new Doors
        /// bound to the data layer rather than null.
        /// </summary>
        private Doors GetFirstDeviceDoor(string idDevice)
        {
            Hashtable doors = (Hashtable)_deviceDoors[idDevice];
            foreach (int key in doors.Keys)
            {
                return (Doors)doors[key];
            }
            AccessUtils.AccessUtils.Log.Warn("Get first device door - Device id :" + idDevice + " don't have any door! ");
            return new Doors(_acTrack.DataLayer);
        }

        /// <summary>
        ///  Get first hashTableTag key
        /// </summary>
        /// <param name="hashtableTags"></param>
        /// <returns>String non encripted tag</returns>
        private string GetFirstCardNumber(Hashtable hashtableTags)
        {
            foreach (string key in hashtableTags.Keys)
            {
                return key;
            }
            AccessUtils.AccessUtils.Log.Warn("Get first tag on hashTableTags! ");
            return "-1";
        }

        #region PanelConnection Events
        /// <summary>
        /// Logs a panel error with its exception. No reconnection or state change happens here.
        /// </summary>
        void panel_OnError(object Sender, Exception ex)
        {
            AccessUtils.AccessUtils.Log.Error("Error on panel!", ex);
        }


        /// <summary>
        /// Logs a panel disconnection only. The endpoint argument is not used.
        /// </summary>
        void panel_OnDisconnect(object Sender, System.Net.IPEndPoint EndPoint)
        {
            AccessUtils.AccessUtils.Log.Info("Panel disconected!");
        }
        #endregion

    }
}
