/*
 * Keeps the access-control terminals in step with the database. It owns one DeviceManager, built
 * from the shared AccessTrack, and hands it the device work. Timed entry points do the work. They
 * drain the queues of users to delete, reactivate or process, and run queued device commands. They
 * also import users and their biometrics from a terminal into employee or visitor records, open
 * relays for grant commands, restart terminals, and check zone capacity and open time zones.
 * Almost every path reads rows through _acTrack and then calls _deviceManager for each enabled
 * DeviceConnection in DeviceList. CloseAndClean sets _deviceManager to null, so only
 * destroyAndBuild, which recreates it, should follow it.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using AccessLogic;
using AccessUtils;
using System.Threading;
using AccessLogic.AccessEntities;
using AccessLogic.AccessSystem;
using AccessLogic.AccessDevices;
using DeviceConnections;
using KimaldiKeyboardManager;
using SupremaServer;
using ThermalDotNet;
using PushServer;
using VirdiServer;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Classe que efectua o controlo dos movimentos de entrada/saida por via do terminais de leitura e efectua as respectivas actualizações a base de dados. 
    /// </summary>
    public class AccessControlManager : Form
    {
        /// <summary>
        /// The device layer every method works through. ReconnectDevices and destroyAndBuild
        /// replace it with a new instance. CloseAndClean sets it to null, and until it is rebuilt
        /// any method that uses it will throw.
        /// </summary>
        private DeviceManager _deviceManager;
        /// <summary>
        /// Shared application context. It gives database access (Employees, Visitors, Zones, Devs,
        /// Param and so on) and is passed to each new DeviceManager.
        /// </summary>
        private AccessTrack _acTrack;
        /// <summary>
        /// Static, so the guard is shared by every instance of this class. CheckGrant sets it while
        /// it drains grant commands, and a call that arrives meanwhile returns without doing
        /// anything.
        /// </summary>
        private static bool isProccesingGrant = false;


        /// <summary>
        /// Constutor da class
        /// </summary>
        public AccessControlManager(AccessTrack acTrackRef)
        {
            // The reference must be stored before MainOperation runs, because the DeviceManager
            // constructor receives _acTrack.
            _acTrack = acTrackRef;
            MainOperation();

        }

        /// <summary>
        /// Builds the device layer as soon as the form is constructed, so the terminals are handled
        /// from the moment this object exists.
        /// </summary>
        private void MainOperation()
        {
            _deviceManager = new DeviceManager(_acTrack);
        }

        /// <summary>
        /// Permite re-connectar os devices quando se alteram os IP's ou as portas na base de daods em produção sem ter de
        /// reinicar a aplicaçaõ...
        /// </summary>
        public void ReconnectDevices()
        {
            // Disconnects every terminal and then builds a fresh manager, which reads the device
            // configuration again. Unlike CloseAndClean, it neither unregisters events nor cleans
            // the push server first.
            _deviceManager.DisconnectAllDevices();
            _deviceManager = new DeviceManager(_acTrack);
        }


        /// <summary>
        /// Full teardown and rebuild. CloseAndClean drops the old manager, and a new one is built
        /// after a fixed pause. The calling thread is blocked for the whole cycle, including when
        /// CheckCommands runs it for a command.
        /// </summary>
        public void destroyAndBuild()
        {
            AccessUtils.AccessUtils.Log.Debug("destroy and build devices");

            CloseAndClean();

            AccessUtils.AccessUtils.Log.Debug("destroy complete, wait for 30s before start again");
            // Blocks for 30 seconds (30000 ms) between teardown and rebuild. The next manager is
            // only created after this pause.
            System.Threading.Thread.Sleep(30000);

            AccessUtils.AccessUtils.Log.Debug("starting again");
            _deviceManager = new DeviceManager(_acTrack);
        }

        /// <summary>
        /// Drains two queues: employees to delete from the terminals and employees to reactivate on
        /// them. It then runs ProcessUsers. Any exception is logged and ends the remaining work,
        /// including the ProcessUsers call.
        /// </summary>
        public void DeleteUsersFromDevices()
        {
            try
            {
                string code;

                // Each row of this table is one pending deletion. Only its "number" column is
                // read.
                DataTable users_to_delete = _acTrack.Employees.GetEmployeesToDelete();

                for (int ue = 0; ue < users_to_delete.Rows.Count; ue++)
				{
                    // The employee number is the enroll number the terminals know the user by.
                    int userNumber = Convert.ToInt32(users_to_delete.Rows[ue]["number"]);
                    AccessUtils.AccessUtils.Log.Debug("Delete user from device: " + userNumber);
                    // clear from table
                    _acTrack.Employees.DeleteEmployeesToDelete(userNumber.ToString());

                    // Runs for every terminal in DeviceList. Disabled ones are skipped. The queue
                    // row was already cleared above, so a failed device deletion shows up only in
                    // the debug log.
                    foreach (string device in _deviceManager.DeviceList.Keys)
                    {
                        DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[device]);
                        if(dc.Enable)
                        { 
                            // The out parameter fills code, which is not read afterwards. The
                            // boolean result is only logged.
                            bool result = _deviceManager.DeleteUsers(device, userNumber, out code);
                            AccessUtils.AccessUtils.Log.Debug(string.Format("Result of delete number {0} From device {1}: {2}", userNumber, dc.Name, result));
                        }
                    }
                }

                // check reactivate employee and send to devices
                DataTable usr_reactive = _acTrack.Employees.GetEmployeesToReactivate();

                // For each queued reactivation, the row is cleared and the employee is pushed
                // again to every enabled terminal.
                for (int ure = 0; ure < usr_reactive.Rows.Count; ure++)
                {
                    // Rebuilt for each reactivated user, so each InBio device found is refreshed
                    // once per user, not once per pass.
                    ArrayList devicesIdInbio = new ArrayList();

                    int userNumberReactive = Convert.ToInt32(usr_reactive.Rows[ure]["number"]);
                    AccessUtils.AccessUtils.Log.Debug("Reactivate user in device: " + userNumberReactive);
                    // clear from table
                    _acTrack.Employees.DeleteEmployeesToReactivate(userNumberReactive.ToString());

                    foreach (string device in _deviceManager.DeviceList.Keys)
                    {
                        DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[device]);
                        if (dc.Enable)
                        {
                            // InBio terminals (with card or card only) are collected without
                            // duplicates. Their pending data is sent in one SendInbioInformation
                            // call after the user has been written to all devices.
                            if (dc.DeviceType == DeviceConnection.DevicesType.InBioWithCard || dc.DeviceType == DeviceConnection.DevicesType.InBioCard)
                            {
                                if (!devicesIdInbio.Contains(dc.IdDevice))
                                {
                                    devicesIdInbio.Add(dc.IdDevice);
                                }
                            }

                            // Same fixed argument set used for activation in ProcessUsers. The
                            // literal 0 and 15 take the privilege and InBio door positions, as in
                            // the CheckCommands call where those parameters are named.
                            bool result = _deviceManager.SetUserDevice(device, userNumberReactive, true, true, true, false, true, 0, 15, false, true, true, true, true, true, true, true);
                            AccessUtils.AccessUtils.Log.Debug(string.Format("Result of reactivate number {0} From device {1}: {2}", userNumberReactive, dc.Name, result));
                        }
                    }

                    // relock inbios device
                    foreach (string deviceId in devicesIdInbio)
                    {
                        // One call per distinct InBio device collected for this user. The result
                        // is not checked.
                        _deviceManager.SendInbioInformation(deviceId);
                    }
                }

                // Runs the users-to-process queue in the same pass, after deletions and
                // reactivations.
                ProcessUsers();
            }
            catch (Exception ex)
            {
                // Logs and swallows the error, so a failure inside the loops leaves the remaining
                // queue rows for the next call.
                AccessUtils.AccessUtils.Log.Error("DeleteUsersFromDevices " + ex);
            }
        }

        /// <summary>
        /// Handles the users-to-process queue. Each row carries a card, a code and an
        /// activeOrDisable flag. The card is resolved first to an employee and, failing that, to a
        /// visitor. The user is then removed from all terminals, or added to or removed from the
        /// terminals of the access zone whose code matches.
        /// </summary>
        public void ProcessUsers()
        {
            try
            {
                DataTable users_to_process = _acTrack.Employees.GetUsersToProcess();

                for (int upro = 0; upro < users_to_process.Rows.Count; upro++)
                {
                    // Primary key of the queue row. DeleteUsersToProcess uses it to remove the
                    // row, with a result text that records the outcome.
                    string idUsersToProcess = users_to_process.Rows[upro]["idUsersToProcess"].ToString();
                    string card = users_to_process.Rows[upro]["card"].ToString();
                    string code = users_to_process.Rows[upro]["code"].ToString();
                    // Read as 0 or other. In the zone branch below, 0 adds the user to the zone
                    // terminals and any other value deletes them.
                    int activeOrDisable = Convert.ToInt32(users_to_process.Rows[upro]["activeOrDisable"]);

                    AccessUtils.AccessUtils.Log.Debug(string.Format("UsersToProcess card: {0}, code: {1}, activeOrDisable: {2} ", card, code, activeOrDisable));
                    // The string "0" in code together with activeOrDisable 1 means "disable
                    // everywhere". Every other combination, including code "0" with
                    // activeOrDisable 0, goes on to the access-zone lookup below.
                    if (activeOrDisable == 1 && code == "0")
                    {
                        // tenta encontrar funcionário com cartão
                        DataTable dtEmployee = _acTrack.Employees.GetEmployeeByRfidCardNumber(card, false);

                        // The employee lookup by RFID card wins over the visitor lookup. The
                        // visitor search runs only when no employee row comes back.
                        if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                        {
                            // The queue row is removed before the terminals are touched, so device
                            // failures are only visible in the log.
                            _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Processado como funcionário!");

                            // remover todos os terminais
                            foreach (string device in _deviceManager.DeviceList.Keys)
                            {
                                DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[device]);
                                // ADMS terminals are skipped here. RestartDevices likewise handles
                                // ADMS devices by queuing a command instead of calling them
                                // directly.
                                if (dc.Enable && !dc.IsAdms)
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Disable employee number {0} in {1}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name));
                                    // The number comes from the first matching employee row. code
                                    // is reused as the out target, since its queue value has
                                    // already been used.
                                    bool result = _deviceManager.DeleteUsers(dc.IdDevice, Convert.ToInt32(dtEmployee.Rows[0]["number"]), out code);
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Result of disable number {0} From device {1}: {2}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name, result));
                                }
                            }
                        }
                        else
                        {
                            // se funcionario não encotrado, tenta procurar visitante com o cartão
                            DataTable dtVisitor = _acTrack.Visitors.GetVisitorByRfidCardNumber(card, false);
                            // Visitor fallback. It uses the same all-terminals deletion, keyed by
                            // the visitor's number.
                            if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                            {
                                _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Processado como visitante!");

                                // remover todos os terminais
                                foreach (string device in _deviceManager.DeviceList.Keys)
                                {
                                    DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[device]);
                                    if (dc.Enable && !dc.IsAdms)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Disable visitor number {0} in {1}", Convert.ToInt32(dtVisitor.Rows[0]["number"]), dc.Name));
                                        bool result = _deviceManager.DeleteUsers(dc.IdDevice, Convert.ToInt32(dtVisitor.Rows[0]["number"]), out code);
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Result of disable number {0} From device {1}: {2}", Convert.ToInt32(dtVisitor.Rows[0]["number"]), dc.Name, result));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // se existe um código tenta primeiro encontrar uma zona de acesso com esse codigo
                        DataTable dtAccZones = _acTrack.Zones.getAccessZonesByCode(code);
                        // The code is treated as an access-zone code. Only the first matching zone
                        // row is used.
                        if (dtAccZones != null && dtAccZones.Rows.Count > 0)
                        {
                            AccessUtils.AccessUtils.Log.Debug("Found access zone");

                            // Obter equipamentos da zona de acesso
                            DataTable dtAccZoneDevices = _acTrack.Zones.GetAllAccessZonesDevices(dtAccZones.Rows[0]["idAccessZones"].ToString());
                            // Without terminals in the zone the row is closed with an explanatory
                            // message, and no user lookup is attempted.
                            if (dtAccZoneDevices != null && dtAccZoneDevices.Rows.Count > 0)
                            {
                                // Collects distinct InBio devices touched by an activation, so
                                // that each one is refreshed once after this queue row is done.
                                ArrayList devicesIdInbio = new ArrayList();

                                // tenta encontrar funcionário com cartão
                                DataTable dtEmployee = _acTrack.Employees.GetEmployeeByRfidCardNumber(card, false);

                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Found employee with card");
                                    _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Processado como funcionário!");

                                    foreach (DataRow devRow in dtAccZoneDevices.Rows)
                                    {
                                        // The zone's device rows give the key into DeviceList, so
                                        // only terminals that belong to the zone are touched.
                                        DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[devRow["idDevices"].ToString()]);
                                        if (dc.Enable && !dc.IsAdms)
                                        {
                                            // activeOrDisable 0 means activation. InBio devices
                                            // are only collected on activation, because deletions
                                            // do not add to the refresh list.
                                            if (activeOrDisable == 0)
                                            {
                                                if (dc.DeviceType == DeviceConnection.DevicesType.InBioWithCard || dc.DeviceType == DeviceConnection.DevicesType.InBioCard)
                                                {
                                                    if (!devicesIdInbio.Contains(dc.IdDevice))
                                                    {
                                                        devicesIdInbio.Add(dc.IdDevice);
                                                    }
                                                }
                                                AccessUtils.AccessUtils.Log.Debug(string.Format("Active employee number {0} in {1}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name));
                                                // Same fixed flag set as the reactivation in
                                                // DeleteUsersFromDevices, applied to the employee
                                                // found by card.
                                                bool result = _deviceManager.SetUserDevice(devRow["idDevices"].ToString(), Convert.ToInt32(dtEmployee.Rows[0]["number"]), true, true, true, false, true, 0, 15, false, true, true, true, true, true, true, true);
                                                AccessUtils.AccessUtils.Log.Debug(string.Format("Result of activate number {0} From device {1}: {2}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name, result));
                                            }
                                            else
                                            {
                                                AccessUtils.AccessUtils.Log.Debug(string.Format("Disable employee number {0} in {1}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name));
                                                // Disabling removes the employee from this zone's
                                                // terminal only. Other zones keep the user.
                                                bool result = _deviceManager.DeleteUsers(devRow["idDevices"].ToString(), Convert.ToInt32(dtEmployee.Rows[0]["number"]), out code);
                                                AccessUtils.AccessUtils.Log.Debug(string.Format("Result of disable number {0} From device {1}: {2}", Convert.ToInt32(dtEmployee.Rows[0]["number"]), dc.Name, result));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Employee not found");
                                    // se funcionario não encotrado, tenta procurar visitante com o cartão
                                    DataTable dtVisitor = _acTrack.Visitors.GetVisitorByRfidCardNumber(card, false);
                                    if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Found visitor with card");
                                        // The queue row is closed as a visitor before the zone
                                        // terminals are updated.
                                        _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Processado como visitante!");

                                        foreach (DataRow devRow in dtAccZoneDevices.Rows)
                                        {
                                            DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[devRow["idDevices"].ToString()]);
                                            if (dc.Enable && !dc.IsAdms)
                                            {
                                                if (activeOrDisable == 0)
                                                {
                                                    if (dc.DeviceType == DeviceConnection.DevicesType.InBioWithCard || dc.DeviceType == DeviceConnection.DevicesType.InBioCard)
                                                    {
                                                        if (!devicesIdInbio.Contains(dc.IdDevice))
                                                        {
                                                            devicesIdInbio.Add(dc.IdDevice);
                                                        }
                                                    }
                                                    // Visitors are pushed with SetVisitorDevice, using
                                                    // the same leading flags as employees plus a
                                                    // trailing empty string.
                                                    bool result = _deviceManager.SetVisitorDevice(devRow["idDevices"].ToString(), Convert.ToInt32(dtVisitor.Rows[0]["number"]), true, true, true, false, true, 0, 15, true, false, "");
                                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Result of activate number {0} From device {1}: {2}", Convert.ToInt32(dtVisitor.Rows[0]["number"]), dc.Name, result));
                                                }
                                                else
                                                {
                                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Disable visitor number {0} in {1}", Convert.ToInt32(dtVisitor.Rows[0]["number"]), dc.Name));
                                                    bool result = _deviceManager.DeleteUsers(devRow["idDevices"].ToString(), Convert.ToInt32(dtVisitor.Rows[0]["number"]), out code);
                                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Result of disable number {0} From device {1}: {2}", Convert.ToInt32(dtVisitor.Rows[0]["number"]), dc.Name, result));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AccessUtils.AccessUtils.Log.Debug("Visitor not found");
                                        // Neither an employee nor a visitor holds the card. The
                                        // row is closed with a message, and no device is touched.
                                        _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Não foi encontrado utilizador com o respetivo cartão!");
                                    }
                                }

                                // relock inbios device
                                foreach (string deviceId in devicesIdInbio)
                                {
                                    // Sends the pending InBio data once per distinct device
                                    // collected above for this queue row. When nothing was
                                    // activated, the list is empty.
                                    _deviceManager.SendInbioInformation(deviceId);
                                }
                            }
                            else
                            {
                                AccessUtils.AccessUtils.Log.Debug("Access zone has no devices");
                                // Closes the queue row when the zone has no terminals linked to
                                // it.
                                _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "A zona de acesso não tem terminais associados!");
                            }

                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("Access zone not found");
                            // Closes the queue row when no access zone matches the code, including
                            // code "0" with activeOrDisable 0.
                            _acTrack.Employees.DeleteUsersToProcess(idUsersToProcess, "Não foi encontrada a zona de acesso com o respetivo código!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("DeleteUsersFromDevices " + ex);
            }
        }

        /// <summary>
        /// Permite executar accoes de libertações dos equipamentos de comunicações e ouvintes, deve-se ter em conta quando se activar este procedimento que
        /// não se tem o devido controlo dos eventos, pelo que, apenas se deve fazer isto em produção com to much cuidado e não consultando as operações anómalas que são efectuadas pelo sistema.
        /// </summary>
        public void ReleaseAllDevices()
        {
        }

        public void SyncPOSUsers()
        {
            // Built from the data layer and its POS SQL Server connection. SyncUsers then does all
            // the work, with no error handling here.
            POS pos = new POS(_acTrack.DataLayer, _acTrack.DataLayer.PosConnSQLServer);
            pos.SyncUsers();
        }

        public void CleanDailyVisitorsTickets()
        {
            try
            {
                // Clears the stored visitor print tickets. A failure is only logged.
                _acTrack.Visitors.DeleteVisitorsPrintTickets();
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("CleanDailyVisitorsTickets " + ex);
            }
        }

        /// <summary>
        /// Runs the capacity check for each enabled access zone, one zone at a time.
        /// </summary>
        public void CheckAccessZoneCapacity()
		{
            try
            {
                DataTable dtZones = _acTrack.Zones.GetAllAccessZonesEnabled();
                if (dtZones != null && dtZones.Rows.Count > 0)
				{
                    for (int i = 0; i < dtZones.Rows.Count; i++)
					{
                        // The first argument is passed as an empty string, so only the zone id
                        // selects what is checked.
                        _deviceManager.CheckAccessZoneCapacity("", dtZones.Rows[i]["idAccessZones"].ToString());
                    }
				}
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("CleanDailyVisitorsTickets " + ex);
            }
        }

        /// <summary>
        /// Runs the queued device commands. It fetches one batch, stamps each row, and dispatches
        /// on idCommandsDevicesType to a DeviceManager call, setting lExecuted to 1 on success. It
        /// stores the outcome per row, except for two InBio-related row types, which are settled
        /// after the batch by a single SendInbioInformation per device.
        /// Parameters.isProccessingCommands keeps calls from overlapping. A restart request for a
        /// device of an unsupported kind ends the process after the batch.
        /// </summary>
        public void CheckCommands()
		{
            try
            {
                // Set only by the restart command when the device is not InBio, Suprema or Virdi.
                // It is checked once, after the whole batch has been processed.
                bool exitProcess = false;
                // Shared guard. A call made while a batch is still running does nothing. The flag
                // is set only when rows exist and is cleared at the end of the batch or in the
                // catch.
                if (!Parameters.isProccessingCommands)
                {
                    // The repeat window comes from the data layer's TimeRepeatTasks. The other
                    // arguments are fixed filters passed unchanged.
                    DataTable dtCmd = _acTrack.Param.AllAuxTab.GetCommands(8, new DateTime(), new DateTime(), "", "", false, "", "", _acTrack.DataLayer.TimeRepeatTasks, 0);
                    if (dtCmd != null && dtCmd.Rows.Count > 0)
					{
                        // Distinct device ids whose command rows have one of the two type values
                        // below. Their rows are marked after the loop, from the
                        // SendInbioInformation result.
                        ArrayList idDevAlxInbio = new ArrayList();

                        Parameters.isProccessingCommands = true;
                        for (int q = 0; q < dtCmd.Rows.Count; q++)
						{
                            string idCommandsDevices = dtCmd.Rows[q]["idCommandsDevices"].ToString();
                            string idDevices = dtCmd.Rows[q]["idDevices"].ToString();
                            string idCommandsDevicesType = dtCmd.Rows[q]["idCommandsDevicesType"].ToString();
                            string command = dtCmd.Rows[q]["command"].ToString();
                            string type = dtCmd.Rows[q]["type"].ToString();

                            int lExecuted = 0;
                            string lErrorMessage = "";
                            string lLogDetail = "";

                            // The same two strings that getidDeviceType returns for ProATouch and
                            // Inbio260. Rows of these types skip the per-row UpdateCommand at the
                            // end of the loop.
                            if (type == "57da021f-b2a9-4104-93c2-f4a38d73524b" || type == "304014cd-fdd7-4996-ad41-fdcd0e1455f0")
							{
                                if (!idDevAlxInbio.Contains(idDevices))
								{
                                    idDevAlxInbio.Add(idDevices);
								}
							}

                            // Stamps the row before dispatch, whether or not the command goes on
                            // to succeed.
                            _acTrack.Param.AllAuxTab.UpdateCommandUpdatedAt(idCommandsDevices);

                            // Each branch maps one command-type id to one device action. Type ids
                            // matched by no branch leave lExecuted at 0.
                            if (idCommandsDevicesType == "6836ad22-94ad-4fc4-a224-44c427df0883")
                            {
                                //Conectar
                                lErrorMessage = _deviceManager.ConnectDevice(idDevices, false);
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "b7c30de8-bbfc-473a-8aef-c72b5fdc827a")
                            {
                                //Apagar administradores todos
                                if (_deviceManager.DeleteAdmin(idDevices, out lErrorMessage))
								{
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "2e29a153-d60f-4904-a477-ed4ddee32390")
                            {
                                //Apagar introdutor de eventos do equipamento InBio
                                if (_deviceManager.DeleteInbioDeviceEvents(idDevices, command, out lErrorMessage))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "9ade2240-66c5-470b-8f2d-3683878151fd")
                            {
                                //Apagar capturas no equipamento
                                if (_deviceManager.DelLog(idDevices, out lErrorMessage))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "1a76a818-5086-4d40-8ec5-f0917758f475")
							{
                                //Apagar multicartoes do equipamento InBio
                                if (_deviceManager.DeleteInbioMultiCard(idDevices, command))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "81cc691b-22a2-4b42-8e55-370511a927bb")
                            {
                                //Apagar utilizador
                                int enrollNumber = Convert.ToInt32(command);
                                // The command holds only the enroll number. A zero number leaves
                                // lExecuted at 0, so the row is stored as not executed.
                                if (enrollNumber != 0)
								{
                                    AccessUtils.AccessUtils.Log.Debug("DeleteUsers: deviceID: " + idDevices + ", enrollNumber: " + enrollNumber);
                                    if (_deviceManager.DeleteUsers(idDevices, enrollNumber, out lErrorMessage))
                                    {
                                    }
                                    // The row counts as executed even if DeleteUsers returns
                                    // false. Its error text still reaches lErrorMessage.
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "c30c74d3-cec3-4357-90dd-500d439d353a")
                            {
                                //Desconectar
                                _deviceManager.DisconnectDevice(idDevices, out lErrorMessage);
                                // Any disconnect error goes into lErrorMessage, but the row is
                                // marked executed regardless.
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "99320812-c2c9-4ef2-b328-31e3d35329bc")
                            {
                                //Criar código de conexão
                                lExecuted = 1; // do nothing
                            }
                            else if (idCommandsDevicesType == "e14d30a5-ec57-4c23-b450-ffffbb0a9078")
                            {
                                //Inibir impressão de passagens de entrada
                            }
                            else if (idCommandsDevicesType == "d32be881-fadb-4622-b80b-daa66d11d4a3")
                            {
                                //Inibir impressão de passagens de saída
                            }
                            else if (idCommandsDevicesType == "f080e568-b1bc-48ad-a13e-3d2baeed800f")
                            {
                                //Importar todos os utilizadores
                                string[] commandSplit = command.Split('|');
                                int pin = Convert.ToInt32(commandSplit[0]);
                                bool withFp = Convert.ToBoolean(commandSplit[1]);
                                bool withCreateFunc = Convert.ToBoolean(commandSplit[2]);
                                bool error = false;

                                // Returns the terminal's user table, with one row per enrolled
                                // user and nested tables for fingers, faces and palm. The out flag
                                // decides whether the import below runs.
                                DataTable dtUsers = _deviceManager.GetUsersOnDevice(idDevices, pin, out error);
                                AccessUtils.AccessUtils.Log.Debug("GetUsersOnDevice, finish");
                                if (error)
								{
                                    AccessUtils.AccessUtils.Log.Debug("import users to database");
                                    lExecuted = 1;

                                    // import
                                    DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[idDevices]);
                                    // Keys are enroll numbers. They decide whether a device user
                                    // is created as a new record or updates an existing one.
                                    Hashtable accessEmpls = _acTrack.Employees.GetExistentAccessUsers(true);
                                    // With fingerprints requested, every stored user link for this
                                    // device is removed first and then rebuilt by the per-user
                                    // inserts below.
                                    if (withFp)
                                    {
                                        _acTrack.Devs.DeleteAllUsersInDevice(idDevices);
                                    }

                                    for (int i = 0; i < dtUsers.Rows.Count; i++)
									{
                                        // The enroll number from the terminal becomes the employee
                                        // or visitor number.
                                        int lnum = Convert.ToInt32(dtUsers.Rows[i]["dwEnrollNumber"]);
                                        string lname = dtUsers.Rows[i]["name"].ToString();
                                        string lpass = dtUsers.Rows[i]["password"].ToString();
                                        int lprivilege = Convert.ToInt32(dtUsers.Rows[i]["privilege"]);
                                        int lCustomID = 0;
                                        // customID may be missing or not numeric. In both cases it
                                        // falls back to 0.
                                        try
                                        {
                                            lCustomID = Convert.ToInt32(dtUsers.Rows[i]["customID"]);
                                        }
                                        catch
										{
                                            lCustomID = 0;
                                        }

                                        string lCard = dtUsers.Rows[i]["card"].ToString();
                                        bool lHasCard = false;
                                        // Empty, "-1" and "0" all count as "no card". For example,
                                        // "0" gives lHasCard false, and the card is not imported.
                                        if (lCard != string.Empty && lCard != "-1" && lCard != "0")
                                        {
                                            lHasCard = true;
                                        }

                                        bool lEnabled = Convert.ToBoolean(dtUsers.Rows[i]["enabled"]);
                                        // Validity is decided by
                                        // FingerPrints.HasValidFingerPrints. The table is kept
                                        // only when it passes, otherwise an empty one is used.
                                        bool lHasFingerPrint = FingerPrints.HasValidFingerPrints((DataTable)dtUsers.Rows[i]["fingers"]);

                                        DataTable dtFPrint = new DataTable();
                                        if (lHasFingerPrint)
                                            dtFPrint = (DataTable)dtUsers.Rows[i]["fingers"];

                                        bool lHasFace = false;
                                        DataTable dtFace = new DataTable();
                                        // A face counts only when the first face row has tmpLength
                                        // > 0. A missing column or a cast failure resets the flag
                                        // and uses an empty table.
                                        try
                                        {
                                            dtFace = (DataTable)dtUsers.Rows[i]["faces"];
                                            if (dtFace != null && dtFace.Rows.Count > 0)
                                            {
                                                int lfacelen = 0;
                                                try
                                                {
                                                    lfacelen = Convert.ToInt32(dtFace.Rows[0]["tmpLength"]);
                                                }
                                                catch (Exception) { }

                                                if (lfacelen > 0)
                                                {
                                                    lHasFace = true;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            lHasFace = false;
                                            dtFace = new DataTable();
                                        }

                                        string lCardOri = "";
                                        try
                                        {
                                            // Integrated devices that need card conversion keep
                                            // the raw number in lCardOri. lCard is reduced to the
                                            // low 24 bits.
                                            if ((dc.IsIntegrated) && (dc.NeedCardConversion))
                                            {
                                                lCardOri = lCard;
                                                // For example, card "305419896" is 0x12345678 in
                                                // hex, which is trimmed to "345678", and 0x345678
                                                // gives "3430008". A shorter value such as 12345678
                                                // (0xBC614E) comes back unchanged. A non-numeric
                                                // card is logged, and lCard stays as read.
                                                string convCard = long.Parse(lCard).ToString("X");
                                                if (convCard.Length > 6)
                                                {
                                                    convCard = convCard.Substring(convCard.Length - 6);
                                                }
                                                lCard = int.Parse(convCard, System.Globalization.NumberStyles.HexNumber).ToString();

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            AccessUtils.AccessUtils.Log.Error("", ex);
                                        }

                                        // Same rule as for faces: palm data counts only when the
                                        // first row's tmpLength is positive. Otherwise an empty
                                        // table is used.
                                        bool lHasPalm = false;
                                        DataTable dtPalm = new DataTable();
                                        try
                                        {
                                            dtPalm = (DataTable)dtUsers.Rows[i]["palm"];
                                            if (dtPalm != null && dtPalm.Rows.Count > 0)
                                            {
                                                int lpalmlen = 0;
                                                try
                                                {
                                                    lpalmlen = Convert.ToInt32(dtPalm.Rows[0]["tmpLength"]);
                                                }
                                                catch (Exception) { }

                                                if (lpalmlen > 0)
                                                {
                                                    lHasPalm = true;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            lHasPalm = false;
                                            dtPalm = new DataTable();
                                        }

                                        // withCreateFunc decides the mode. When true, employee or
                                        // visitor records are created or updated with their
                                        // biometrics and card. When false, only the device-user
                                        // link rows are written.
                                        if (withCreateFunc)
                                        {
                                            if (!accessEmpls.ContainsKey(lnum))
                                            {
                                                //adicionar o funcionario
                                                _acTrack.Param.LoadAccessConfigurationParameters();

                                                bool createEmployee = true;

                                                // When tasks are exported as employees, a number
                                                // that matches an existing task code is not created
                                                // as an employee or visitor.
                                                if (_acTrack.Param.TasksAreExportedAsEmployees)
                                                {
                                                    DataTable dtTasks = _acTrack.Devs.GetTaskManagementByCode(lnum.ToString());
                                                    if (dtTasks != null && dtTasks.Rows.Count > 0)
                                                    {
                                                        createEmployee = false;
                                                    }
                                                }

                                                if (createEmployee)
                                                {
                                                    // Numbers already known as visitors are created
                                                    // through the visitor path. All others become
                                                    // employees.
                                                    if (!_acTrack.Visitors.IsVisitor(lnum))
                                                    {
                                                        if (AddNewEmployeeData(lnum, lname, lpass, lHasFingerPrint, lHasCard, dtFPrint, lCard, AccessLogic.AccessDevices.Devices.GetDeviceType(dc.DeviceType), idDevices, lEnabled, lCustomID, lHasFace, dtFace, lCardOri, pin, lprivilege, lHasPalm))
                                                        {
                                                            // A system audit entry is written only when the
                                                            // record was actually created.
                                                            _acTrack.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", string.Format(_acTrack.Rm_GetString("Importado utilizador {0} do terminal {1}", typeof(AccessControlManager).Name), lname, dc.Name), _acTrack.Users.IdUser, "");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (AddNewVisitorData(lnum, lname, lpass, lHasFingerPrint, lHasCard, dtFPrint, lCard, AccessLogic.AccessDevices.Devices.GetDeviceType(dc.DeviceType), idDevices, lEnabled, lHasFace, dtFace, pin, lprivilege, lHasPalm))
                                                        {
                                                            _acTrack.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", string.Format(_acTrack.Rm_GetString("Importado visitante {0} do terminal {1}", typeof(AccessControlManager).Name), lname, dc.Name), _acTrack.Users.IdUser, "");
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //actualizar o cartao e a localizacao do funcionario
                                                if (!_acTrack.Visitors.IsVisitor(lnum))
                                                {
                                                    // Existing employees keep their record. Password,
                                                    // biometrics, card and device link are refreshed
                                                    // from the terminal data.
                                                    string idEmployee = _acTrack.Employees.GetIdEmployee(lnum, true);
                                                    if (UpdateEmployeeIDData(idEmployee, lpass, lHasFingerPrint, lHasCard, dtFPrint, lCard, AccessLogic.AccessDevices.Devices.GetDeviceType(dc.DeviceType), idDevices, lCustomID, lHasFace, dtFace, lCardOri, pin, lprivilege, lHasPalm, lnum))
                                                    {
                                                        _acTrack.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", string.Format(_acTrack.Rm_GetString("Importado utilizador {0} do terminal {1}", typeof(AccessControlManager).Name), lname, dc.Name), _acTrack.Users.IdUser, "");
                                                    }
                                                }
                                                else
                                                {
                                                    // LoadVisitorData fills
                                                    // _acTrack.Visitors.IdVisitors, which the update
                                                    // call reads next. A failed load skips the visitor.
                                                    if (_acTrack.Visitors.LoadVisitorData(lnum))
                                                    {
                                                        if (UpdateVisitorIDData(_acTrack.Visitors.IdVisitors, lpass, lHasFingerPrint, lHasCard, dtFPrint, lCard, AccessLogic.AccessDevices.Devices.GetDeviceType(dc.DeviceType), idDevices, lHasFace, dtFace, pin, lprivilege, lHasPalm, lnum))
                                                        {
                                                            _acTrack.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", string.Format(_acTrack.Rm_GetString("Importado visitante {0} do terminal {1}", typeof(AccessControlManager).Name), lname, dc.Name), _acTrack.Users.IdUser, "");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Link-only mode. A user unknown to the database is
                                            // linked with a fixed employee id string. A visitor
                                            // number is linked with a fixed visitor id string.
                                            if (!accessEmpls.ContainsKey(lnum))
                                            {
                                                // adicionar ao equipamento o card
                                                if (!_acTrack.Visitors.IsVisitor(lnum))
                                                {
                                                    _acTrack.Devs.AddUserToDevice(idDevices, "2f890c23-f934-4b95-ad6d-8a7cbda52b22", pin, lprivilege, (lpass != "" ? 1 : 0), Convert.ToInt32(lHasCard), Convert.ToInt32(lHasFingerPrint), Convert.ToInt32(lHasFace), Convert.ToInt32(lHasPalm), Convert.ToInt32(true), lnum);
                                                }
                                                else
                                                {
                                                    _acTrack.Devs.AddVisitorToDevice("8821a767-a260-452e-a11e-eb37b6f33315", idDevices, pin, lprivilege, (lpass != "" ? 1 : 0), Convert.ToInt32(lHasCard), Convert.ToInt32(lHasFingerPrint), Convert.ToInt32(lHasFace), Convert.ToInt32(lHasPalm), Convert.ToInt32(true), lnum);
                                                }
                                            }
                                            else
                                            {
                                                if (!_acTrack.Visitors.IsVisitor(lnum))
                                                {
                                                    string idEmployee = _acTrack.Employees.GetIdEmployee(lnum, true);
                                                    // "-1" is the no-employee result. An existing link
                                                    // is deleted only for a real id, and the link is
                                                    // then added again.
                                                    if (idEmployee != "-1")
                                                    {
                                                        _acTrack.Devs.DelUserInDevice(idDevices, idEmployee);
                                                    }
                                                    _acTrack.Devs.AddUserToDevice(idDevices, idEmployee, pin, lprivilege, (lpass != "" ? 1 : 0), Convert.ToInt32(lHasCard), Convert.ToInt32(lHasFingerPrint), Convert.ToInt32(lHasFace), Convert.ToInt32(lHasPalm), Convert.ToInt32(true), lnum);
                                                }
                                                else
                                                {
                                                    // For a visitor number, the record must load before
                                                    // the link can use IdVisitors.
                                                    if (_acTrack.Visitors.LoadVisitorData(lnum))
                                                    {
                                                        _acTrack.Devs.AddVisitorToDevice(_acTrack.Visitors.IdVisitors, idDevices, pin, lprivilege, (lpass != "" ? 1 : 0), Convert.ToInt32(lHasCard), Convert.ToInt32(lHasFingerPrint), Convert.ToInt32(lHasFace), Convert.ToInt32(lHasPalm), Convert.ToInt32(true), lnum);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (idCommandsDevicesType == "8fe7c711-c634-447f-8c12-a7ee75424ec6")
                            {
                                //Importar utilizador
                            }
                            else if (idCommandsDevicesType == "d3d2366e-534b-4bd2-b47c-45610355e557")
							{
                                //Criar pin
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "65a0021e-39ce-48f9-848d-e876a34e51f1")
                            {
                                //Ler configurações do terminal
                                string result = _deviceManager.ReadConfig(idDevices);
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "b93fb58c-a207-4c97-b970-2ba7dad41eb0")
                            {
                                //Ler informação do sistema
                                string result = _deviceManager.ReadSystemInfo(idDevices);
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "add7ddcc-15c5-44a1-a766-b4a42aefc29a")
                            {
                                //Enviar utilizador para um equipamento
                                try
                                {
                                    // The command is
                                    // "enroll|pwd|card|fp|face|access|privilege|doors|palm" with
                                    // optional send flags after that. The first 9 fields are
                                    // required. For example,
                                    // "123|true|true|false|false|true|0|15|false" sends user 123
                                    // with privilege 0 and every send flag true.
                                    string[] commandSplit = command.Split('|');
                                    int enrollNumber = Convert.ToInt32(commandSplit[0]);
                                    bool hasPassword = Convert.ToBoolean(commandSplit[1]);
                                    bool hasCard = Convert.ToBoolean(commandSplit[2]);
                                    bool hasFingerPrint = Convert.ToBoolean(commandSplit[3]);
                                    bool hasFace = Convert.ToBoolean(commandSplit[4]);
                                    bool hasAccess = Convert.ToBoolean(commandSplit[5]);
                                    int privilege = Convert.ToInt32(commandSplit[6]);
                                    int doorsInBio = Convert.ToInt32(commandSplit[7]);
                                    bool hasPalm = Convert.ToBoolean(commandSplit[8]);
                                    // Fields 9 to 15 are optional. Any that are absent default to
                                    // true, so shorter commands send every data kind.
                                    bool sendPassword = commandSplit.Length > 9 ? Convert.ToBoolean(commandSplit[9]) : true;
                                    bool sendCard = commandSplit.Length > 10 ? Convert.ToBoolean(commandSplit[10]) : true;
                                    bool sendFingerPrint = commandSplit.Length > 11 ? Convert.ToBoolean(commandSplit[11]) : true;
                                    bool sendFace = commandSplit.Length > 12 ? Convert.ToBoolean(commandSplit[12]) : true;
                                    bool sendPalm = commandSplit.Length > 13 ? Convert.ToBoolean(commandSplit[13]) : true;
                                    bool sendVisibleLight = commandSplit.Length > 14 ? Convert.ToBoolean(commandSplit[14]) : true;
                                    bool sendBioPhoto = commandSplit.Length > 15 ? Convert.ToBoolean(commandSplit[15]) : true;

                                    if (enrollNumber != 0)
                                    {
                                        bool result = false;
                                        // Privilege 99 sends a visitor and 98 a task. Any other
                                        // value is a regular user, and only that path passes the
                                        // send flags.
                                        if (privilege == 99)
                                        {
                                            result = _deviceManager.SetVisitorDevice(idDevices, enrollNumber, hasPassword, hasCard, hasFingerPrint, hasFace, hasAccess, privilege, doorsInBio, hasPalm, false, "");
                                        }
                                        else if (privilege == 98)
                                        {
                                            result = _deviceManager.SetTaskDevice(idDevices, enrollNumber);
                                        }
                                        else
                                        {
                                            result = _deviceManager.SetUserDevice(idDevices, enrollNumber, hasPassword, hasCard, hasFingerPrint, hasFace, hasAccess, privilege, doorsInBio, hasPalm, sendPassword, sendCard, sendFingerPrint, sendFace, sendPalm, sendVisibleLight, sendBioPhoto);
                                        }

                                        if (result)
                                        {
                                            lExecuted = 1;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AccessUtils.AccessUtils.Log.Error("Error send user to device!", ex);
                                }
                            }
                            else if (idCommandsDevicesType == "9b189498-a490-49b4-a3da-1c5a0de4e853")
                            {
                                //Repor acessos
                                DateTime timeStart1 = DateTime.MinValue;
                                DateTime timeEnd1 = DateTime.MinValue;
                                DateTime timeStart2 = DateTime.MinValue;
                                DateTime timeEnd2 = DateTime.MinValue;
                                DateTime timeStart3 = DateTime.MinValue;
                                DateTime timeEnd3 = DateTime.MinValue;
                                // Parses the command into up to three start/end windows. Windows
                                // it does not fill stay at DateTime.MinValue.
                                DevicesSchedules.GetTimePeriods(command, ref timeStart1, ref timeEnd1, ref timeStart2, ref timeEnd2, ref timeStart3, ref timeEnd3);
                                _deviceManager.SetAccessTime(idDevices, timeStart1, timeEnd1, timeStart2, timeEnd2, timeStart3, timeEnd3);
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "43773ea1-84d6-4de0-a93e-d634213cfcc6")
                            {
                                //Sincronizar hora do servidor
                                if (_deviceManager.SetDeviceTime(idDevices))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "6ff99b06-ac19-40a0-9dbf-fdd070886a0d")
                            {
                                //Estado de ligação
                                lExecuted = 1; // do nothing
                            }
                            else if (idCommandsDevicesType == "0a4517cf-8f9e-493e-90ad-e46872986e08")
                            {
                                //Adicionar introdutor de eventos do equipamento InBio
                                if (_deviceManager.AddInbioDeviceEvents(idDevices, command))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "19023c07-3c3b-4a30-b17f-63a8ed6d419f")
                            {
                                //Adicionar utilizador do equipamento InBio
                                string[] commandSplit = command.Split('|');
                                int pin = Convert.ToInt32(commandSplit[0]);
                                string card = commandSplit[1];
                                string name = commandSplit[2];
                                string userName = commandSplit[3];
                                string password = commandSplit[4];
                                string privilege = commandSplit[5];

                                // Without a card nothing is sent, and the row stays unexecuted.
                                if (card != "")
                                {
                                    string message = "";
                                    // Sends a tab-separated key=value record to the "user" table,
                                    // for example "CardNo=123\tPin=5\tName=X\tPassword=". The
                                    // returned message is only logged.
                                    bool result = _deviceManager.AddInbioData(idDevices, 1, "user", string.Format("CardNo={0}\tPin={1}\tName={2}\tPassword={3}", card, pin, name, password), "", "", out message);
                                    AccessUtils.AccessUtils.Log.Debug("result of set " + card + "inbio data: " + message);
                                    if (result)
                                    {
                                        lExecuted = 1;
                                    }
                                }
                            }
                            else if (idCommandsDevicesType == "1a4ab30f-d908-4d55-9923-8de1ed05e43e")
							{
                                //Adicionar ao equipamento o multicartao InBio
                                string[] commandSplit = command.Split('|');
                                string index = commandSplit[0];
                                string doorId = commandSplit[1];
                                string group1 = commandSplit[2];
                                string group2 = commandSplit[3];
                                string group3 = commandSplit[4];
                                string group4 = commandSplit[5];
                                string group5 = commandSplit[6];

                                if (_deviceManager.AddInbioMultiCard(idDevices, index, doorId, group1, group2, group3, group4, group5, out lErrorMessage))
								{
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "b0a3e42d-8a76-4406-9765-10eda5a29059")
                            {
                                //Modificar parametros de dispositivo InBio
                                if (_deviceManager.ChangeInbioDeviceParameters(idDevices, command))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "0f11008f-8e34-454e-94c5-f1e5d3041204")
                            {
                                //SetSchedule
                                if (_deviceManager.SetSchedule(idDevices, command))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "e038527a-4e99-4b5e-bca8-7651c9ac6149")
							{
                                //SetSystemInfo
                                if (_deviceManager.SetSystemInfo(idDevices, command))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "f99e85a0-24f2-49c7-bc3b-e194e113e0ef")
							{
                                //SetPhoto
                                string[] commandSplit = command.Split('|');
                                string pin = commandSplit[0];
                                string name = commandSplit[1];
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "9ce0f001-2c14-4790-8dcf-e6831de47aa1")
							{
                                //ClearAllData
                                if (_deviceManager.ClearAllData(idDevices))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "bcf25e2a-967d-471a-90cf-af284fcea024")
							{
                                //Resync Users
                                if (_deviceManager.DeleteAndSyncUsers(idDevices, false))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8fb")
                            {
                                //Restart
                                if (_deviceManager.IsInBioDevice(idDevices))
                                {
                                    _deviceManager.RestartDevice(idDevices);
                                    lExecuted = 1;
                                }
                                else if (_deviceManager.IsSupremaDevice(idDevices))
                                {
                                    _deviceManager.RestartDevice(idDevices);
                                    lExecuted = 1;
                                }
                                else if (_deviceManager.IsVirdiDevice(idDevices))
								{
                                    _deviceManager.RestartDevice(idDevices);
                                    lExecuted = 1;
                                }
                                else
                                {
                                    // Nothing is done here for the device itself. The process exit
                                    // happens after the batch has been processed.
                                    exitProcess = true;
                                }
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f0")
                            {
                                //SupremaSetDoor
                                string[] commandSplit = command.Split('|');
                                string doorName = commandSplit[0];
                                int timeout = Convert.ToInt32(commandSplit[1]);
                                int relay = Convert.ToInt32(commandSplit[2]);
                                int doorPort = commandSplit.Length > 3 ? Convert.ToInt32(commandSplit[3]) : 0;
                                int doorSwitchType = commandSplit.Length > 4 ? Convert.ToInt32(commandSplit[4]) : 0;
                                if (_deviceManager.SupremaSetDoor(idDevices, doorName, timeout, relay, doorPort, doorSwitchType))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f1")
							{
                                //SupremaAuthConfig
                                string[] commandSplit = command.Split('|');
                                string authMode = commandSplit[0];
                                bool useServerMatching = Convert.ToBoolean(commandSplit[1]);
                                bool useFullAccess = Convert.ToBoolean(commandSplit[2]);
                                int authTimeout = Convert.ToInt32(commandSplit[3]);
                                if (_deviceManager.SupremaAuthConfig(idDevices, authMode, useServerMatching, useFullAccess, authTimeout))
                                {
                                    lExecuted = 1;
                                }
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f6")
							{
                                //SupremaSystemConfig
                                string[] commandSplit = command.Split('|');
                                int timezone = Convert.ToInt32(commandSplit[0]);
                                bool syncTime = Convert.ToBoolean(commandSplit[1]);
                                bool useInterphone = Convert.ToBoolean(commandSplit[2]);
                                bool keyEncrypted = Convert.ToBoolean(commandSplit[3]);
                                bool useJobCode = Convert.ToBoolean(commandSplit[4]);
                                bool useAlphanumericID = Convert.ToBoolean(commandSplit[5]);
                                int cameraFrequency = Convert.ToInt32(commandSplit[6]);
                                bool secureTamper = Convert.ToBoolean(commandSplit[7]);

                                if (_deviceManager.SupremSystemConfig(idDevices, timezone, syncTime, useInterphone, keyEncrypted, useJobCode, useAlphanumericID, cameraFrequency, secureTamper))
								{
                                    lExecuted = 1;
								}
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f5")
                            {
                                //RecreateTerminal
                                destroyAndBuild();
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "19023c07-3c3b-4a30-b17f-63a8ed6d419e")
							{
                                //RestartTerminal
                                _deviceManager.RestartDevice(idDevices);
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f4")
                            {
                                //RefreshKeyboard
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f7")
							{
                                //Check db Doors 
                                lExecuted = 1;
                            }
                            else if (idCommandsDevicesType == "de90a658-eff5-4202-8e63-53bea3e7a8f8")
							{
                                //Send Door frules
                                lExecuted = 1;
                            }

                            // Rows of the two InBio-related types are skipped here. Their status
                            // is set after the loop from the SendInbioInformation result.
                            if (type != "57da021f-b2a9-4104-93c2-f4a38d73524b" && type != "304014cd-fdd7-4996-ad41-fdcd0e1455f0")
                            {
                                _acTrack.Param.AllAuxTab.UpdateCommand(idCommandsDevices, lExecuted, lErrorMessage, lLogDetail);
                            }
                        }

                        // One send per distinct device collected above. Its result becomes the
                        // executed value for that device's rows.
                        foreach (string idDev in idDevAlxInbio)
						{
                            bool sendAuxInbio = _deviceManager.SendInbioInformation(idDev);
                            // Selects every row of this batch with that device id, whatever its
                            // type. Rows already stored above are overwritten with the send result
                            // and empty messages.
                            DataRow[] rows = dtCmd.Select(string.Format("idDevices = '{0}'", idDev));
                            foreach(DataRow row in rows)
							{
                                _acTrack.Param.AllAuxTab.UpdateCommand(row["idCommandsDevices"].ToString(), sendAuxInbio ? 1 : 0, "", "");
                            }
						}

                        // Cleared before a possible exit, so the guard is not left set when the
                        // process ends.
                        Parameters.isProccessingCommands = false;
                    }
                }

                if (exitProcess)
                {
                    // Ends the whole process with code 1. This only happens after a restart
                    // command for a device that is not InBio, Suprema or Virdi.
                    System.Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("CheckCommands " + ex);
                // Cleared here so that a failed batch does not block later calls. Rows already
                // stored keep their status, and the pending InBio rows are not settled.
                Parameters.isProccessingCommands = false;
            }
        }

        /// <summary>
        /// Creates an employee from terminal data. It then replaces that employee's fingerprints
        /// for the device's fingerprint type, replaces the RFID cards, and replaces the faces.
        /// Finally it links the employee to the device. It returns false when the user limit is
        /// reached or the employee cannot be created.
        /// </summary>
        private bool AddNewEmployeeData(int number, string name, string password, bool hasFingerPrint, bool hasCard, DataTable dtFingers, string cardData, AccessLogic.AccessDevices.Devices.DeviceType devType
            ,string idDevice, bool enable, int rfidCustomID, bool hasFace, object faceData, string numberIntegration, int doorsInBio, int privilege, bool hasPalm)
        {
            // The limit check runs before any insert. When it is hit, nothing is written and the
            // caller writes no audit entry.
            if (_acTrack.HasReachedUsersLimit(0))
            {
                AccessUtils.AccessUtils.LogPush.Debug("Database already reach limit of users, ignore insert ");
                return false;
            }
            else
            {
                // Most fields get fixed defaults. Validity runs from 2000-01-01 to 2100-12-31, the
                // employee is enabled as on the terminal, and the password comes from the device.
                string result = _acTrack.Employees.AddOrUpdateEmployee(number, name, 0, DateTime.Now.AddYears(-20), "623e6c22-5f51-469d-851e-818b95d5bf33",
                    "-1", "-1", DateTime.Now,
                    "34e64f4f-07a3-4723-a660-27a1eef32f0d", "-1", "45eebe60-f844-40e1-92d5-c1cc1527b450",
                    DateTime.Now, "56a231af-85fe-4511-aca6-8a823a0ee22a", string.Empty, string.Empty, string.Empty, "34e64f4f-07a3-4723-a660-27a1eef32f0d", "45eebe60-f844-40e1-92d5-c1cc1527b450",
                    string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, password, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    enable, string.Empty, "-1", true, "-1", string.Empty, enable, DateTime.Now, false, false, "", 0, "", "", "", "",
                    new DateTime(2000, 1, 1), new DateTime(2000, 1, 1), new DateTime(2100, 12, 31), new DateTime(2100, 12, 31), false);


                // "-1" to "-7" are failure codes. Any other result is the new employee id, used
                // for every insert below.
                if (result != "-1" && result != "-2" && result != "-3" && result != "-4" && result != "-5" && result != "-6" && result != "-7")
                {
                    //import digital
                    if (hasFingerPrint)
                    {
                        // Existing fingerprints are cleared only when at least one template was
                        // built, so an empty list keeps the stored ones.
                        ArrayList alFingerPrints = _acTrack.FingerPrints.BuildFingerPrintsList(result, dtFingers, devType);
                        if (alFingerPrints.Count > 0)
                        {
                            FingerPrints.FPrintType fpType = AccessLogic.AccessDevices.Devices.GetFingerPrintType(devType);
                            // The default equals the Suprema id, so every fingerprint type other
                            // than Identix and Biokey uses it.
                            string idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                            switch (fpType)
                            {
                                case FingerPrints.FPrintType.Identix:
                                    idFpType = "6f9ae494-86dd-40ab-a97e-9c5cbd8bc5f2";
                                    break;
                                case FingerPrints.FPrintType.Biokey:
                                    idFpType = "e102b72f-02dc-4c99-8a80-b21f29e6879f";
                                    break;
                                case FingerPrints.FPrintType.Suprema:
                                    idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                                    break;
                            }
                            // Deletes only prints of this fingerprint type. Templates of other
                            // types stay stored.
                            _acTrack.FingerPrints.DelAllEmployeeFingerPrint(result, idFpType);

                            for (int i = 0; i < alFingerPrints.Count; i++)
                                ((FingerPrints)alFingerPrints[i]).AddFingerPrintToDB();
                        }
                    }

                    if (hasCard)
                    {
                        // Cards are replaced, not added. The number is read back from the new
                        // employee row, because AddRFID_Card takes the number, not the id.
                        _acTrack.Employees.DelAllEmployeeRfidCards(result);
                        DataTable lEmpl = _acTrack.Employees.GetEmployee(result, false);
                        int lnum = Convert.ToInt32(lEmpl.Rows[0]["number"].ToString());

                        string idAccessCardType = getidDeviceType(devType);
                        // cardData is passed both as the card value and as the following argument.
                        // numberIntegration carries the raw card from before conversion.
                        _acTrack.Cards.AddRFID_Card(lnum, cardData, true, idAccessCardType, cardData, 0, rfidCustomID, numberIntegration);
                    }

                    //import face
                    if (hasFace)
                    {
                        DataTable dtFaces;
                        // A null faceData becomes an empty table, so BuildFaceList yields nothing
                        // and stored faces stay untouched.
                        if (faceData == null)
                            dtFaces = new DataTable();
                        else
                            dtFaces = (DataTable)faceData;

                        ArrayList alFaces = _acTrack.Faces.BuildFaceList(result, dtFaces, devType);
                        if (alFaces.Count > 0)
                        {
                            _acTrack.Faces.DelAllEmployeeFace(result);

                            for (int i = 0; i < alFaces.Count; i++)
                            {
                                ((Faces)alFaces[i]).AddFaceToDB();
                            }
                        }
                    }

                    // The device link records which kinds of data the user has. Password counts as
                    // present when it is non-empty.
                    _acTrack.Devs.AddUserToDevice(idDevice, result, doorsInBio, privilege, (password != "" ? 1 : 0), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(true), number);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Creates a visitor from terminal data. It adds fingerprints without clearing any first,
        /// creates a card requisition valid for five years, replaces faces and links the visitor to
        /// the device. It returns false only when the visitor cannot be created.
        /// </summary>
        private bool AddNewVisitorData(int number, string name, string password, bool hasFingerPrint, bool hasCard, object fingerData, string cardData, AccessLogic.AccessDevices.Devices.DeviceType devType
            , string idDevice, bool enable, bool hasFace, object faceData, int doorsInBio, int privilege, bool hasPalm)
        {
            // The visitor is created with fixed defaults, and _acTrack.Users.IdUser is recorded
            // among its values.
            string result = _acTrack.Visitors.AddOrUpdateVisitor(number, name, string.Empty, string.Empty,
                "751555e7-8331-42e8-ab82-f13a9ec54684", string.Empty, string.Empty, string.Empty,
                enable, true, _acTrack.Users.IdUser, true, 0, "-1", "2c795b56-1eb4-4a72-b8b3-e4e489b0c05a",
                0, DateTime.Now.AddDays(-1), "", "", "", "",
                "", "", "", "", "", "", DateTime.Now, "", "", "", "", "", "", "",
                "", DateTime.Now, DateTime.Now, DateTime.Now, "", false, false, false);

            // Only "-1" counts as failure here, unlike the seven codes checked for employees.
            if (result != "-1")
            {
                if (hasFingerPrint)
                {
                    DataTable dtFingers;
                    if (fingerData == null)
                        dtFingers = new DataTable();
                    else
                        dtFingers = (DataTable)fingerData;

                    // Visitor prints are added on top of any stored ones. No delete runs first.
                    ArrayList alFingerPrints = _acTrack.FingerPrints.BuildFingerPrintsList(result, dtFingers, devType);
                    for (int i = 0; i < alFingerPrints.Count; i++)
                        ((FingerPrints)alFingerPrints[i]).AddVisitorFingerPrintToDB();
                }

                if (hasCard)
                {
                    // The card type id comes from the device type. The requisition runs from now
                    // for five years.
                    string idAccessCardType = getidDeviceType(devType);
                    _acTrack.CardRequisition.AddVisitorRFIDcardRequisition(cardData, DateTime.Now, result, idAccessCardType, cardData, 0, DateTime.Now.AddYears(5));
                }

                //import face
                if (hasFace)
                {
                    DataTable dtFaces;
                    if (faceData == null)
                        dtFaces = new DataTable();
                    else
                        dtFaces = (DataTable)faceData;

                    ArrayList alFaces = _acTrack.Faces.BuildFaceList(result, dtFaces, devType);
                    if (alFaces.Count > 0)
                    {
                        // Faces use the same store as employees, keyed by the visitor id.
                        _acTrack.Faces.DelAllEmployeeFace(result);

                        for (int i = 0; i < alFaces.Count; i++)
                        {
                            ((Faces)alFaces[i]).AddFaceToDB();
                        }
                    }
                }

                // Unlike the employee path, the link's enabled value follows the terminal's
                // enabled flag.
                _acTrack.Devs.AddVisitorToDevice(result, idDevice, doorsInBio, privilege, (password != "" ? 1 : 0), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(enable), number);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refreshes an existing employee from terminal data. It sets the password, replaces prints
        /// of this fingerprint type, replaces cards and faces, and writes the device link. It
        /// always returns true.
        /// </summary>
        private bool UpdateEmployeeIDData(string idEmployee, string password, bool hasFingerPrint, bool hasCard, object fingerData, string cardData, AccessLogic.AccessDevices.Devices.DeviceType devType
            , string idDevice, int rfidCustomID, bool hasFace, object faceData, string numberIntegration, int doorsInBio, int privilege, bool hasPalm, int number)
        {
            // The password is overwritten even when the terminal sends an empty one.
            _acTrack.Employees.UpdateEmployeePassword(idEmployee, password);

            if (hasFingerPrint)
            {
                DataTable dtFingers;
                if (fingerData == null)
                    dtFingers = new DataTable();
                else
                    dtFingers = (DataTable)fingerData;

                FingerPrints.FPrintType fpType = AccessLogic.AccessDevices.Devices.GetFingerPrintType(devType);
                string idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                switch (fpType)
                {
                    case FingerPrints.FPrintType.Identix:
                        idFpType = "6f9ae494-86dd-40ab-a97e-9c5cbd8bc5f2";
                        break;
                    case FingerPrints.FPrintType.Biokey:
                        idFpType = "e102b72f-02dc-4c99-8a80-b21f29e6879f";
                        break;
                    case FingerPrints.FPrintType.Suprema:
                        idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                        break;
                }
                // The delete comes before the build. An empty template list therefore leaves the
                // employee with no prints of this type.
                _acTrack.FingerPrints.DelAllEmployeeFingerPrint(idEmployee, idFpType);
                ArrayList alFingerPrints = _acTrack.FingerPrints.BuildFingerPrintsList(idEmployee, dtFingers, devType);
                for (int i = 0; i < alFingerPrints.Count; i++)
                    ((FingerPrints)alFingerPrints[i]).AddFingerPrintToDB();
            }

            if (hasCard)
            {
                // All the employee's cards are removed before the terminal's card is added back.
                _acTrack.Employees.DelAllEmployeeRfidCards(idEmployee);
                DataTable lEmpl = _acTrack.Employees.GetEmployee(idEmployee, false);
                int lnum = Convert.ToInt32(lEmpl.Rows[0]["number"].ToString());

                string idAccessCardType = getidDeviceType(devType);
                _acTrack.Cards.AddRFID_Card(lnum, cardData, true, idAccessCardType, cardData, 0, rfidCustomID, numberIntegration);
            }

            //import face
            if (hasFace)
            {
                DataTable dtFaces;
                if (faceData == null)
                    dtFaces = new DataTable();
                else
                    dtFaces = (DataTable)faceData;

                ArrayList alFaces = _acTrack.Faces.BuildFaceList(idEmployee, dtFaces, devType);
                if (alFaces.Count > 0)
                {
                    _acTrack.Faces.DelAllEmployeeFace(idEmployee);

                    for (int i = 0; i < alFaces.Count; i++)
                    {
                        ((Faces)alFaces[i]).AddFaceToDB();
                    }
                }
            }

            _acTrack.Devs.AddUserToDevice(idDevice, idEmployee, doorsInBio, privilege, (password != "" ? 1 : 0), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(true), number);
            return true;
        }

        /// <summary>
        /// Refreshes an existing visitor from terminal data. When the card changed, it settles
        /// unreturned cards, charges the new card requisition to the visitor's account and rotates
        /// the account. It always returns true.
        /// </summary>
        private bool UpdateVisitorIDData(string idVisitor, string password, bool hasFingerPrint, bool hasCard, object fingerData, string cardData, AccessLogic.AccessDevices.Devices.DeviceType devType
            , string idDevice, bool hasFace, object faceData, int doorsInBio, int privilege, bool hasPalm, int number)
        {
            // The password is written first, whatever else follows.
            _acTrack.Visitors.UpdateVisitor(idVisitor, password);

            if (hasFingerPrint)
            {
                DataTable dtFingers;
                if (fingerData == null)
                    dtFingers = new DataTable();
                else
                    dtFingers = (DataTable)fingerData;

                FingerPrints.FPrintType fpType = AccessLogic.AccessDevices.Devices.GetFingerPrintType(devType);
                string idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                switch (fpType)
                {
                    case FingerPrints.FPrintType.Identix:
                        idFpType = "6f9ae494-86dd-40ab-a97e-9c5cbd8bc5f2";
                        break;
                    case FingerPrints.FPrintType.Biokey:
                        idFpType = "e102b72f-02dc-4c99-8a80-b21f29e6879f";
                        break;
                    case FingerPrints.FPrintType.Suprema:
                        idFpType = "9db46876-3e0e-4546-9180-c02a9e4c9180";
                        break;
                }
                // Deletes only visitor prints of the mapped fingerprint type before adding the
                // rebuilt ones.
                _acTrack.FingerPrints.DelVisitorFingerPrint(idVisitor, idFpType);
                ArrayList alFingerPrints = _acTrack.FingerPrints.BuildFingerPrintsList(idVisitor, dtFingers, devType);
                for (int i = 0; i < alFingerPrints.Count; i++)
                    ((FingerPrints)alFingerPrints[i]).AddVisitorFingerPrintToDB();
            }

            if (hasCard)
            {
                // Card settlement runs only when the visitor's current card differs from the
                // terminal's card.
                if (_acTrack.Visitors.VisitorAlreadyHasCard(idVisitor) != cardData)
                {
                    //se o visitante já tem cartão...verificar se tem algum cartão para ordenar a devolução...
                    DataTable dtCards = _acTrack.CardRequisition.GetAllVisitorsUnreturnedCard();
                    // The query takes no visitor argument. Each unreturned row it returns is
                    // passed to ReturnCard together with this visitor id.
                    if (dtCards != null && dtCards.Rows.Count > 0)
                    {
                        foreach (DataRow row in dtCards.Rows)
                        {
                            string cardNumber = row["cardNumber"].ToString();
                            string Card_ID = row["idVisitorCardRequisition"].ToString();
                            _acTrack.Cards.ReturnCard(new ArrayList(), cardNumber, idVisitor, Card_ID);
                        }
                    }
                }

                // Loads the current account into _acTrack.Acounts. Credit and Debit are read from
                // it below, so this call must come first.
                _acTrack.Acounts.GetVisitorCurrentAcount(idVisitor);

                string lIdDeviceType = getidDeviceType(devType);
                string cardRequisitionID = _acTrack.CardRequisition.AddVisitorRFIDcardRequisition(cardData, DateTime.Now, idVisitor, lIdDeviceType, cardData, 0, DateTime.Now.AddYears(5));
                // "-1" means the requisition was not created, and no charge or account change
                // follows.
                if (cardRequisitionID != "-1")
                {
                    _acTrack.CardRequisition.UpdateVisitorRfidCardRequisiton(cardRequisitionID, idVisitor);
                    // Only a successful charge leads to closing the account, and only a successful
                    // close opens a new zero-balance account.
                    if (_acTrack.CardRequisition.ChargeVisitorCard(_acTrack.Acounts.Credit, _acTrack.Acounts.Debit, cardRequisitionID))
                        if (_acTrack.Acounts.CloseCurrentAcount(idVisitor))
                            _acTrack.Acounts.AddAcount(idVisitor, 0, 0, string.Empty, DateTime.Now);
                }
            }

            //import face
            if (hasFace)
            {
                DataTable dtFaces;
                if (faceData == null)
                    dtFaces = new DataTable();
                else
                    dtFaces = (DataTable)faceData;

                ArrayList alFaces = _acTrack.Faces.BuildFaceList(idVisitor, dtFaces, devType);
                if (alFaces.Count > 0)
                {
                    _acTrack.Faces.DelAllEmployeeFace(idVisitor);

                    for (int i = 0; i < alFaces.Count; i++)
                    {
                        ((Faces)alFaces[i]).AddFaceToDB();
                    }
                }
            }

            _acTrack.Devs.AddVisitorToDevice(idVisitor, idDevice, doorsInBio, privilege, (password != "" ? 1 : 0), Convert.ToInt32(hasCard), Convert.ToInt32(hasFingerPrint), Convert.ToInt32(hasFace), Convert.ToInt32(hasPalm), Convert.ToInt32(true), number);
            return true;
        }


        /// <summary>
        /// Maps a device type to the id of the access-card type stored with cards and requisitions.
        /// Types without a case, and the grouped types at the end, keep the default, which equals
        /// the NoDevices value.
        /// </summary>
        private string getidDeviceType(AccessLogic.AccessDevices.Devices.DeviceType devType)
        {
            // The starting value is returned for any device type not listed.
            string idAccessCardType = "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2"; /*unknown*/
            switch (devType)
            {
                case AccessLogic.AccessDevices.Devices.DeviceType.EM05:
                    idAccessCardType = "f6af72fb-4bc6-4e94-a056-e1c89efebdfd";
                    break;

                case AccessLogic.AccessDevices.Devices.DeviceType.EM10:
                    idAccessCardType = "60124f46-0695-47be-a207-6082c344fb71";
                    break;

                case AccessLogic.AccessDevices.Devices.DeviceType.F5:
                    idAccessCardType = "a2c8850d-13e6-4d48-b0d0-8db90c63abdb";
                    break;

                case AccessLogic.AccessDevices.Devices.DeviceType.ML01:
                    idAccessCardType = "ff856601-7068-4aaf-b59e-fefa5654e9d3";
                    break;

                case AccessLogic.AccessDevices.Devices.DeviceType.ML10:
                    idAccessCardType = "724be287-1cc6-4454-b7c1-b5f9e64c391c";
                    break;

                case AccessLogic.AccessDevices.Devices.DeviceType.EM03:
                    idAccessCardType = "00df803b-453f-489a-a052-68c4a76d2991";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.ML10_Idemia:
                    idAccessCardType = "ff856601-7068-4aaf-b59e-fefa5654e9d4";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.ML10_2:
                    idAccessCardType = "ff856601-7068-4aaf-b59e-fefa5654e9d5";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.ML10_3:
                    idAccessCardType = "ff856601-7068-4aaf-b59e-fefa5654e9d6";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.EM10_4:
                    idAccessCardType = "ff856601-7068-4aaf-b59e-fefa5654e9d7";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SUPREMA:
                    idAccessCardType = "424325e1-33d0-4f6c-b9fb-830f97f8743a";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SynergyJ99:
                    idAccessCardType = "c071bd14-7f3f-44b8-b8ea-3a8d951cae14";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.AStarC3:
                    idAccessCardType = "0e0d5693-15e4-41fe-8d58-5fce70077ef5";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.AStarV3:
                    idAccessCardType = "4691422f-76b5-423b-a221-bfbc28aa8830";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.AStarC4:
                    idAccessCardType = "b78dd4f5-d508-4f75-ab6d-3b21553ca296";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.KDLMonoFace:
                    idAccessCardType = "f34daccb-5441-495d-a9e5-67ad7234d0d5";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.TOPLines:
                    idAccessCardType = "c0598826-2bcd-49a3-84e3-e143a55d1c3b";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SLK20R:
                    idAccessCardType = "8ee29a9c-3c15-434b-a35b-41405b338530";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Bio5:
                    idAccessCardType = "fd056a54-eed3-4ea0-97b9-da7e9734b6c9";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.M5:
                    idAccessCardType = "8413ca58-45f0-411b-b85b-19c57ab09faf";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.FM200:
                    idAccessCardType = "ea4d23bd-b9a6-46c1-ad5e-083a0860bb6a";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.DA320FRLive:
                    idAccessCardType = "4ce6cb71-bf6e-4301-b08b-95d424592084";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SFA820Plus:
                    idAccessCardType = "6e18502a-e9b0-4f3d-b271-7c69b9cac668";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.AC1:
                    idAccessCardType = "649f5530-56c2-4c03-b248-2209301b010f";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SIM:
                    idAccessCardType = "6dddb65e-ad3f-493e-9949-d0259ab38168";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.NoDevices:
                    idAccessCardType = "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.EM10_2:
                    idAccessCardType = "bf77c7a5-301c-41d2-bd5f-1ffae2229e33";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.EM10Brasil:
                    idAccessCardType = "2c15c7ac-8fbc-4f47-8f47-c18269bfcf03";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.EM200:
                    idAccessCardType = "1425918c-d245-47c5-be23-9cae40e31862";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.CardReader3KeysOK:
                    idAccessCardType = "6ad93fd3-90c9-4534-a679-41b10616f713";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.C3_GYJ:
                    idAccessCardType = "dfb2ae7d-5e68-4949-80b5-27b790528e3f";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Inbio260:
                    idAccessCardType = "304014cd-fdd7-4996-ad41-fdcd0e1455f0";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.SIMFacil:
                    idAccessCardType = "7d2495a1-fa23-40a0-a1f2-5f387ebd768b";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.ProATouch:
                    idAccessCardType = "57da021f-b2a9-4104-93c2-f4a38d73524b";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.MR8iB:
                    idAccessCardType = "d43e88a2-0717-401e-a640-96aa4d337ab8";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.ML10a:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e46";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.AshT990:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e48";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.TCPXA:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e47";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2EPCQ:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e51";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2QPµCV2:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e52";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2FPµ:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e53";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2FPµCV2:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e54";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco1µFPCQ:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e55";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.EcoTPC:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e56";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Moon:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e57";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.TCPR3:
                    idAccessCardType = "874a4bb1-4c4b-43e6-8207-e575c8643e44";
                    break;
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco1CQ:
                    idAccessCardType = "784a4bb1-4c4b-43e6-8207-e575c8643e58";
                    break;

                // These types leave the switch on purpose with the default id. They are listed
                // only so they are matched explicitly.
                case AccessLogic.AccessDevices.Devices.DeviceType.EM10Small:
                case AccessLogic.AccessDevices.Devices.DeviceType.ML10Small:
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2FPPµ:
                case AccessLogic.AccessDevices.Devices.DeviceType.Eco2QPPµ:
                case AccessLogic.AccessDevices.Devices.DeviceType.EcoFPCQ:
                case AccessLogic.AccessDevices.Devices.DeviceType.EcoQPC:
                case AccessLogic.AccessDevices.Devices.DeviceType.EcoPC:
                    break;
            }

            return idAccessCardType;
        }

		/// <summary>
		/// Drains grant commands. Each row's command text is a relay number, and that relay on the
		/// device is opened.
		/// </summary>
		public void CheckGrant()
		{
            
            // Non-blocking check. An overlapping call returns at once and does not wait.
            if (!isProccesingGrant)
            {
                isProccesingGrant = true;

                try
                {
                    // The fixed arguments select grant commands within a 600 window. They are
                    // passed unchanged.
                    DataTable dtCmd = _acTrack.Param.AllAuxTab.GetCommands(1, new DateTime(), new DateTime(), "", "", false, "", "", 600, 0);
                    if (dtCmd != null && dtCmd.Rows.Count > 0)
                    {
                        for (int r = 0; r < dtCmd.Rows.Count; r++)
                        {
                            string idCommandsDevices = dtCmd.Rows[r]["idCommandsDevices"].ToString();
                            string idDevices = dtCmd.Rows[r]["idDevices"].ToString();
                            string command = dtCmd.Rows[r]["command"].ToString();
                            // A command that is not numeric throws. The catch logs it, and the
                            // rest of this batch waits for the next call.
                            int relayNumber = Convert.ToInt32(command);

                            _deviceManager.GrantAccessDevice(idDevices, relayNumber);

                            // The row is marked executed whatever GrantAccessDevice returned.
                            _acTrack.Param.AllAuxTab.UpdateCommand(idCommandsDevices, 1, "", "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("CheckGrant " + ex);
                }

                // Reached after the try/catch whatever happened, so the guard is always released.
                isProccesingGrant = false;
            }

        }

        public void CheckDevices()
		{
            // Passes the device health check straight to the current manager.
            _deviceManager.CheckDevices();
        }

        public void UpdatePushServerLicence(int numberUsers, int numberUsersCloud)
        {
            // Stores the push-server licence counts through the data layer and leaves the devices
            // untouched.
            _acTrack.Devs.UpdatePushServerLicence(numberUsers, numberUsersCloud);
        }

        /// <summary>
        /// Restarts each enabled terminal in turn. Direct devices are reconnected if needed,
        /// restarted, dropped, left for 30 seconds and reconnected. ADMS devices get a queued
        /// restart command instead. Each restarted device adds 30 seconds, so four connected
        /// terminals block for at least two minutes.
        /// </summary>
        public void RestartDevices()
        {
            try
            {
                foreach (string key in _deviceManager.DeviceList.Keys)
                {
                    DeviceConnection dc = ((DeviceConnection)_deviceManager.DeviceList[key]);
                    if (!dc.IsAdms && dc.Enable)
                    {
                        // One reconnect attempt. If it fails, the device is logged as not
                        // connected and skipped.
                        if (!dc.Connected)
                        {
                            AccessUtils.AccessUtils.Log.Debug("Device not connected, try to connect to restart: " + dc.Name);
                            dc.ConnectEthernet();
                        }

                        if (dc.Connected)
                        {
                            bool result = dc.Restart();
                            AccessUtils.AccessUtils.Log.Debug(string.Format("Result of RestartDevices {0}: {1}", dc.Name, result));

                            // InBio devices are only marked disconnected. All other kinds are
                            // disconnected explicitly before the wait.
                            if (dc.DeviceType != DeviceConnection.DevicesType.InBioCard && dc.DeviceType != DeviceConnection.DevicesType.InBioWithCard)
                            {
                                dc.Disconnect();
                            }
                            else
                            {
                                dc.Connected = false;
                            }

                            // Gives the terminal time to reboot before reconnecting. It blocks the
                            // caller for the 30000 ms per device.
                            System.Threading.Thread.Sleep(30000);
                            dc.ConnectEthernet();
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("Device not connected to restart: " + dc.Name);
                        }
                    }
                    else if (dc.IsAdms && dc.Enable)
                    {
                        // The type id queued here is the one CheckCommands handles with
                        // RestartDevice, so the restart runs in the command pass.
                        AccessUtils.AccessUtils.Log.Debug("Device in mode ADMS, create command to execute: " + dc.Name);
                        _acTrack.Param.AllAuxTab.CreateCommand(dc.IdDevice, "19023c07-3c3b-4a30-b17f-63a8ed6d419e", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Reiniciar terminal");
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("Device not enabled to restart: " + dc.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("RestartDevices " + ex);
            }
        }


        /// <summary>
        ///Permite efectuar shutdowns nos equipamentos...
        /// </summary>
        public void CloseAndClean()
        {
            // limpar pushserver
            _acTrack.Devs.CleanPushServer();

            // Events are unregistered before disconnecting. The push-server cleanup has already
            // run above.
            _deviceManager.UnregisterEvents();
            _deviceManager.DisconnectAllDevices();

            // Drops the only reference. Every method that uses _deviceManager fails until
            // destroyAndBuild or ReconnectDevices-style code builds a new one.
            _deviceManager = null;
            GC.Collect();
        }

        public bool GrantAccessDevice(string idDevices, int relayNumber)
        {
            // Opens the given relay directly, without going through the command queue, and returns
            // the device result.
            return _deviceManager.GrantAccessDevice(idDevices, relayNumber);
        }

        public string LprScreenShot(string idDevices)
        {
            // Returns whatever text the device layer produces for the screenshot request.
            return _deviceManager.LprScreenShot(idDevices);
        }

        public string ReadCard(string idDevices)
        {
            // Reads a card from the given device and returns the manager's text result.
            return _deviceManager.ReadCard(idDevices);
        }

        public byte[] StartEnroll(string idDevices)
        {
            // Starts enrollment on the device and returns the bytes the manager gives back.
            return _deviceManager.StartEnroll(idDevices);
        }

        public bool SendTextToLedPanel(string idDevices, int windows, string text)
        {
            // Sends text to a window of the LED panel and returns the device result.
            return _deviceManager.SendTextToLedPanel(idDevices, windows, text);
        }

        public void ProcessUsersOnDevices(bool proccessEmployeeData)
        {
            // Runs DeleteAndSyncUsers for every device in DeviceList, enabled or not. Whether to
            // do so is left to the manager.
            foreach (string device in _deviceManager.DeviceList.Keys)
            {
                _deviceManager.DeleteAndSyncUsers(device, proccessEmployeeData);
            }
        }

        public bool ResetAntiPassBack()
		{
            return _deviceManager.ResetAntiPassBack();
        }

        public void ProcessReserves()
        {
            // Processes reservations for each device key in turn. Nothing is filtered here.
            foreach (string device in _deviceManager.DeviceList.Keys)
            {
                _deviceManager.ProcessReserves(device);
            }
        }

        public void UpdateDynamicText(string idDevices)
		{
            // Updates the dynamic text of one device directly.
            _deviceManager.UpdateDynamicText(idDevices);
        }

        public void DeleteDeviceMovements()
        {
            // Clears stored movements on every device. The returned messages are discarded.
            foreach(string device in _deviceManager.DeviceList.Keys)
			{
                string message;
                _deviceManager.DelLog(device, out message);
			}
        }

        /// <summary>
        /// Applies each configured open time zone to its device and relay. The relay is read as an
        /// integer column.
        /// </summary>
        public void CheckDevicesOpenTimeZones()
        {
            try
            {
                DataTable dtTimeZones = _acTrack.Devs.GetAllDevicesOpenTimeZones();
                if (dtTimeZones != null && dtTimeZones.Rows.Count > 0)
                {
                    for (int i = 0; i < dtTimeZones.Rows.Count; i++)
                    {
                        _deviceManager.CheckDevicesOpenTimeZones(dtTimeZones.Rows[i]["idDevices"].ToString(), dtTimeZones.Rows[i]["idTimeZones"].ToString(), Convert.ToInt32(dtTimeZones.Rows[i]["relay"]));
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("CleanDailyVisitorsTickets " + ex);
            }
        }

        public void ClearCountPeople()
		{
            // Resets the people count for every device in DeviceList, with no error handling here.
            foreach (string device in _deviceManager.DeviceList.Keys)
            {
                _deviceManager.ClearCountPeople(device);
            }
        }
    }
}
