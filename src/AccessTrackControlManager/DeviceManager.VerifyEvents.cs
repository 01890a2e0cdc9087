/*
 * Receives events from several terminal connection libraries, finds the reporting device and the
 * person in the database, and records movements through EmployeeMoviments or VisitorMoviments,
 * opening doors when a schedule allows it. The verify handlers for connection-based and Anviz
 * terminals and the Virdi log handler reduce their event arguments to a common set and pass them
 * to ProcessNewMoviment. The Suprema log handler does its own employee and visitor lookup and
 * writes the movements itself. Most handlers also refresh the device's last-communication time
 * through UpdateDeviceLastCommunication, and the connect and disconnect handlers do only that.
 * OpenRelay drives an HTTP relay board through doPost: it posts once to switch the relay, then
 * posts again from a background thread after the device's release time.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using AccessLogic;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using AccessUtils;
using DataLayer;
using DeviceConnections;
using KimaldiKeyboardManager;
using log4net;
using PanelDeviceConnection;
using PushServer;
using SupremaServer;
using VirdiServer;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        //Control Sector
        private void OpenRelay(Devices dbDevices, string idDevices, int relayToUnlock)
        {
            // Any exception here, from the database lookup, the releaseTime conversion or starting
            // the thread, is logged and swallowed, so callers never learn that the door did not
            // open.
            try
            {
                // Nothing is posted for this one fixed device id; the method returns without
                // logging.
                if (idDevices != "1b427d1e-48e0-43b4-b960-30020af78eaa")
                {
                    // Only the first returned row is used. An empty or null table means no request
                    // is sent.
                    DataTable dt = dbDevices.GetDevicesById(idDevices);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // releaseTime is read as whole seconds. A non-numeric value throws, the
                        // catch below logs it, and the relay is never switched.
                        int delay = Convert.ToInt32(dt.Rows[0]["releaseTime"].ToString());
                        string ip = dt.Rows[0]["ipAddress"].ToString();
                        string port = dt.Rows[0]["port"].ToString();
                        string communicationLogin = dt.Rows[0]["communicationLogin"].ToString();
                        string communicationPassword = dt.Rows[0]["communicationPassword"].ToString();

                        AccessUtils.AccessUtils.Log.Debug($"_device_OnPushEvent :  Open device IP: {ip}, relay: {relayToUnlock}");
                        // close is false, so doPost does not read the response body. It only
                        // reports whether a response came back.
                        bool reqOk = doPost(relayToUnlock, ip, port, communicationLogin, communicationPassword, false);

                        // The switch-back is scheduled only when the first request succeeded. If
                        // it failed, no second post is made.
                        if (reqOk)
                        {

                            // A dedicated thread keeps the caller from blocking for the whole
                            // release time. The lambda captures this call's locals, so each open
                            // has its own close.
                            Thread t = new Thread(() =>
                            {
                                // As a background thread it does not keep the process alive, so a
                                // close still waiting when the process exits is never sent.
                                Thread.CurrentThread.IsBackground = true;

                                // With releaseTime 5 the thread sleeps 5000 ms before the second
                                // post. With 0 it posts again at once.
                                Thread.Sleep(delay * 1000);

                                AccessUtils.AccessUtils.Log.Debug($"_device_OnPushEvent :  Close device IP: {ip}, relay: {relayToUnlock}");
                                // close is true, so doPost also reads the relay status from the
                                // response. A failure here is only logged and is not retried.
                                if (!doPost(relayToUnlock, ip, port, communicationLogin, communicationPassword, true))
                                {
                                    AccessUtils.AccessUtils.Log.Error($"_device_OnPushEvent :  Close device failed IP: {ip}, relay: {relayToUnlock}");
                                }
                            });
                            t.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The same message is logged whatever step failed.
                AccessUtils.AccessUtils.Log.Error("Error on unlock door: ", ex);
            }
        }

        //Events Sector

        private void _device_OnPushEventVisitors(object sender, PushEventVisitorsArgs e)
        {

            // Logs every field of the visitor push event. The client id chooses the data layer
            // built next.
            AccessUtils.AccessUtils.Log.Debug($"_device_OnPushEvent :  IdDevice: {e.IdDevice}; IdVisitors:{e.IdVisitors}; MovementDate:{e.MovementDate}; SerialNumber:{e.SerialNumber}; Card: {e.Cardno}; ClientId: {e.ClientId}");
            // Builds a data layer bound to the event's client id.
            DataLayerAccess dataLayerClient = new DataLayerAccess(e.ClientId);

        }

        /// <summary>
        /// Posts an empty body to the board's relays.cgi endpoint with the device credentials. It
        /// returns true once any response is received and false on any exception. Opening and
        /// closing send the same request. The close flag only decides whether the response is
        /// parsed for the relay status.
        /// </summary>
        private bool doPost(int doorNamber, string ip, string port, string communicationLogin, string communicationPassword, bool close)
        {
            try
            {

                // The relay is chosen by the query parameter. For door 2 the URL ends in
                // relays.cgi?relay=2.
                string reqString = "http://" + ip + ":" + port + "/relays.cgi?relay=" + doorNamber;
                // The log text is the same for opening and closing calls.
                AccessUtils.AccessUtils.Log.Debug("HTTP_Req " + reqString + ": ACESSO PERMITIDO -> ABRIR");

                WebRequest req = WebRequest.Create(reqString);
                // The login and password come from the device row read by OpenRelay.
                req.Credentials = new NetworkCredential(communicationLogin, communicationPassword);
                req.Method = "POST";
                // An empty content type and zero length make this a bodyless POST.
                req.ContentType = "";
                req.ContentLength = 0;

                // For HTTP URLs GetResponse throws WebException on connection failures and error
                // status codes. The catch below turns that into false.
                Stream responseReq = req.GetResponse().GetResponseStream();

                //String result massage is for check if the door is close or not
                if (close)
                {
                    // The whole body is read as UTF-8 text before it is scanned.
                    StreamReader reader = new StreamReader(responseReq, Encoding.UTF8);
                    string resultMassage = reader.ReadToEnd();

                    //Check if result massage is equal to 0 -> NOT OK , 1 -> OK
                    char[] word = new char[11];
                    // Slides an 11-character window over the body. A body shorter than 11
                    // characters gives no iterations, so nothing is checked and the method still
                    // returns true.
                    for (int i = 0; i <= resultMassage.Length - 11; i++)
                    {
                        for (int j = 0; j < 11; j++)
                        {
                            word[j] = resultMassage[i + j];
                        }

                        // The window must start with "Status". Offset 8 in the window is taken as
                        // relay 1's flag and offset 10 as relay 2's flag.
                        if (word[0] == 'S' && word[1] == 't' && word[2] == 'a' && word[3] == 't' && word[4] == 'u' && word[5] == 's')
                        {
                            // When the flag for this door is '1', the same request is sent again
                            // with close false, so that response is not parsed and no further
                            // repeat follows. Its result is ignored.
                            if (doorNamber == 1 && word[8] == '1')
                            {
                                doPost(doorNamber, ip, port, communicationLogin, communicationPassword, false);
                            }
                            // Only door numbers 1 and 2 are checked, so any other door never
                            // triggers a repeat post.
                            if (doorNamber == 2 && word[10] == '1')
                            {
                                doPost(doorNamber, ip, port, communicationLogin, communicationPassword, false);
                            }
                            // Only the first "Status" match is evaluated.
                            break;
                        }
                    }
                }
                // The stream is closed on the success path only. An exception goes straight to the
                // catch.
                responseReq.Close();

                return true;
            }
            catch (Exception ex)
            {
                // The log entry carries the address and relay, and the caller gets false.
                AccessUtils.AccessUtils.Log.Error("doPost " + ip + ":" + port + " relay " + doorNamber, ex);
                return false;
            }
        }

        /// <summary>
        /// Handles Suprema log events. It finds the device by IP, or by serial number if that
        /// fails, then records an employee movement, or a visitor movement when no employee
        /// matches. An event from an unknown device is only logged.
        /// </summary>
        private void _device_OnLogEvent(object sender, SupremaServer.LogEventArgs e)
        {
            AccessUtils.AccessUtils.Log.Debug($"_device_OnLogEvent :  e.IP: {e.IP}; MovementDate:{e.MovementDate}; TnaEvent:{e.TnaEvent}; EnrollNumber:{e.EnrollNumber}");
            DataTable dtDevices = _acTrack.Devs.GetDevicesByIp(e.IP);
            if (dtDevices == null || dtDevices.Rows.Count == 0)
            {
                // The serial number is tried only when the IP lookup returns null or no rows.
                dtDevices = _acTrack.Devs.GetDevicesBySerialNumber(e.SerialNumber.ToString());
            }
            if (dtDevices != null && dtDevices.Rows.Count > 0)
            {
                // Only the first matching device row is used.
                string idDevice = dtDevices.Rows[0]["idDevices"].ToString();

                //Update last communication with device
                UpdateDeviceLastCommunication(idDevice);

                // One Doors instance is created per event and handed to every movement object
                // built below.
                Doors dbDoor = new Doors(_acTrack.DataLayer);
                string nameDevice = dtDevices.Rows[0]["name"].ToString();
                string nameEmployee = "";
                string eventType = "";
                // Defaults to true. A missing, null or non-boolean column makes Convert throw, the
                // empty catch keeps the default, and such a device counts as both an access and a
                // time device.
                bool isAccessDevice = true;
                try
                {
                    isAccessDevice = Convert.ToBoolean(dtDevices.Rows[0]["isAccessDevice"]);
                }
                catch
                {

                }
                bool isTimeDevice = true;
                try
                {
                    isTimeDevice = Convert.ToBoolean(dtDevices.Rows[0]["isTimeDevice"]);
                }
                catch
                {

                }
                //Verify if exists Employee into base data
                DataTable dtEmployee = _acTrack.Employees.GetEmployeeFromDeviceNumber(e.EnrollNumber, false, true);
                // Falls back to lookup by employee number only when the device-number lookup
                // returns an empty table. A null result skips the fallback and goes on to the
                // visitor lookup.
                if (dtEmployee != null && dtEmployee.Rows.Count == 0)
                {
                    dtEmployee = _acTrack.Employees.GetEmployeeFromNumber(e.EnrollNumber, false, true);
                }
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    nameEmployee = dtEmployee.Rows[0]["name"].ToString();
                    // TnaEvent 0 and 1 pick fixed movement and alert type ids. Any other value
                    // picks the type from the device flags.
                    if (e.TnaEvent == 0)
                    {

                        // The movement object is built and its log row written before the
                        // duplicate check. The log is recorded even when the movement itself is
                        // not stored.
                        EmployeeMoviments emp = new EmployeeMoviments(_acTrack.DataLayer, dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", idDevice, string.Empty, false, "Acesso Permitido", dbDoor, "9e2bd17b-a423-48be-b412-8d1b898cd3df", -1, true, false, false, -1, "-1");

                        emp.AddMovimentsLogs(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b");

                        // The window spans timeBetweenMovs minutes on each side of the event. With
                        // 2 and an event at 10:00, any movement between 9:58 and 10:02 suppresses
                        // AddMoveDB.
                        DataTable lastMovements = emp.GetEmployeeALLMovimentsFromintervalTime(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.AddMinutes(-_acTrack.Param.timeBetweenMovs), e.MovementDate.AddMinutes(_acTrack.Param.timeBetweenMovs));
                        if (lastMovements == null || lastMovements.Rows.Count == 0)
                        {
                            emp.AddMoveDB();
                            // For verify methods 109, 111 and 120, the handler waits 500 ms after
                            // storing and then calls ReadCard on the device. The wait blocks the
                            // event thread.
                            if (e.VerifyMethod == 109 || e.VerifyMethod == 111 || e.VerifyMethod == 120)
                            {
                                System.Threading.Thread.Sleep(500);
                                ReadCard(idDevice);
                            }
                        }


                        // eventType is set whether or not the movement was stored.
                        eventType = "Entrada";
                    }
                    else if (e.TnaEvent == 1)
                    {
                        // Same flow as the TnaEvent 0 branch, using the second set of movement,
                        // alert and manufacturer ids.
                        EmployeeMoviments emp = new EmployeeMoviments(_acTrack.DataLayer, dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, "15fdeb65-f005-4af2-bce3-b65007b2044a", idDevice, string.Empty, false, "Acesso Permitido", dbDoor, "d4a7affe-5bb3-421f-a164-9165291a737f", -1, true, false, false, -1, "-1");

                        emp.AddMovimentsLogs(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", "0f123128-449c-4c6a-b401-43aa66ba91ae");

                        DataTable lastMovements = emp.GetEmployeeALLMovimentsFromintervalTime(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.AddMinutes(-_acTrack.Param.timeBetweenMovs), e.MovementDate.AddMinutes(_acTrack.Param.timeBetweenMovs));

                        if (lastMovements == null || lastMovements.Rows.Count == 0)
                        {
                            emp.AddMoveDB();
                            if (e.VerifyMethod == 109 || e.VerifyMethod == 111 || e.VerifyMethod == 120)
                            {
                                System.Threading.Thread.Sleep(500);
                                ReadCard(idDevice);
                            }
                        }

                        eventType = "Saída";
                    }
                    else
                    {

                        // Time-only devices send no direction, so the direction is chosen by
                        // alternating with the employee's last movement of that date.
                        if (isTimeDevice && !isAccessDevice)
                        {
                            // These defaults match the ids of the TnaEvent 0 branch. They stay in
                            // place when there is no earlier movement, or when its type is in
                            // neither list below.
                            string movimentType = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
                            string employeeAlertType = "9e2bd17b-a423-48be-b412-8d1b898cd3df";
                            string manufacturerMoviment = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";

                            // Looks up the employee's last movement on the event's date. The
                            // movement row is then read to get its type.
                            DataTable dtLastMovement = _acTrack.EmployeeMoviments.GetLastEmployeeMovimentsOfDate(dtEmployee.Rows[0]["idEmployees"].ToString(), 1, e.MovementDate);
                            if (dtLastMovement != null && dtLastMovement.Rows.Count > 0)
                            {
                                string idMoviment = dtLastMovement.Rows[0]["idMoviments"].ToString();
                                DataTable dtMoviment = _acTrack.Moviments.GetMoviment(idMoviment);
                                if (dtMoviment != null && dtMoviment.Rows.Count > 0)
                                {
                                    string lastMovimentType = dtMoviment.Rows[0]["movimentType"].ToString();
                                    // If the last movement's type is in this group, the ids of the
                                    // TnaEvent 1 branch are used, so successive punches alternate.
                                    if (lastMovimentType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || lastMovimentType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || lastMovimentType == "efbee471-0088-4938-b963-2d3ef7b63a55")
                                    {
                                        movimentType = "15fdeb65-f005-4af2-bce3-b65007b2044a";
                                        employeeAlertType = "d4a7affe-5bb3-421f-a164-9165291a737f";
                                        manufacturerMoviment = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                                    }
                                    else if (lastMovimentType == "537680e4-965b-4464-a75d-9571fca36bb5" || lastMovimentType == "0570cc01-35b1-4060-a64b-dc047fcb5276" || lastMovimentType == "15fdeb65-f005-4af2-bce3-b65007b2044a")
                                    {
                                        // If it is in this group, the ids are set back to the
                                        // defaults.
                                        movimentType = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
                                        employeeAlertType = "9e2bd17b-a423-48be-b412-8d1b898cd3df";
                                        manufacturerMoviment = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";
                                    }
                                }
                            }

                            AccessUtils.AccessUtils.Log.Debug("HasEmployeeAccess : Param.timeBetweenMovs: " + _acTrack.Param.timeBetweenMovs);
                            // Here the duplicate check runs before anything is built, so neither
                            // the log row nor the movement is written when another movement falls
                            // in the window.
                            DataTable lastMovements = _acTrack.EmployeeMoviments.GetEmployeeALLMovimentsFromintervalTime(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.AddMinutes(-_acTrack.Param.timeBetweenMovs), e.MovementDate.AddMinutes(_acTrack.Param.timeBetweenMovs));
                            if (lastMovements == null || lastMovements.Rows.Count == 0)
                            {
                                EmployeeMoviments emp = new EmployeeMoviments(_acTrack.DataLayer, dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, movimentType, idDevice, string.Empty, false, "Acesso Permitido", dbDoor, employeeAlertType, -1, true, false, false, -1, "-1");
                                emp.AddMovimentsLogs(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", manufacturerMoviment);
                                emp.AddMoveDB();
                                if (e.VerifyMethod == 109 || e.VerifyMethod == 111 || e.VerifyMethod == 120)
                                {
                                    System.Threading.Thread.Sleep(500);
                                    ReadCard(idDevice);
                                }
                                eventType = "Entrada";    // Movement generated
                            }
                        }
                        //Just create a new movement
                        else
                        {
                            //Just create a new movement after verify
                            bool isNormalMovement = false;
                            // Devices that are not time-only start from the allowed alert type and
                            // text.
                            string employeeAlertType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                            eventType = "Acesso Permitido";
                            // For these verify methods the event is first treated as denied. It
                            // turns to allowed only if the employee's time zone covers the current
                            // time.
                            if (e.VerifyMethod == 109 || e.VerifyMethod == 111 || e.VerifyMethod == 120)
                            {
                                isNormalMovement = true;

                                eventType = "Acesso Negado"; // Movement generated
                                employeeAlertType = "1915450a-6903-4e24-9bfc-ef107adb1c11";

                                AccessUtils.AccessUtils.Log.Debug("Denied access: Check if device is right.");

                                // The schedule is looked up for the current clock time, not the
                                // event's MovementDate.
                                DataTable dtSchedules = _acTrack.Schedules.GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(dtEmployee.Rows[0]["idEmployees"].ToString(), DateTime.Now, idDevice);
                                if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                                {
                                    AccessTimeZone ac = _acTrack.AccessTimeZone;
                                    ac.LoadAccessTimeZone(dtSchedules.Rows[0]["idTimeZones"].ToString());
                                    Hashtable hs = ac.ConvertSchedulesCollection();
                                    DayOfWeek day = DateTime.Now.DayOfWeek;
                                    // Only the entry for today's weekday is used. Each of its
                                    // blocks is tested on its own.
                                    foreach (var dow in hs.Keys)
                                    {
                                        if (day == (DayOfWeek)dow)
                                        {
                                            DayScheduleBlockCollection dias = (DayScheduleBlockCollection)hs[dow];
                                            var dia = new DayScheduleBlock();
                                            for (var i = 0; i < dias.Count; i++)
                                            {
                                                dia = dias[i];
                                                // Block bounds are built on today's date, to the
                                                // minute, with seconds set to zero.
                                                DateTime hrInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dia.StartHour.Hour, dia.StartHour.Minute, 0);
                                                DateTime hrTermino = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dia.StopHour.Hour, dia.StopHour.Minute, 0);
                                                // Both bounds are excluded. For a block 08:00–12:00,
                                                // 08:00:30 is inside but exactly 12:00:00 is not.
                                                // Every block that contains the current time calls
                                                // GrantAccessDevice again.
                                                if (DateTime.Now > hrInicio && DateTime.Now < hrTermino)
                                                {
                                                    AccessUtils.AccessUtils.Log.Debug("Device wrong, employee has schedule, open door");
                                                    //Open door
                                                    GrantAccessDevice(idDevice, 0);

                                                    // A later block that does not match leaves an
                                                    // earlier grant's allowed status in place.
                                                    eventType = "Acesso Permitido"; //Movement generated 
                                                    employeeAlertType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                                                }
                                                else
                                                {
                                                    AccessUtils.AccessUtils.Log.Debug("Device right, employee does not have schedule");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // isNormalMovement is true only for verify methods 109, 111 and 120.
                            // On a time device this takes the entry path with a duplicate check.
                            // Every other case falls to the unconditional write below.
                            if (isNormalMovement && isTimeDevice)
                            {
                                EmployeeMoviments emp = new EmployeeMoviments(_acTrack.DataLayer, dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", idDevice, string.Empty, false, "Entrada", dbDoor, "9e2bd17b-a423-48be-b412-8d1b898cd3df", -1, true, false, false, -1, "-1");
                                emp.AddMovimentsLogs(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b");

                                DataTable lastMovements = emp.GetEmployeeALLMovimentsFromintervalTime(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.AddMinutes(-_acTrack.Param.timeBetweenMovs), e.MovementDate.AddMinutes(_acTrack.Param.timeBetweenMovs));

                                if (lastMovements == null || lastMovements.Rows.Count == 0)
                                {
                                    emp.AddMoveDB();
                                    // ReadCard is called without checking the verify method again,
                                    // because isNormalMovement already implies one of the three.
                                    System.Threading.Thread.Sleep(500);
                                    ReadCard(idDevice);
                                }
                                eventType = "Entrada";    // Movement generated
                            }
                            else
                            {
                                // The alert type id is passed as the movement type, and the
                                // allowed or denied text as the description. This movement is
                                // stored with no duplicate window check.
                                EmployeeMoviments emp = new EmployeeMoviments(_acTrack.DataLayer, dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, employeeAlertType, idDevice, string.Empty, false, eventType, dbDoor, "9e2bd17b-a423-48be-b412-8d1b898cd3df", -1, false, true, true, -1, "-1");
                                emp.AddMovimentsLogs(dtEmployee.Rows[0]["idEmployees"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b");

                                emp.AddMoveDB();
                            }
                        }
                    }
                }
                else
                {
                    //Verify if exists visitor into base data
                    var dtVisitor = _acTrack.Visitors.GetVisitorFromNumber(e.EnrollNumber, false);
                    // Visitors are looked up only when no employee row matched.
                    if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                    {
                        // Same weekday and block test as for employees, using the visitor's
                        // schedule for this device. A match opens the door but changes no value
                        // written below.
                        if (e.VerifyMethod == 109 || e.VerifyMethod == 111 || e.VerifyMethod == 120)
                        {
                            AccessUtils.AccessUtils.Log.Debug("Denied access: Check if device is right.");

                            DataTable dtSchedules = _acTrack.Schedules.GetTimeZonesVisitorsSchedulesDate(dtVisitor.Rows[0]["idVisitors"].ToString(), idDevice, DateTime.Now);
                            if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                            {
                                AccessTimeZone ac = _acTrack.AccessTimeZone;
                                ac.LoadAccessTimeZone(dtSchedules.Rows[0]["idTimeZones"].ToString());
                                Hashtable hs = ac.ConvertSchedulesCollection();
                                DayOfWeek day = DateTime.Now.DayOfWeek;
                                foreach (var dow in hs.Keys)
                                {
                                    if (day == (DayOfWeek)dow)
                                    {
                                        DayScheduleBlockCollection dias = (DayScheduleBlockCollection)hs[dow];
                                        var dia = new DayScheduleBlock();
                                        for (var i = 0; i < dias.Count; i++)
                                        {
                                            dia = dias[i];
                                            DateTime hrInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dia.StartHour.Hour, dia.StartHour.Minute, 0);
                                            DateTime hrTermino = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dia.StopHour.Hour, dia.StopHour.Minute, 0);
                                            if (DateTime.Now > hrInicio && DateTime.Now < hrTermino)
                                            {
                                                AccessUtils.AccessUtils.Log.Debug("Device wrong, visitor has schedule, open door");
                                                //Open door
                                                GrantAccessDevice(idDevice, 0);
                                            }
                                            else
                                            {
                                                AccessUtils.AccessUtils.Log.Debug("Device right, visitor does not have schedule");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The visitor movement is always stored with fixed type and alert ids,
                        // whatever the schedule result, and with no duplicate window check.
                        VisitorMoviments vis = new VisitorMoviments(_acTrack.DataLayer, dtVisitor.Rows[0]["idVisitors"].ToString(), e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, e.MovementDate, "36fed3ea-aede-4fa4-b826-b2e647d372b4", idDevice, string.Empty, false, "", dbDoor, "9e2bd17b-a423-48be-b412-8d1b898cd3df", "", -1);
                        vis.AddMovimentsVisitorLogs(dtVisitor.Rows[0]["idVisitors"].ToString(), e.MovementDate, e.MovementDate.Day, e.MovementDate.Month, e.MovementDate.Year, 0, idDevice, "f1bf845e-6b3b-4dfc-a383-1c2ed984b8fb", "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b", "");

                        vis.AddMoveDB(false, "");
                    }
                }
            }
            else
            {
                // Reached when neither the IP nor the serial number matches a device.
                AccessUtils.AccessUtils.Log.Debug($"_device_OnLogEvent, moviment ignored, device not found, ip: {e.IP}, serialNumber: {e.SerialNumber}");
            }
        }
        /// <summary>
        /// Handles verify events from the connection-based terminals. The event already carries the
        /// database device id, so it is passed as is to ProcessNewMoviment.
        /// </summary>
        private void _device_OnVerifyUser(object sender, DeviceConnections.DeviceConnVerifyEventArgs e)
        {
            //Update last communication with device
            UpdateDeviceLastCommunication(e.IdDevice);

            AccessUtils.AccessUtils.Log.Debug($"_device_OnVerifyUser event received, EnrollNumber: {e.EnrollNumber}; IdDevice: {e.IdDevice}");

            // Stays -1 when DoorID is "-1" or not an integer. "2" gives 2, and a non-numeric value
            // is swallowed by the catch and leaves -1.
            int doorNumber = -1;
            if (e.DoorID != "-1")
            {
                try
                {
                    doorNumber = Convert.ToInt32(e.DoorID);
                }
                catch
                {
                    //Not convert
                }
            }

            int tnaEvent = e.TnaEvent;

            CardRequisition cardReq = new CardRequisition(_acTrack.DataLayer);
            Doors dbDoor = new Doors(_acTrack.DataLayer);
            // Each event gets a new CardRequisition, Doors and empty Hashtable. The device id is
            // passed both as the device and in the later id slot.
            ProcessNewMoviment(e.AttState, e.EnrollNumber, e.IdDevice, e.IpAddressDevice, e.MovementDate, e.NameDevice, e.VerifyMethod, dbDoor, false, cardReq, new Hashtable(), e.IdDevice, doorNumber, tnaEvent, e.EventType, e.WorkCode);
        }
        /// <summary>
        /// Handles Anviz verify events. The device's own id is mapped to the database device id
        /// before the movement is processed.
        /// </summary>
        private void _device_OnVerifyUserAnviz(object sender, DeviceConnections.DeviceConnVerifyEventArgs e)
        {
            AccessUtils.AccessUtils.Log.Debug($"_device_OnVerifyUser event received, EnrollNumber: {e.EnrollNumber}; IdDevice: {e.IdDevice}");

            //Update last communication with device
            UpdateDeviceLastCommunication(e.IdDevice);

            // If no row is found, the device id, name and IP stay empty strings and are passed on
            // like that.
            DataTable dtDevices = _acTrack.Devs.GetDevicesByIdAnviz(e.IdDevice);

            string idDevices = "";
            string deviceName = "";
            string ipAddress = "";
            if (dtDevices != null && dtDevices.Rows.Count > 0)
            {
                idDevices = dtDevices.Rows[0]["idDevices"].ToString();
                deviceName = dtDevices.Rows[0]["name"].ToString();
                ipAddress = dtDevices.Rows[0]["ipAddress"].ToString();
            }

            CardRequisition cardReq = new CardRequisition(_acTrack.DataLayer);
            Doors dbDoor = new Doors(_acTrack.DataLayer);
            // Anviz events carry no verify method, door or event type, so fixed values are passed:
            // verify 0, door 1, TnaEvent -1, event type -1 and work code "-1".
            ProcessNewMoviment(e.AttState, e.EnrollNumber, idDevices, ipAddress, e.MovementDate, deviceName, 0, dbDoor, false, cardReq, new Hashtable(), idDevices, 1, -1, -1, "-1");
        }
        /// <summary>
        /// Handles Virdi log events. The terminal id is matched against the device number column,
        /// and AttState is always passed as 0.
        /// </summary>
        private void _device_OnLogEventVirdi(object sender, VirdiServer.LogEventArgs e)
        {
            AccessUtils.AccessUtils.Log.Debug($"_device_OnLogEventVirdi event received, EnrollNumber: {e.UserID}; IdDevice: {e.TerminalID}");

            // The last-communication time is refreshed only when the terminal is found, unlike the
            // Anviz handler, which refreshes it before looking the device up.
            DataTable dtDevices = _acTrack.Devs.GetDevicesByNumber(e.TerminalID.ToString());
            string idDevices = "";
            string deviceName = "";
            string ipAddress = "";
            if (dtDevices != null && dtDevices.Rows.Count > 0)
            {
                idDevices = dtDevices.Rows[0]["idDevices"].ToString();
                //Update last communication with device
                UpdateDeviceLastCommunication(idDevices);

                deviceName = dtDevices.Rows[0]["name"].ToString();
                ipAddress = dtDevices.Rows[0]["ipAddress"].ToString();
            }

            CardRequisition cardReq = new CardRequisition(_acTrack.DataLayer);
            Doors dbDoor = new Doors(_acTrack.DataLayer);
            // MovementDate is converted with Convert.ToDateTime. Nothing in this handler catches a
            // failed conversion.
            ProcessNewMoviment(0, e.UserID, idDevices, ipAddress, Convert.ToDateTime(e.MovementDate), deviceName, 0, dbDoor, false, cardReq, new Hashtable(), idDevices, 1, -1, -1, "-1");
        }


        //Events disconnect

        private void _device_OnDisconnect(object sender, string deviceID)
        {
            //Update last communication with device
            UpdateDeviceLastCommunication(deviceID);
        }

        /// <summary>
        /// Connect and disconnect events both only refresh the device's last-communication time,
        /// with the id given by the connection library.
        /// </summary>
        private void _device_OnConnect(object sender, string deviceID)
        {
            //Update last communication with device
            UpdateDeviceLastCommunication(deviceID);
        }
    }
}
