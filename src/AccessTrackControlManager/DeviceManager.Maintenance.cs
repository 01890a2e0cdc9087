/*
 * Maintains the access devices held in _deviceList and the device tables under _acTrack. It
 * refreshes parking-lot display panels and relays, manages multi-card and authorization entries on
 * InBio/C3 controllers, and restarts, polls and clears devices. Most public methods follow the
 * same sequence: look up the id in _deviceList, check the type and connection (often with one
 * ConnectEthernet attempt), record the last communication time, then forward to the matching
 * DeviceConnection method. CheckAccessZoneCapacity links its two branches through a stored
 * authorization table: a full zone saves and removes authorizations, and a zone below capacity
 * sends the saved ones back. DeleteAndSyncUsers first removes invalid employees and visitors from
 * a device, then sends those who have a schedule at the current moment.
 */
using System;
using System.Collections.Generic;
using AccessLogic;
using AccessUtils;
using System.Data;
using AccessLogic.AccessEntities;
using PanelDeviceConnection;
using DeviceConnections;
using System.Threading;
using System.Web;
using System.Net.Sockets;




namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {

        /// <summary>
        /// Handler for a panel connection that refreshes the display panels and relays of each
        /// parking lot that has panel devices. Any exception is logged at Info level and swallowed,
        /// so a database failure leaves the panels unchanged without reaching the caller.
        /// </summary>
        void panel_OnConnect(object Sender)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("Panel connected!!");
                
                //Atualiza todos os panels que são relays na parkingLOT
                List<ParkingLotsPanels> panelsCount = _acTrack.ParkingLotsPanels.DB_GetDistinctPanelDevices();
                AccessUtils.AccessUtils.Log.Info("distinct list panel devices count : " + panelsCount.Count);
                // Each row is a distinct panel device with its parking lot. LoadParkingLotsData
                // refills the shared _acTrack.ParkingLots object, which is then passed straight to
                // UpdatePanelsText. The load must therefore come right before each update, or the
                // previous lot's occupancy would be shown.
                for (int i = 0; i < panelsCount.Count; i++)
                {
                    _acTrack.ParkingLots.LoadParkingLotsData(panelsCount[i].IdParkingLots);
                    // "-1" is passed as the relay controller key, so SwitchRelay runs only if
                    // _deviceList holds an entry under "-1". The display text is sent either way.
                    UpdatePanelsText(panelsCount[i].IdDevices,"-1", _acTrack.ParkingLots);
                }
            }
            catch
            {
                AccessUtils.AccessUtils.Log.Info("Error on Panel_OnConnect!!");
            }            
        }

        /// <summary>
        /// Chooses the free or full state from the lot's occupancy and fetches this device's panels
        /// in that lot for that state. For each panel it switches the relay through the device
        /// keyed by commonIdDevice and writes text to the display when the panel is in _panelsList.
        /// Exceptions are logged and swallowed, so a failure partway through leaves earlier panels
        /// already updated.
        /// </summary>
        private void UpdatePanelsText(string idDevice, string commonIdDevice, ParkingLots pLot)
        {
            try
            {
                //Atualiza todos os panels que são relays na parkingLOT
                if (pLot.ActualOcupation < pLot.MaxCapacity)
                {
                    // The free branch runs while occupancy is strictly below capacity. With
                    // MaxCapacity 100 and ActualOcupation 97 this path runs; at 100 or above the
                    // full branch runs instead.
                    ParkingLotsPanelsCollection panelsFree = new ParkingLotsPanelsCollection();
                    // Get panels FREE
                    panelsFree = _acTrack.ParkingLotsPanels.GetParkingLotsPanel(idDevice, pLot.IdParkingLots, ParkingLotsStates.State.OK);
                    AccessUtils.AccessUtils.Log.Debug("FREE : Parking lot " + pLot.Name + " panels count : " + panelsFree.Count);
                    //Update status panels
                    for (int i = 0; i < panelsFree.Count; i++)
                    {
                        // In the free state the relay is switched with false, and the display
                        // shows InfoDisplay, a space and FreeCount in green. With three free
                        // places the text ends in " 3".
                        AccessUtils.AccessUtils.Log.Debug("FREE Unlock door relay number : " + panelsFree[i].Relay.RelayNumber + "for idDevice : " + panelsFree[i].IdDevices);
                        if (_deviceList.ContainsKey(commonIdDevice))
                        {
                            ((DeviceConnection)_deviceList[commonIdDevice]).SwitchRelay(panelsFree[i].IdDevices, panelsFree[i].Relay.RelayNumber, false);
                        }

                        // A panel missing from _panelsList is skipped silently; the relay step
                        // above does not depend on it.
                        if (_panelsList.ContainsKey(panelsFree[i].DisplayPanel.IdPanels))
                        {
                            // Send Message
                            _panelsList[panelsFree[i].DisplayPanel.IdPanels].SendTextTodisplay(panelsFree[i].InfoDisplay + " " + pLot.FreeCount, TextColor.Green, true);
                        }
                    }
                }
                else
                {
                    // The full branch makes the same lookup with the FULL state. The relay is
                    // switched with true, and the display shows only InfoDisplay in red, without a
                    // count.
                    ParkingLotsPanelsCollection panelsFull = new ParkingLotsPanelsCollection();
                    // Get panels FULL
                    panelsFull = _acTrack.ParkingLotsPanels.GetParkingLotsPanel(idDevice, pLot.IdParkingLots, ParkingLotsStates.State.FULL);
                    AccessUtils.AccessUtils.Log.Debug("FULL : Parking lot " + pLot.Name + " panels count : " + panelsFull.Count);

                    //Update status panels
                    for (int i = 0; i < panelsFull.Count; i++)
                    {
                        AccessUtils.AccessUtils.Log.Debug("FULL Unlock door relay number : " + panelsFull[i].Relay.RelayNumber + "for idDevice : " + panelsFull[i].IdDevices);
                        if (_deviceList.ContainsKey(commonIdDevice))
                        {
                            ((DeviceConnection)_deviceList[commonIdDevice]).SwitchRelay(panelsFull[i].IdDevices, panelsFull[i].Relay.RelayNumber, true);
                        }

                        if (_panelsList.ContainsKey(panelsFull[i].DisplayPanel.IdPanels))
                        {
                            // Send Message
                            _panelsList[panelsFull[i].DisplayPanel.IdPanels].SendTextTodisplay(panelsFull[i].InfoDisplay, TextColor.Red, true);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error updating panel text!!", ex);               
            }
            
        }


        /// <summary>
        /// Writes a multi-card entry to an InBio or C3 controller. It returns false with a message
        /// when the id is not in _deviceList, the device is not connected, or setInbioMultiCard
        /// fails. For any other device type it returns true but sets a message that the terminal is
        /// not InBio/C3, so callers that check only the result treat such devices as done.
        /// </summary>
        public bool AddInbioMultiCard(string idDevice, string index, string doorId, string group1, string group2, string group3, string group4, string group5, out string message)
        {
            // message always ends up with a value, and it stays empty only on a successful write.
            message = "";
            if (!_deviceList.ContainsKey(idDevice))
            {
                message = "O terminal não foi encontrado na listagem";
                return false;
            }

            bool result = false;
            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[idDevice];
            // Only the C3 and Inbio enum members are accepted here. The wider set checked by
            // IsInBioDevice (inBio, inBioEth and others) falls into the else branch.
            if ((acDevice.DeviceType == DeviceConnection.DevicesType.C3) || (acDevice.DeviceType == DeviceConnection.DevicesType.Inbio))
            {
                // No reconnect is attempted here, so a disconnected controller fails at once. When
                // connected, the last-communication time is updated before the write, even if the
                // write then fails.
                if (acDevice.Connected)
                {
                    UpdateDeviceLastCommunication(idDevice);
                    result = acDevice.setInbioMultiCard(index, doorId, group1, group2, group3, group4, group5);
                    if (!result)
                    {
                        message = "Erro ao adicionar multicard";
                    }
                }
                else
                {
                    message = "O terminal não se encontra conectado";
                }
            }
            else
            {
                message = "O terminal não é do tipo inbio/c3";
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Removes a multi-card entry by index from a connected InBio or C3 controller, passing an
        /// empty string as the second argument. It returns false for an unknown id, another device
        /// type or a disconnected device, and makes no reconnect attempt.
        /// </summary>
        public bool DeleteInbioMultiCard(string idDevice, string index)
        {
            if (!_deviceList.ContainsKey(idDevice))
            {
                return false;
            }

            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[idDevice];
            if ((acDevice.DeviceType == DeviceConnection.DevicesType.C3) || (acDevice.DeviceType == DeviceConnection.DevicesType.Inbio))
            {
                if (acDevice.Connected)
                {
                    UpdateDeviceLastCommunication(idDevice);
                    return acDevice.deleteInbioMultiCard(index, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Enforces an access zone's maximum capacity across all its devices. When visitors plus
        /// employees whose last movement was on one of the zone's devices reach maxCapacity, the
        /// authorizations of everyone not inside are saved and removed from each connected InBio/C3
        /// device. When the count is below capacity, the saved authorizations are sent back and
        /// their saved rows deleted. A zone with maxCapacity of 0 or less, or with no devices, is
        /// left alone.
        /// </summary>
        public void CheckAccessZoneCapacity(string idDevice, string idZones)
        {
            string info = "";
            DataTable accesszones;
            // An empty idZones selects the zone by device instead. In either case only the first
            // returned row is used.
            if (idZones != "")
            {
                accesszones = _acTrack.Zones.getAccessZonesById(idZones);
            }
            else
            {
                accesszones = _acTrack.Zones.getAccessZonesByDevice(idDevice);
            }
            
            if ((accesszones != null) && (accesszones.Rows.Count > 0))
            {
                int maxCapacity = Convert.ToInt32(accesszones.Rows[0]["maxCapacity"]);
                string idAccessZone = accesszones.Rows[0]["idAccessZones"].ToString();
                if (maxCapacity > 0)
                {
                    // These are all devices of the zone. Only those also present in _deviceList,
                    // of type Inbio or C3 and connected are acted on below; the others keep their
                    // authorizations untouched.
                    DataTable inbioDevices = _acTrack.Zones.GetAllAccessZonesDevices(idAccessZone);
                    string idDeviceSin = "";
                    if ((inbioDevices != null) && (inbioDevices.Rows.Count > 0))
                    {
                        // Builds a quoted, comma-separated id list for the movement queries.
                        // Devices "a" and "b" give "'a', 'b'".
                        for (int i = 0; i < inbioDevices.Rows.Count; i++)
                        {
                            if (idDeviceSin != "")
                            {
                                idDeviceSin += ", ";
                            }
                            idDeviceSin += string.Format("'{0}'", inbioDevices.Rows[i]["idDevices"].ToString());
                        }

                        // The row counts of these two tables are summed as the zone's current
                        // occupancy. If either table is null, nothing further happens.
                        DataTable visitors = _acTrack.VisitorMoviments.GetVisitorsLastMoviment(idDeviceSin);
                        DataTable employees = _acTrack.EmployeeMoviments.GetEmployeesLastMoviment(idDeviceSin);

                        if ((visitors != null) && (employees != null))
                        {
                            // The zone counts as full at equality. With maxCapacity 10, six
                            // visitors and four employees give 10 and take this branch.
                            if ((visitors.Rows.Count + employees.Rows.Count) >= maxCapacity)
                            {
                                // Collects the numbers of everyone inside as "n1;n2;...;" so each
                                // pin below can be tested against whole tokens.
                                string listAccedeed = "";
                                foreach (DataRow row in visitors.Rows)
                                {
                                    listAccedeed += row["number"] + ";";
                                }
                                foreach (DataRow row in employees.Rows)
                                {
                                    listAccedeed += row["number"] + ";";
                                }

                                for (int i = 0; i < inbioDevices.Rows.Count; i++)
                                {
                                    if (_deviceList.ContainsKey(inbioDevices.Rows[i]["idDevices"].ToString()))
                                    {
                                        DeviceConnection device = (DeviceConnection)_deviceList[inbioDevices.Rows[i]["idDevices"].ToString()];
                                        if (((device.DeviceType == DeviceConnection.DevicesType.Inbio) || (device.DeviceType == DeviceConnection.DevicesType.C3)) && (device.Connected))
                                        {
                                            // The call with 0 and "*" fills info, which is then
                                            // split on carriage returns into one authorization per
                                            // line. The same info variable is reused for every
                                            // device.
                                            device.InbioData(0, "userauthorize", "*", "", "", ref info);
                                            string[] infos = info.Split('\r');
                                            foreach (string str in infos)
                                            {
                                                // Lines containing "Pin" or a NUL character are
                                                // skipped. Each remaining line has "\n" removed and
                                                // is split on commas into pin, timezone and door, in
                                                // that order.
                                                if ((!str.Contains("Pin")) && (!str.Contains("\0")))
                                                {
                                                    string[] user = str.Replace("\n", "").Split(',');
                                                    string pin = user[0];
                                                    string timezone = user[1];
                                                    string door = user[2];
                                                    // Prefixing the list with ";" lets each token be
                                                    // matched as ";pin;". With list "12;34;", pin 2
                                                    // looks for ";2;" in ";12;34;" and finds no match,
                                                    // while pin 12 matches.
                                                    if (!(";" + listAccedeed).Contains(";" + pin + ";"))
                                                    {
                                                        //Retirar permissão
                                                        string strData = string.Format("Pin={0}\tAuthorizeTimezoneId={1}\tAuthorizeDoorId={2}\r\n", pin, timezone, door);
                                                        // The authorization is first stored against the
                                                        // device in Pin/AuthorizeTimezoneId/AuthorizeDoorId
                                                        // form, so the below-capacity branch can send it
                                                        // back later. Only then is InbioData called with 2
                                                        // and a Pin filter for this pin.
                                                        _acTrack.Zones.AddDevicesInbioAuthorizations(device.IdDevice, strData);
                                                        string tmp = "";
                                                        device.InbioData(2, "userauthorize", "Pin=" + pin, "", "", ref tmp);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Below capacity, each stored authorization is sent to each
                                // connected InBio/C3 device through InbioData with 1. Only when
                                // that call returns true is the stored row deleted, so rows that
                                // fail remain for the next run.
                                for (int i = 0; i < inbioDevices.Rows.Count; i++)
                                {
                                    if (_deviceList.ContainsKey(inbioDevices.Rows[i]["idDevices"].ToString()))
                                    {
                                        DeviceConnection device = (DeviceConnection)_deviceList[inbioDevices.Rows[i]["idDevices"].ToString()];
                                        if (((device.DeviceType == DeviceConnection.DevicesType.Inbio) || (device.DeviceType == DeviceConnection.DevicesType.C3)) && (device.Connected))
                                        {
                                            DataTable unpermited = _acTrack.Zones.GetDevicesInbioAuthorizations(inbioDevices.Rows[i]["idDevices"].ToString());
                                            if ((unpermited != null) && (unpermited.Rows.Count > 0))
                                            {
                                                foreach (DataRow row in unpermited.Rows)
                                                {
                                                    if (device.InbioData(1, "userauthorize", row["strData"].ToString(), "", "", ref info))
                                                    {
                                                        _acTrack.Zones.DeleteDevicesInbioAuthorizations(row["idDevicesInbioAuthorizations"].ToString());
                                                    }
                                                } }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Restarts a device. ADMS devices return true at once without any restart command, and an
        /// unknown id returns false. A disconnected device gets one ConnectEthernet attempt, and
        /// Restart is called only if the device is connected afterwards.
        /// </summary>
        public bool RestartDevice(string idDevice)
        {            
            if (!_deviceList.ContainsKey(idDevice))
            {
                return false;
            }

            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[idDevice];
            if (acDevice.IsAdms)
            {
                return true;
            }
            if ((!acDevice.Connected) && (!acDevice.IsAdms))
            {
                AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect: {0}", acDevice.Name));
                acDevice.ConnectEthernet();
            }

            // If the connect attempt did not succeed, the method returns false without sending a
            // restart.
            if (acDevice.Connected)
            {
                return acDevice.Restart();
            }
            return false;
        }

        /// <summary>
        /// Indica se o terminal da lista é um controlador InBio.
        /// </summary>
        public bool IsInBioDevice(string idDevice)
        {
            if (!_deviceList.ContainsKey(idDevice))
            {
                return false;
            }
            // Seven enum members count as InBio here, including C3 and several inBio variants.
            // This is wider than the C3/Inbio pair that the other methods in this file accept.
            switch (((DeviceConnection)_deviceList[idDevice]).DeviceType)
            {
                case DeviceConnection.DevicesType.C3:
                case DeviceConnection.DevicesType.Inbio:
                case DeviceConnection.DevicesType.inBio:
                case DeviceConnection.DevicesType.inBioEth:
                case DeviceConnection.DevicesType.inBioLock:
                case DeviceConnection.DevicesType.inBioC3:
                case DeviceConnection.DevicesType.inBioC3T:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Indica se o terminal da lista é um terminal Suprema.
        /// </summary>
        public bool IsSupremaDevice(string idDevice)
        {
            // The device's type is mapped through Devices.GetDeviceType and compared with SUPREMA.
            // An unknown id gives false before the mapping is evaluated.
            return _deviceList.ContainsKey(idDevice)
                && AccessLogic.AccessDevices.Devices.GetDeviceType(((DeviceConnection)_deviceList[idDevice]).DeviceType) == AccessLogic.AccessDevices.Devices.DeviceType.SUPREMA;
        }

        /// <summary>
        /// Indica se o terminal da lista é um terminal Virdi.
        /// </summary>
        public bool IsVirdiDevice(string idDevice)
        {
            // Same check as IsSupremaDevice, but compared with the VirdiSmartLight mapping.
            return _deviceList.ContainsKey(idDevice)
                && AccessLogic.AccessDevices.Devices.GetDeviceType(((DeviceConnection)_deviceList[idDevice]).DeviceType) == AccessLogic.AccessDevices.Devices.DeviceType.VirdiSmartLight;
        }

        /// <summary>
        /// Atualisa a data e hora da última comunicação no banco de dados.        
        /// </summary>
        /// <param name="idDevices"></param>
        public void UpdateDeviceLastCommunication(string idDevices)
        {
            // Makes one database write per call. The public methods call it just before their
            // device command, so the stored time is set even when that command then fails.
            _acTrack.Devs.UpdateDevicesLastCommunication(idDevices);
        }

        /// <summary>
        /// Verifica dispositivos habilitados e sem conexão. Tenta conectar e informa o status.
        /// </summary>
        public void CheckDevices()
        {
            // Walks _acTrack.Devs.AllDevices rather than _deviceList, checking each device held
            // there. Disabled devices are skipped entirely, and ADMS devices are neither
            // reconnected nor checked.
            foreach (string key in _acTrack.Devs.AllDevices.Keys)
            {
                DeviceConnection acDevice;
                acDevice = (DeviceConnection)_acTrack.Devs.AllDevices[key];
                if (acDevice.Enable)
                {
                    if ((!acDevice.Connected) && (!acDevice.IsAdms))
                    {
                        AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect: {0}", acDevice.Name));
                        acDevice.ConnectEthernet();
                    }

                    if (acDevice.Connected && !acDevice.IsAdms)
                    {
                        // A successful CheckConnection refreshes the last-communication time; a
                        // failed one marks the device as lost.
                        if (acDevice.CheckConnection())
                        {
                            _acTrack.Devs.UpdateDevicesLastCommunication(acDevice.IdDevice);
                        }
                        else
                        {                            
                            AccessUtils.AccessUtils.Log.Debug("Lost connection with the device " + acDevice.Name + ", going to disconnect!");
                            // Devices other than Inbio and C3 are fully disconnected. For those
                            // two, only the Connected flag is cleared, so the next pass calls
                            // ConnectEthernet on them again.
                            if (acDevice.DeviceType != DeviceConnection.DevicesType.Inbio && acDevice.DeviceType != DeviceConnection.DevicesType.C3)
                            {
                                acDevice.Disconnect();
                            }
                            else
                            {
                                acDevice.Connected = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Envia comando para buscar os eventos que estão disponíveis no dispositivo
        /// </summary>
        /// <param name="deviceID"></param>
        public bool SendInbioInformation(string deviceID)
        {
            // Only C3 and Inbio types are handled; other types and unknown ids return false. One
            // reconnect is attempted before sending.
            if (!_deviceList.ContainsKey(deviceID))
            {
                return false;
            }

            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[deviceID];

            if ((acDevice.DeviceType == DeviceConnection.DevicesType.C3) || (acDevice.DeviceType == DeviceConnection.DevicesType.Inbio))
            {
                if (!acDevice.Connected)
                {
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect: {0}", acDevice.Name));
                    acDevice.ConnectEthernet();
                }

                if (acDevice.Connected)
                {
                    UpdateDeviceLastCommunication(deviceID);
                    bool aux = acDevice.SendInbioInformation();
                    if (!aux)
                    {
                        // When SendInbioInformation returns false, the device is disconnected, so
                        // the next call starts with a fresh ConnectEthernet.
                        acDevice.Disconnect();
                    }
                    return aux;
                }
            }
            return false;
        }

        /// <summary>
        /// Envia comando para deletar todos as informações presentes no dispositivo
        /// </summary>
        /// <param name="deviceID"></param>
        public bool ClearAllData(string deviceID)
        {
            // No device type check is made. Any device in the list, ADMS included, gets one
            // reconnect attempt when disconnected and then ClearAllData if connected.
            if (!_deviceList.ContainsKey(deviceID))
            {
                return false;
            }

            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[deviceID];

            if (!acDevice.Connected)
            {
                AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect: {0}", acDevice.Name));
                acDevice.ConnectEthernet();
            }

            if (acDevice.Connected)
            {
                UpdateDeviceLastCommunication(deviceID);
                return acDevice.ClearAllData();
            }
            return false;
        }

        /// <summary>
        /// Envia comando para sincronizar os usuários presentes no dispositivo com o banco de dados
        /// </summary>
        /// <param name="idDevices"></param>
        /// <param name="proccessEmployeeData"></param>
        public bool DeleteAndSyncUsers(string idDevices, bool proccessEmployeeData)
        {
            // Returns false for an unknown id or a failed connect, true for a disabled device
            // (logged, nothing changed), and true after a full pass. The first half deletes,
            // through DeleteUsers, each employee and visitor on the device who fails a check. The
            // second half sends employees, group members and visitors that have a schedule, using
            // SetUserDevice or SetVisitorDevice.
            if (!_deviceList.ContainsKey(idDevices))
            {
                return false;
            }

            DeviceConnection acDevice;
            acDevice = (DeviceConnection)_deviceList[idDevices];

            if (acDevice.Enable)
            {
                if (!acDevice.Connected)
                {
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect to process users: {0}", acDevice.Name));
                    acDevice.ConnectEthernet();
                }

                if (acDevice.Connected)
                {
                    UpdateDeviceLastCommunication(idDevices);
                    // One timestamp is taken for the whole pass, so every schedule, ticket and
                    // exam check compares against the same moment.
                    DateTime today = DateTime.Now;

                    AccessUtils.AccessUtils.Log.Debug(string.Format("going to delete employee data on device {0}, date {1}", acDevice.Name, today.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataTable employees = _acTrack.Devs.GetUsersInDevice(acDevice.IdDevice,0);
                    if (employees != null)
                    {
                        string info;
                        // Each DeleteUsers call is followed by a 100 ms pause, spacing out
                        // successive device commands. A device with many removals takes
                        // correspondingly longer.
                        foreach (DataRow row in employees.Rows)
                        {
                            string idEmployee = row["Id_Employees"].ToString();
                            // An employee whose enable flag is false is deleted without any
                            // schedule lookup.
                            if (!_acTrack.Param.ConvertStringToBoolean(row["enable"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} is disable, goid to delete user", (row["number"].ToString())));
                                DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["number"]), out info);
                                System.Threading.Thread.Sleep(100);
                            }
                            else
                            {
                                DataTable schedules;
                                DataTable group = null;
                                // Group schedules are used only when the device has UseGroups set
                                // and the employee belongs to at least one group. Only the first
                                // group row then decides; otherwise the employee's own schedule is
                                // used.
                                if (acDevice.UseGroups)
                                {
                                    group = _acTrack.Groups.GetAllGroupsFromOneEmployee(idEmployee);
                                }
                                if ((group != null) && (group.Rows.Count > 0))
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Employees has group, check schedule of group");
                                    schedules = _acTrack.Schedules.GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(group.Rows[0]["idGroups"].ToString(), today, acDevice.IdDevice);                                    
                                }
                                else
                                {
                                    schedules = _acTrack.Schedules.GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(idEmployee, today, acDevice.IdDevice);
                                }
                                // No schedule row for this device at the current moment leads to
                                // deletion, and a null table is treated the same way.
                                if ((schedules == null) || (schedules.Rows.Count == 0))
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not have schedule, goid to delete user", (row["number"].ToString())));
                                    DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["number"]), out info);
                                    System.Threading.Thread.Sleep(100);
                                }
                                else
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} has schedule, keep on device.", row["number"]));
                                    // The ticket and exam checks run only for employees who passed
                                    // the schedule test, and only when proccessEmployeeData is
                                    // true.
                                    if (proccessEmployeeData)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Proccess Employee data is enable, check number {0}.", row["number"]));
                                        
                                        // An unreadable ticket date comes back as
                                        // DateTime.MinValue, which is earlier than today, so such
                                        // an employee is deleted.
                                        DateTime ticketDate = GetIdentityTicketDate(row);
                                       
                                        if (ticketDate < today)
                                        {
                                            AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid date for identity card, goid to delete user", (row["number"].ToString())));
                                            DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["number"]), out info);
                                            System.Threading.Thread.Sleep(100);

                                        }
                                        DataTable exams = _acTrack.Employees.getAllAptitudeExamsEmployee(idEmployee);
                                        bool exam = false;
                                        if ((exams != null) && (exams.Rows.Count > 0))
                                        {
                                            foreach (DataRow aptituteExame in exams.Rows)
                                            {
                                                // An exam counts only if today lies strictly between
                                                // exameDate and expirationDate. An exam taken
                                                // yesterday that expires next month is valid; one
                                                // whose expirationDate equals today is not. An
                                                // employee with no exam rows is deleted.
                                                if ((Convert.ToDateTime(aptituteExame["exameDate"]) < today) && (today < Convert.ToDateTime(aptituteExame["expirationDate"])))
                                                {
                                                    exam = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!exam)
                                        {
                                            AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid aptitude exam, goid to delete user", (row["number"].ToString())));
                                            DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["number"]), out info);
                                            System.Threading.Thread.Sleep(100);
                                        }
                                            
                                    }

                                }

                            }
                        }
                    }

                    AccessUtils.AccessUtils.Log.Debug(string.Format("going to delete visitor data on device {0}, date {1}", acDevice.Name, today.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataTable visitors = _acTrack.Devs.GetVisitorsInDevice(acDevice.IdDevice, 0);

                    if (visitors != null)
                    {
                        string info;
                        foreach (DataRow row in visitors.Rows)
                        {
                            // The visitor tests run in order: inactive, then allowAcess false,
                            // then no schedule. The first test that fails decides, and only one
                            // delete is made per visitor.
                            if (!_acTrack.Param.ConvertStringToBoolean(row["active"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Info(string.Format("Visitor number {0}, is disable, goid to delete user", (row["visitorNumber"].ToString())));
                                DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["visitorNumber"]), out info);
                                System.Threading.Thread.Sleep(100);
                            }
                            else if (!_acTrack.Param.ConvertStringToBoolean(row["allowAcess"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Info(string.Format("Visitor number {0}, does not have permition (allow acess false), goid to delete user", (row["visitorNumber"].ToString())));
                                DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["visitorNumber"]), out info);
                                System.Threading.Thread.Sleep(100);
                            }
                            else
                            {
                                string idVisitor = row["idVisitors"].ToString();
                                DataTable schedules;
                                DataTable group = null;
                                if (acDevice.UseGroups)
                                {
                                    group = _acTrack.Groups.GetAllGroupsFromOneVisitor(idVisitor);
                                }
                                if ((group != null) && (group.Rows.Count > 0))
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Visitor has group, check schedule of group");
                                    // Visitor groups are resolved through the same group schedule
                                    // query that employees use, again with only the first group
                                    // row.
                                    schedules = _acTrack.Schedules.GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(group.Rows[0]["idGroups"].ToString(), today, acDevice.IdDevice);
                                }
                                else
                                {
                                    schedules = _acTrack.Schedules.GetTimeZonesVisitorsSchedulesDate(idVisitor, acDevice.IdDevice,today);
                                }
                                
                                if ((schedules == null) || (schedules.Rows.Count == 0))
                                {
                                    AccessUtils.AccessUtils.Log.Info(string.Format("Visitor number {0}, does not have schedule, goid to delete user", (row["visitorNumber"].ToString())));
                                    DeleteUsers(acDevice.IdDevice, Convert.ToInt32(row["visitorNumber"]), out info);
                                    System.Threading.Thread.Sleep(100);
                                }
                                else
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Visitor number {0} has schedule, keep on device.", row["visitorNumber"]));
                                }
                            }
                            
                        }
                    }

                    // From here the device is filled. Rows from the sync queries go through the
                    // same enable, ticket and exam filters as above, except that failing rows are
                    // skipped with continue instead of being deleted.
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Getting employees with schedule to send to device {0}, date {1}", acDevice.Name, today.ToString("yyyy-MM-dd HH:mm:ss")));

                    DataTable employeesSchedules = _acTrack.Schedules.GetTimeZonesEmployeesSchedulesToSync(today, acDevice.IdDevice);
                    if (employeesSchedules != null && employeesSchedules.Rows.Count > 0)
                    {
                        for (int i = 0; i < employeesSchedules.Rows.Count; i++)
                        {
                            int number = Convert.ToInt32(employeesSchedules.Rows[i]["number"]);

                            // A disabled employee is only logged and not sent. Nothing is deleted
                            // in this half.
                            if (!_acTrack.Param.ConvertStringToBoolean(employeesSchedules.Rows[i]["enable"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} is disable, ignore send to device", (employeesSchedules.Rows[i]["number"].ToString())));
                            }
                            else
                            {
                                if (proccessEmployeeData)
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Proccess Employee data is enable, check number {0}.", employeesSchedules.Rows[i]["number"]));
                                    DateTime ticketDate = GetIdentityTicketDate(employeesSchedules.Rows[i]);
                                    if (ticketDate < today)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid date for identity card, goid to delete user", (employeesSchedules.Rows[i]["number"].ToString())));
                                        continue;
                                    }
                                    DataTable exams = _acTrack.Employees.getAllAptitudeExamsEmployee(employeesSchedules.Rows[i]["idEmployees"].ToString());
                                    bool exam = false;
                                    if ((exams != null) && (exams.Rows.Count > 0))
                                    {
                                        foreach (DataRow aptituteExame in exams.Rows)
                                        {
                                            if ((Convert.ToDateTime(aptituteExame["exameDate"]) < today) && (today < Convert.ToDateTime(aptituteExame["expirationDate"])))
                                            {
                                                exam = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!exam)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid aptitude exam, goid to delete user", (employeesSchedules.Rows[i]["number"].ToString())));
                                        continue;
                                    }
                                }
                                // The device privilege and door value come from the row's
                                // devicePrivilege and doorsInBio columns. The result is only
                                // logged, so a failed send does not change the method's return
                                // value.
                                bool sendresult = SetUserDevice(idDevices, number, true, true, true, true, true, Convert.ToInt32(employeesSchedules.Rows[i]["devicePrivilege"]), Convert.ToInt32(employeesSchedules.Rows[i]["doorsInBio"]), true,true,true,true,true,true,true,true);
                                AccessUtils.AccessUtils.Log.Info(string.Format("result of send user {0}: {1}", number, sendresult));
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Getting groups with schedule to send to device {0}, date ", acDevice.Name, today.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataTable groupsSchedules = _acTrack.Schedules.GetTimeZonesGroupsSchedulesToSync(today, acDevice.IdDevice);
                    if (groupsSchedules != null && groupsSchedules.Rows.Count > 0)
                    {
                        for (int i = 0; i < groupsSchedules.Rows.Count; i++)
                        {
                            // Each scheduled group is expanded into its employees, who are
                            // filtered and sent one by one. An employee in several scheduled
                            // groups is sent once per group.
                            DataTable groupsEmployees = _acTrack.Groups.GetAllGroupsEmployees(groupsSchedules.Rows[i]["idGroups"].ToString());
                            for (int j = 0; j < groupsEmployees.Rows.Count; j++)
                            {
                                if (!_acTrack.Param.ConvertStringToBoolean(groupsEmployees.Rows[j]["enable"].ToString()))
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} is disable, ignore send to device", (groupsEmployees.Rows[j]["number"].ToString())));
                                }
                                else
                                {
                                    if (proccessEmployeeData)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Proccess Employee data is enable, check number {0}.", groupsEmployees.Rows[j]["number"]));
                                        DateTime ticketDate = GetIdentityTicketDate(groupsEmployees.Rows[j]);
                                        if (ticketDate < today)
                                        {
                                            AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid date for identity card, goid to delete user", (groupsEmployees.Rows[j]["number"].ToString())));
                                            continue;
                                        }
                                        DataTable exams = _acTrack.Employees.getAllAptitudeExamsEmployee(groupsEmployees.Rows[j]["idEmployees"].ToString());
                                        bool exam = false;
                                        if ((exams != null) && (exams.Rows.Count > 0))
                                        {
                                            foreach (DataRow aptituteExame in exams.Rows)
                                            {
                                                if ((Convert.ToDateTime(aptituteExame["exameDate"]) < today) && (today < Convert.ToDateTime(aptituteExame["expirationDate"])))
                                                {
                                                    exam = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!exam)
                                        {
                                            AccessUtils.AccessUtils.Log.Debug(string.Format("Employee number {0} does not a valid aptitude exam, goid to delete user", (groupsEmployees.Rows[j]["number"].ToString())));
                                            continue;
                                        }
                                    }
                                    int number = Convert.ToInt32(groupsEmployees.Rows[j]["number"]);
                                    bool sendresult = SetUserDevice(idDevices, number, true, true, true, true, true, Convert.ToInt32(groupsEmployees.Rows[j]["devicePrivilege"]), Convert.ToInt32(groupsEmployees.Rows[j]["doorsInBio"]), true,true,true,true,true,true,true,true);
                                    AccessUtils.AccessUtils.Log.Info(string.Format("result of send user {0}: {1}", number, sendresult));
                                    System.Threading.Thread.Sleep(100);
                                }
                            }

                        }
                    }
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Getting visitor with schedule to send to device {0}, date ", acDevice.Name, today.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataTable visitorsSchedules = _acTrack.Schedules.GetTimeZonesVisitorsSchedulesToSync(today, acDevice.IdDevice);
                    if (visitorsSchedules != null && visitorsSchedules.Rows.Count > 0)
                    {
                        for (int i = 0; i < visitorsSchedules.Rows.Count; i++)
                        {
                            // Visitors are sent only if both active and allowAcess are true, and
                            // always with privilege 0.
                            if (!_acTrack.Param.ConvertStringToBoolean(visitorsSchedules.Rows[i]["active"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Info(string.Format("Visitor number {0}, is disable, ignore sending to device", (visitorsSchedules.Rows[i]["number"].ToString())));
                            }
                            else if (!_acTrack.Param.ConvertStringToBoolean(visitorsSchedules.Rows[i]["allowAcess"].ToString()))
                            {
                                AccessUtils.AccessUtils.Log.Info(string.Format("Visitor number {0}, does not have permition (allow acess false), ignore sending to device", (visitorsSchedules.Rows[i]["number"].ToString())));
                            }
                            else
                            {
                                int number = Convert.ToInt32(visitorsSchedules.Rows[i]["number"]);
                                bool sendresult = SetVisitorDevice(idDevices, number, true, true, true, true, true, 0, Convert.ToInt32(visitorsSchedules.Rows[i]["doorsInBio"]), true, false, "");
                                AccessUtils.AccessUtils.Log.Info(string.Format("result of send visitor {0}: {1}", number, sendresult));
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    // true here means the pass completed, not that every delete or send succeeded.
                    return true; 
                }
            }
            else
            {
                AccessUtils.AccessUtils.Log.Info(string.Format("device not enabled {0}", acDevice.Name));
                return true;
            }
            // Reached only when the device is enabled but still not connected after the connect
            // attempt.
            return false;
        }

        /// <summary>
        /// A data do cartão de identificação do funcionário (cifrada); sem data legível, DateTime.MinValue: o cartão não é válido.
        /// </summary>
        private static DateTime GetIdentityTicketDate(DataRow employee)
        {
            // Decrypts the stored identityTicketDate with CryptorEngine and parses the result as a
            // date. Any failure in either step is logged with the employee number and returns
            // DateTime.MinValue, which every caller treats as an expired ticket.
            try
            {
                return Convert.ToDateTime(CryptorEngine.Decrypt(employee["identityTicketDate"].ToString()));
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("identityTicketDate of employee " + employee["number"], ex);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Pegar screen shot do LPR 
        /// </summary>
        /// <param name="idDevice"></param>
        /// <returns>Caminho da imagem, vazio caso contrario</returns>
        public string LprScreenShot(string idDevice)
        {
            try
            {
                // The id is lower-cased before the lookup, so only lower-case keys in _deviceList
                // can match. An id not present raises an exception that the catch turns into an
                // empty string.
                idDevice = idDevice.ToLower();
                DeviceConnection aux = (DeviceConnection)_deviceList[idDevice];

                // Only connected, non-ADMS devices take a screenshot, saved under
                // PathToSaveScreenShot, and the path returned by ScreenShot is passed through.
                // Otherwise the empty string below is returned.
                if (aux.Connected && !aux.IsAdms) {
                    UpdateDeviceLastCommunication(idDevice);
                    return aux.ScreenShot(_acTrack.DataLayer.PathToSaveScreenShot);
                }
            }
            catch(Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + ex.Message, ex);
            }
            return "";
        }

        /// <summary>
        /// Replaces the device's door configuration. SupremaRemoveDoor runs first, and
        /// SupremaAddDoor runs only if the removal succeeded. A failed removal returns false, and a
        /// failed add returns false after the removal has already taken place.
        /// </summary>
        public bool SupremaSetDoor(string idDevice, string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            try
            {
                idDevice = idDevice.ToLower();
                DeviceConnection aux = (DeviceConnection)_deviceList[idDevice];

                if (aux.Connected && !aux.IsAdms)
                {
                    UpdateDeviceLastCommunication(idDevice);
                    if (aux.SupremaRemoveDoor())
                    {
                        return aux.SupremaAddDoor(doorName, timeout, relay, doorPort, doorSwitchType);
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Forwards the authentication settings to a connected, non-ADMS device. It uses the same
        /// lower-cased lookup and catch as LprScreenShot, so unknown ids and exceptions give false.
        /// </summary>
        public bool SupremaAuthConfig(string idDevice, string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            try
            {
                idDevice = idDevice.ToLower();
                DeviceConnection aux = (DeviceConnection)_deviceList[idDevice];

                if (aux.Connected && !aux.IsAdms)
                {
                    UpdateDeviceLastCommunication(idDevice);
                    return aux.SupremaAuthConfig(authMode,useServerMatching,useFullAccess,authTimeout);
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Forwards the system settings to a connected, non-ADMS device with the same lookup rules.
        /// It returns false for unknown ids, disconnected or ADMS devices, and any exception.
        /// </summary>
        public bool SupremSystemConfig(string idDevice, int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            try
            {
                idDevice = idDevice.ToLower();
                DeviceConnection aux = (DeviceConnection)_deviceList[idDevice];

                if (aux.Connected && !aux.IsAdms)
                {
                    UpdateDeviceLastCommunication(idDevice);
                    return aux.SupremSystemConfig(timezone, syncTime, useInterphone, keyEncrypted, useJobCode, useAlphanumericID, cameraFrequency, secureTamper);
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + ex.Message, ex);
            }
            return false;
        }

        
    }

}
