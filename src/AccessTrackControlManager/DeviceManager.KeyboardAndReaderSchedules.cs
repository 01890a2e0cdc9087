/*
 * Handles events and periodic checks for access-control hardware attached to the central, and
 * turns them into door, relay, LED-panel, ticket-printer and database actions. An inBio trigger
 * event spreads as door unlocks to the other controllers in the same access zone. Keypad keys are
 * buffered per device by a KeyboardManager created on first use; its result event resolves an
 * employee or visitor id and hands it to ProcessNewMoviment, using the card number shared through
 * _readedCardNumber. The two schedule handlers read a gate's first detail row, ask
 * checkIfNeedToProcessSchedule whether now falls inside today's window, and compare the stored
 * lastOpen and lastClose times to decide when to open or record a close. A ticket-button click
 * numbers a new EAN-13 barcode from the last stored number, prints it and records a new visitor.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using AccessLogic;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using AccessUtils;
using DataLayer;
using DeviceConnections;
using KimaldiKeyboardManager;
using ThermalDotNet;
using System.Collections.Generic;


namespace AccessTrackControlManager
{
    /// <summary>
    /// Classe que implementa o controle dos dispositivos que estão conectados a central (AccessTrack).
    /// </summary>
    public partial class DeviceManager
    {
        /// <summary>
        /// Handles an inBio controller event. When TriggerEvent is set it unlocks the doors of the
        /// other inBio controllers in the same access zone; otherwise it only stores the event
        /// fields through AddDevicesInbioTriggerEvents.
        /// </summary>
        private void _device_OnInbioEventTrigger(object sender, InbioEventTriggerEventArgs e)
        {
            AccessUtils.AccessUtils.Log.Debug(string.Format("_device_OnInbioEventTrigger:  idDevice: {0}, name: {1}, EventType: {2}, TriggerEvent: {3} ", new object[] { e.IdDevice, e.DeviceName, e.EventType, e.TriggerEvent }));
            // The last-communication time is refreshed before the try block, so a failure here is
            // not caught by this handler's catch.
            UpdateDeviceLastCommunication(e.IdDevice);
            try
            {
                if (e.TriggerEvent)
                {
                    // Zone peers come back as rows whose idDevices column is the key into
                    // AllDevices; a null or empty table means there is nothing to unlock.
                    DataTable devicesInSameAccessZone = this._acTrack.Devs.getDevicesInSameAccessZone(e.IdDevice);
                    if ((devicesInSameAccessZone != null) && (devicesInSameAccessZone.Rows.Count > 0))
                    {
                        foreach (DataRow row in devicesInSameAccessZone.Rows)
                        {
                            // The cast expects every zone row to have an entry in AllDevices. Any
                            // exception inside the loop ends the whole loop and goes to the catch
                            // below, so later peers are not unlocked.
                            DeviceConnection objDevice = (DeviceConnection)this._acTrack.Devs.AllDevices[row["idDevices"].ToString()];
                            // ADMS devices are skipped without logging, before the enable check.
                            if (objDevice.IsAdms)
                            {
                                continue;
                            }
                            // Only enabled inBio or inBioEth peers other than the triggering
                            // device are acted on; disabled and self entries are logged, and other
                            // device types are passed over without a log line.
                            if (!objDevice.Enable)
                            {
                                AccessUtils.AccessUtils.Log.Debug("Device is disabled, ignored connection. id dev : " + objDevice.Name);
                            }
                            else if (objDevice.IdDevice == e.IdDevice)
                            {
                                AccessUtils.AccessUtils.Log.Debug("Device is the same that trigger the event, ignored trigger : " + objDevice.Name);
                            }
                            else if ((objDevice.DeviceType == DeviceConnection.DevicesType.inBio) || (objDevice.DeviceType == DeviceConnection.DevicesType.inBioEth))
                            {
                                // A disconnected peer gets one Ethernet connect attempt and a 200
                                // ms pause; Connected is checked again afterwards, so a failed
                                // attempt just skips this peer.
                                if (!objDevice.Connected)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("Device not connected, try yo connect : " + objDevice.Name);
                                    objDevice.ConnectEthernet();
                                    Thread.Sleep(200);
                                }
                                if (objDevice.Connected)
                                {
                                    // Each row of the peer's inBio configuration stands for one
                                    // door, and doors are unlocked by 1-based index: a table of 2
                                    // rows unlocks doors 1 and 2.
                                    DataTable deviceConfigForInbio = this._acTrack.Devs.getDevicesInbioConfigurations(row["idDevices"].ToString());
                                    if (deviceConfigForInbio != null)
                                    {
                                        AccessUtils.AccessUtils.Log.Debug(string.Format("Device is connected and will open the {1} doors: {0} ", objDevice.Name, deviceConfigForInbio.Rows.Count));
                                        for (int i = 0; i < deviceConfigForInbio.Rows.Count; i++)
                                        {
                                            // UnlockDoor's result is only logged. The 500 ms sleep
                                            // after each door spaces commands to the same
                                            // controller, so a peer with 4 doors holds the handler
                                            // for about 2 seconds.
                                            AccessUtils.AccessUtils.Log.Debug(string.Format("Result of open door {1}: {0} ", objDevice.UnlockDoor(0xfe, i + 1), (i + 1)));
                                            Thread.Sleep(500);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A non-trigger event is only stored with its date, door, event type, in/out
                    // state and verify mode; no device is touched.
                    this._acTrack.Devs.AddDevicesInbioTriggerEvents(e.IdDevice, e.Date, e.DoorId, e.EventType, e.InOutState, e.VerifyMode);
                }
            }
            catch (Exception ee)
            {
                // Errors are logged with message and exception and are not rethrown.
                AccessUtils.AccessUtils.Log.Error("Error _device_OnInbioEventTrigger: " + ee.Message, ee);
            }
        }

        #region TRK-1011
        /// <summary>
        /// Update ledpanel panels
        /// </summary>
        /// <param name="isToOpen"></param>
        /// <param name="lotation"></param>
        /// <param name="ledPanelDevices"></param>
        private void UpdateLedPanels(bool isToOpen, string lotation, List<DataTable> ledPanelDevices)
        {

            // Each table holds LED-panel rows; null or empty tables are skipped, so callers may
            // pass lists that contain them.
            foreach (var dt in ledPanelDevices)
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    continue;
                }

                foreach (DataRow item in dt.Rows)
                {
                    // type is compared as text below, so only the exact strings "0" and "1" send
                    // anything.
                    var type = item["type"].ToString();

                    // The device is looked up before the message type is checked, so every row
                    // needs an idDevices value even when no message is sent for it.
                    DeviceConnection ledDevice = (DeviceConnection)_acTrack.Devs.AllDevices[item["idDevices"].ToString()];
                    // A row is used only when its message type id matches the current direction:
                    // the first id when opening, the second when closing. Rows of the other type
                    // are left alone, so one table can hold both messages for a panel.
                    if (isToOpen && item["idLedPanelMessagesType"].ToString() == "7f855104-4ece-41d7-9b75-7aef8981f4f0" ||
                       !isToOpen && item["idLedPanelMessagesType"].ToString() == "7f855104-4ece-41d7-9b75-7aef8981f4f1")
                    {
                        // The stored window number is 1-based and is passed minus one, so window 1
                        // becomes 0. Pictures are green.bmp when opening and red.bmp when closing,
                        // appended to RootFolder with no separator added, so RootFolder has to end
                        // with one.
                        if (type == "0")
                        {
                            // picture message
                            ledDevice.SendPictureLedPanel(Convert.ToInt32(item["window"]) - 1, Convert.ToInt32(item["ledPanelWidth"]), Convert.ToInt32(item["ledPanelHeight"]),
                            _acTrack.DataLayer.RootFolder + (isToOpen ? @"green.bmp" : @"red.bmp"));
                        }
                        else if (type == "1")
                        {
                            // text message
                            ledDevice.SendTextLedPanel(Convert.ToInt32(item["window"]) - 1, lotation, item["ledPanelTextColor"].ToString(), Convert.ToInt32(item["ledPanelFont"]));
                        }

                        // The 100 ms pause follows every matched row, including rows whose type
                        // sent nothing.
                        Thread.Sleep(100);

                    }


                }
            }
        }

        /// <summary>
        /// Check if needs to open or close relay
        /// </summary>
        /// <param name="relayNumber"></param>
        /// <param name="objDevice"></param>
        /// <param name="isToOpen"></param>
        /// <param name="inverse"></param>
        private void CheckOpenStatus(int relayNumber, DeviceConnection objDevice, bool isToOpen, bool inverse)
        {
            // A null device is ignored. Otherwise the relay status is read and doPost is called,
            // always with false, when (status == isToOpen) equals inverse. Example: status true,
            // isToOpen false, inverse false posts; status true, isToOpen true, inverse false does
            // nothing.
            if (objDevice == null)
                return;

            // CheckStatus and doPost both get the device's IP, the port as text, and its
            // communication login and password.
            bool status = CheckStatus(relayNumber, objDevice.Ip, objDevice.Port.ToString(), objDevice.CommunicationLogin, objDevice.CommunicationPassword);
            if (status && isToOpen)
            {
                if (inverse)
                    doPost(relayNumber, objDevice.Ip, objDevice.Port.ToString(), objDevice.CommunicationLogin, objDevice.CommunicationPassword, false);
            }
            else if (status && !isToOpen)
            {
                if (!inverse)
                    doPost(relayNumber, objDevice.Ip, objDevice.Port.ToString(), objDevice.CommunicationLogin, objDevice.CommunicationPassword, false);
            }
            else if (!status && isToOpen)
            {
                if (!inverse)
                    doPost(relayNumber, objDevice.Ip, objDevice.Port.ToString(), objDevice.CommunicationLogin, objDevice.CommunicationPassword, false);
            }
            else if (!status && !isToOpen)
            {
                if (inverse)
                    doPost(relayNumber, objDevice.Ip, objDevice.Port.ToString(), objDevice.CommunicationLogin, objDevice.CommunicationPassword, false);
            }
        }

        /// <summary>
        /// Evento de tecla pressionada do eclinox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _device_OnKimaldiKey(object sender, KimaldiOnKeyEventArgs e)
        {
            // A null sender is logged and ignored; otherwise the sender is cast to the
            // DeviceConnection whose keypad raised the key.
            if (sender == null)
            {
                AccessUtils.AccessUtils.Log.Error("Error -> sender of _device_OnKimaldiKey");
                return;
            }

            DeviceConnection d = (DeviceConnection)sender;

            // Any key counts as communication from the device before the key is handled.
            UpdateDeviceLastCommunication(d.IdDevice);

            KeyboardManager km;
            KeyboardManager.AutenticationType autType;

            try
            {
                // The per-device manager table is created on first use and keyed by IdDevice.
                if (_devicesKeyManagers == null)
                {
                    _devicesKeyManagers = new Hashtable();
                }

                if (!_devicesKeyManagers.ContainsKey(d.IdDevice))
                {
                    // On a device's first key a KeyboardManager is built with the device's
                    // authentication type, subscribed to keyManag_OnResultKeyboard and stored. Key
                    // listening starts at once except for card authentication, where it is left
                    // off here. The authentication type is read from the data layer twice.
                    KeyboardManager keyManag = new KeyboardManager(d, _acTrack.Devs.GetAutenticationType(d.IdDevice));
                    keyManag.OnResultKeyboard += new OnResultKeyboardEventHandler(keyManag_OnResultKeyboard);

                    if (_acTrack.Devs.GetAutenticationType(d.IdDevice) != KeyboardManager.AutenticationType.CARTAO)
                    {
                        keyManag.StartKeysListen();
                    }

                    _devicesKeyManagers.Add(d.IdDevice, keyManag);
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating the manager is logged and this key is dropped.
                AccessUtils.AccessUtils.Log.Error("Error geting sender (DeviceConnection) on _device_OnKimaldiKey", ex);
                return;
            }

            if (_devicesKeyManagers == null)
            {
                AccessUtils.AccessUtils.Log.Error("_devicesKeyManagers is null!! can't process received key!!");
            }
            else
            {
                // The manager is always fetched from the table, so later keys reuse the buffer
                // created on the first key.
                km = (KeyboardManager)_devicesKeyManagers[d.IdDevice];
                autType = ((KeyboardManager)_devicesKeyManagers[d.IdDevice]).AutType;

                // With proximity authentication keys are ignored once the manager exists; nothing
                // is buffered and the timer is not touched.
                if (autType == KeyboardManager.AutenticationType.PROXIMIDADE)
                {
                    return; // Nao deve fazer nada, pois nao precisa de proximidade em EclinoxScreen
                }

                // Stopping and then starting the timer restarts it on every key, so any timeout
                // counts from the last key pressed.
                km.StopTimer();
                km.StartTimer();

                // Digits 0 to 9 are appended to the buffer, A to D do nothing, Enter hands the
                // buffer to EnterCommand and Clear resets it; any other key falls to the empty
                // default.
                switch (e.Key)
                {
                    case DeviceConnection.KimaldiKey.KEY_1:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_2:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_3:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_4:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_5:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_6:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_7:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_8:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_9:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_0:
                        km.AddKey(e.Key);
                        break;
                    case DeviceConnection.KimaldiKey.KEY_A:
                        break;
                    case DeviceConnection.KimaldiKey.KEY_B:
                        break;
                    case DeviceConnection.KimaldiKey.KEY_C:
                        break;
                    case DeviceConnection.KimaldiKey.KEY_D:
                        break;
                    case DeviceConnection.KimaldiKey.KEY_ENTER:
                        km.EnterCommand();
                        break;
                    case DeviceConnection.KimaldiKey.KEY_CLEAR:
                        // Clear resets the buffered entry and restores the default LCD text; under
                        // card authentication it also stops key listening.
                        km.ResetInfoListen();
                        km.WriteToLCDDefaultMessage();
                        if (((KeyboardManager)_devicesKeyManagers[d.IdDevice]).AutType == KeyboardManager.AutenticationType.CARTAO)
                        {
                            ((KeyboardManager)_devicesKeyManagers[d.IdDevice]).StopKeysListen();
                        }
                        _readedCardNumber = "0"; // "manda" zero para limpar o cartão de acesso escaneado!!
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Responsavel por verificar senha e cartao de acesso na device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void keyManag_OnResultKeyboard(object sender, KeyboardInfoEventArgs e)
        {
            // Resolves who entered the credentials and always passes the result to
            // ProcessNewMoviment; _id stays -1 when no employee or visitor matches, and that -1 is
            // passed on unchanged.
            int _id = -1;
            CardRequisition cr = new CardRequisition(_acTrack.DataLayer);
            KeyboardManager km = (KeyboardManager)sender;
            // The device is taken from _deviceList by the event's device id; its IP goes into the
            // movement below.
            DeviceConnection d = (DeviceConnection)_deviceList[e.IdDevice];

            if (km.AutType == KeyboardManager.AutenticationType.CARTAO)
            {
                ((KeyboardManager)_devicesKeyManagers[e.IdDevice]).StopKeysListen();
                // Card mode: key listening stops and the employee is looked up by the card number
                // last stored in _readedCardNumber plus the typed password.
                _id = _acTrack.Employees.GetIdEmployee(_readedCardNumber, e.Password);
                if (_id == -1)
                {
                    // When no employee matches, the card is looked up as a visitor card
                    // requisition, and the requisition's visitor number becomes the id only if
                    // that visitor's password matches.
                    cr.GetVisitorCardRequisition(_readedCardNumber, false);
                    if (_acTrack.Visitors.ConfirmVisitorPassword(cr.VisitorNumber, e.Password))
                    {
                        _id = cr.VisitorNumber;
                    }
                }
            }
            else if (km.AutType == KeyboardManager.AutenticationType.MATRICULA)
            {
                // Number mode: the typed user number becomes the id when an employee with that
                // number and password exists, else when a visitor with that number and password is
                // confirmed, so employees win when both match.
                if (_acTrack.Employees.EmployeeExists(e.UserNumber, e.Password))
                {
                    _id = e.UserNumber;
                }
                if (_id == -1)
                {
                    if (_acTrack.Visitors.ConfirmVisitorPassword(e.UserNumber, e.Password))
                    {
                        _id = e.UserNumber;
                    }
                }
            }

            // Any other authentication type leaves _id at -1. The movement uses the device's first
            // door, the current time, the device name from DtDevices and the requisition object
            // cr, which only the card path looks up.
            Doors doorsId = GetFirstDeviceDoor(e.IdDevice);
            ProcessNewMoviment(0, _id, e.IdDevice, d.Ip, DateTime.Now, Devices.GetDeviceName(_acTrack.Devs.DtDevices, e.IdDevice), 1, doorsId, true, cr, new Hashtable(), e.CommonIdDevice, -1, -1, -1, "-1");
        }

        private void _device_OnErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
        }

        /// <summary>
        /// Pass over all enabled inBio, inBioEth and inBioLock devices that opens gate relays
        /// inside their scheduled window and records closing times after it. The try wraps the
        /// whole loop, so an exception on one device ends the pass for the devices after it.
        /// </summary>
        private void _device_OnInbioReaderSchedule(object state)
        {
            try
            {
                foreach (string idDevice in _acTrack.Devs.AllDevices.Keys)
                {
                    DeviceConnection dev = (DeviceConnection)_acTrack.Devs.AllDevices[idDevice];
                    if (!dev.Enable)
                        continue;

                    if (dev.DeviceType == DeviceConnection.DevicesType.inBio || dev.DeviceType == DeviceConnection.DevicesType.inBioEth || dev.DeviceType == DeviceConnection.DevicesType.inBioLock)
                    {
                        // Only the first gate row for the device is used.
                        DataTable dt = _acTrack.Gates.GetGatesDetailsByDevice(dev.IdDevice);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow dr = dt.Rows[0];
                            String openDevId = dr["idDeviceOpen"].ToString();
                            String relOpen = dr["relayOpen"].ToString();
                            int relayOpen = 0;
                            // relayOpen is stored either as one of four fixed identifier strings,
                            // matched here case-insensitively and mapped to relays 1 to 4, or as a
                            // number converted directly; any other text makes Convert.ToInt32
                            // throw and ends the pass.
                            if (relOpen.ToLower() == "aac4f646-cdd6-443a-90b1-f71b2478bdf0")
                            {
                                relayOpen = 1;
                            }
                            else if (relOpen.ToLower() == "7bb77d99-ad72-4984-829f-302519267a11")
                            {
                                relayOpen = 2;
                            }
                            else if (relOpen.ToLower() == "d53a23f4-df46-4612-a5d7-1f12b476f1fc")
                            {
                                relayOpen = 3;
                            }
                            else if (relOpen.ToLower() == "0912054b-3003-4eec-b7e3-999e64527190")
                            {
                                relayOpen = 4;
                            }
                            else
                            {
                                relayOpen = Convert.ToInt32(dr["relayOpen"]);
                            }

                            string closeDevId = dr["idDeviceClose"].ToString();
                            String relClose = dr["relayClose"].ToString();

                            bool openHolidays = Convert.ToBoolean(dr["openHolidays"]);
                            // Missing or unparsable lastOpen and lastClose values fall back to one
                            // day before now instead of failing the row.
                            DateTime lastOpen = DateTime.Now.AddDays(-1);
                            try
                            {
                                lastOpen = Convert.ToDateTime(dr["lastOpen"]);
                            }
                            catch
                            {
                                lastOpen = DateTime.Now.AddDays(-1);
                            }
                            DateTime lastClose = DateTime.Now.AddDays(-1);
                            try
                            {
                                lastClose = Convert.ToDateTime(dr["lastClose"]);
                            }
                            catch
                            {
                                lastClose = DateTime.Now.AddDays(-1);
                            }
                            // openTime is in seconds and is added to lastOpen to tell when the
                            // gate counts as due for closing. Example: opened at 10:00:00 with
                            // openTime 30, it is due after 10:00:30.
                            int openTime = Convert.ToInt32(dr["openTime"]);
                            DateTime startDate = DateTime.Now;
                            DateTime endDate = DateTime.Now;
                            bool hasSchedule = false;
                            // startDate and endDate come back as today's window, hasSchedule tells
                            // whether today is a scheduled day, and the return value tells whether
                            // now is inside the window.
                            bool processSchedule = checkIfNeedToProcessSchedule(dr, out startDate, out endDate, out hasSchedule);
                            bool doWithdraw = true;

                            if (processSchedule)
                            {
                                // Inside the window lastOpen is set to now and access is granted
                                // on the open device's relay with 35 as the last argument, on
                                // every pass and without comparing lastOpen; doWithdraw is cleared
                                // so the last block is skipped.
                                doWithdraw = false;

                                // The open time is written before the relay command, so a
                                // GrantAccess that throws still leaves the gate marked as opened
                                // for the closing checks.
                                _acTrack.Gates.UpdateGatesLastOpen(dr["idGates"].ToString(), DateTime.Now);
                                // The relay device is looked up in _deviceList by the gate's open
                                // device id, which need not be the device being scanned.
                                DeviceConnection device = (DeviceConnection)_deviceList[openDevId];
                                _acTrack.Devs.GrantAccess(openDevId, device, relayOpen, 35);
                            }

                            // On a scheduled day outside the window, lastClose is set to now once
                            // openTime seconds have run since the last opening, the last close was
                            // before today's end time and the gate has not been closed since it
                            // opened. Only the stored time changes; no relay command is sent.
                            if (!processSchedule & hasSchedule)
                            {
                                if (lastOpen.AddSeconds(openTime) < DateTime.Now && lastClose < endDate && lastClose < lastOpen)
                                {
                                    _acTrack.Gates.UpdateGatesLastClose(dr["idGates"].ToString(), DateTime.Now);
                                }
                            }

                            if (doWithdraw)
                            {
                                // Outside the window, with or without a schedule, the same record
                                // is made without the end-time condition. Both checks use the
                                // lastOpen and lastClose values read at the top of the pass.
                                if (lastOpen.AddSeconds(openTime) < DateTime.Now && lastClose < lastOpen)
                                {
                                    _acTrack.Gates.UpdateGatesLastClose(dr["idGates"].ToString(), DateTime.Now);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Errors are logged with an empty message and the exception.
                AccessUtils.AccessUtils.Log.Error("", ee);
            }
        }

        /// <summary>
        /// O Evento que é acionado quando o leitor UHF retorna um novo TAG.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _device_OnUHFReaderSchedule(object sender, UHFReaderSchedule e)
        {
            try
            {

                // Schedule handling for the device that reported a UHF tag; unlike the inBio pass
                // it sends close commands and opens only once per window.
                UpdateDeviceLastCommunication(e.IdDevice);


                // Events from these two device ids stop after the last-communication update, so
                // their gates are never driven here.
                if (e.IdDevice == "eb6ee364-2a31-4285-bc0f-3130361bd346" || e.IdDevice == "156a16be-c65e-4ee0-8d41-ed0d81ece2c2")
                {
                    return;
                }

                DataTable dt = _acTrack.Gates.GetGatesDetailsByDevice(e.IdDevice);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    String openDevId = dr["idDeviceOpen"].ToString();
                    String relOpen = dr["relayOpen"].ToString();
                    int relayOpen = 0;
                    // Same relay mapping as the inBio pass, but the identifier strings are
                    // compared as stored, without lowercasing; relayClose below is mapped the same
                    // way from its own column.
                    if (relOpen == "aac4f646-cdd6-443a-90b1-f71b2478bdf0")
                    {
                        relayOpen = 1;
                    }
                    else if (relOpen == "7bb77d99-ad72-4984-829f-302519267a11")
                    {
                        relayOpen = 2;
                    }
                    else if (relOpen == "d53a23f4-df46-4612-a5d7-1f12b476f1fc")
                    {
                        relayOpen = 3;
                    }
                    else if (relOpen == "0912054b-3003-4eec-b7e3-999e64527190")
                    {
                        relayOpen = 4;
                    }
                    else
                    {
                        relayOpen = Convert.ToInt32(dr["relayOpen"]);
                    }

                    string closeDevId = dr["idDeviceClose"].ToString();
                    String relClose = dr["relayClose"].ToString();
                    int relayClose = 0;
                    if (relClose == "aac4f646-cdd6-443a-90b1-f71b2478bdf0")
                    {
                        relayClose = 1;
                    }
                    else if (relClose == "7bb77d99-ad72-4984-829f-302519267a11")
                    {
                        relayClose = 2;
                    }
                    else if (relClose == "d53a23f4-df46-4612-a5d7-1f12b476f1fc")
                    {
                        relayClose = 3;
                    }
                    else if (relClose == "0912054b-3003-4eec-b7e3-999e64527190")
                    {
                        relayClose = 4;
                    }
                    else
                    {
                        relayClose = Convert.ToInt32(dr["relayClose"]);
                    }
                    bool openHolidays = Convert.ToBoolean(dr["openHolidays"]);
                    DateTime lastOpen = DateTime.Now.AddDays(-1);
                    try
                    {
                        lastOpen = Convert.ToDateTime(dr["lastOpen"]);
                    }
                    catch
                    {
                        lastOpen = DateTime.Now.AddDays(-1);
                    }
                    DateTime lastClose = DateTime.Now.AddDays(-1);
                    try
                    {
                        lastClose = Convert.ToDateTime(dr["lastClose"]);
                    }
                    catch
                    {
                        lastClose = DateTime.Now.AddDays(-1);
                    }
                    int openTime = Convert.ToInt32(dr["openTime"]);

                    DateTime startDate = DateTime.Now;
                    DateTime endDate = DateTime.Now;
                    bool hasSchedule = false;
                    bool processSchedule = checkIfNeedToProcessSchedule(dr, out startDate, out endDate, out hasSchedule);
                    bool doWithdraw = true;

                    if (processSchedule)
                    {
                        doWithdraw = false;
                        // The gate opens only if it was last opened before today's window started
                        // or has been closed since. Example: window 08:00 to 18:00, lastOpen today
                        // at 08:05 and lastClose yesterday, so a tag at 09:00 opens nothing.
                        if (lastOpen < startDate || lastOpen < lastClose)
                        {

                            // lastOpen is written before the relay command, and GrantAccess gets
                            // -1 as its last argument where the inBio pass passes 35.
                            _acTrack.Gates.UpdateGatesLastOpen(dr["idGates"].ToString(), DateTime.Now);
                            DeviceConnection device = (DeviceConnection)_deviceList[openDevId];
                            _acTrack.Devs.GrantAccess(openDevId, device, relayOpen, -1);
                        }
                    }

                    if (!processSchedule & hasSchedule)
                    {
                        // After the window on a scheduled day, the close device's close relay is
                        // fired and lastClose set to now when openTime seconds have passed since
                        // the last open, the last close was before today's end time and the gate
                        // has not been closed since it opened.
                        if (lastOpen.AddSeconds(openTime) < DateTime.Now && lastClose < endDate && lastClose < lastOpen)
                        {

                            _acTrack.Gates.UpdateGatesLastClose(dr["idGates"].ToString(), DateTime.Now);
                            DeviceConnection device = (DeviceConnection)_deviceList[closeDevId];
                            _acTrack.Devs.GrantAccess(closeDevId, device, relayClose, -1);

                        }
                    }

                    if (doWithdraw)
                    {
                        // When the window did not apply, the gate is also closed once openTime has
                        // passed since an opening that has no later close, whatever the schedule.
                        if (lastOpen.AddSeconds(openTime) < DateTime.Now && lastClose < lastOpen)
                        {

                            _acTrack.Gates.UpdateGatesLastClose(dr["idGates"].ToString(), DateTime.Now);
                            DeviceConnection device = (DeviceConnection)_deviceList[closeDevId];
                            _acTrack.Devs.GrantAccess(closeDevId, device, relayClose, -1);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Errors are logged with the exception and not rethrown.
                AccessUtils.AccessUtils.Log.Error("Error process schedule UHF", ee);
            }
        }

        /// <summary>
        /// Imprime a etiqueta de visitantes 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _device_OnKimaldiButtonClick(object sender, CardVerifyKimaldiButtonClickEventArgs e)
        {
            try
            {
                UpdateDeviceLastCommunication(e.IdDevice);

                AccessUtils.AccessUtils.Log.Debug("_device_OnKimaldiButtonClick started ");

                // ButtonClicked holds a code: "1", "10" and "100" choose the printers of buttons
                // 1, 2 and 3, "1000" stores an emergency-key device alert instead of printing, and
                // any other value prints on button 1's printer.
                string buttonClicked = e.ButtonClicked;
                string idDevice = e.IdDevice;

                AccessUtils.AccessUtils.Log.Debug("ButtonClicked:  " + buttonClicked);
                AccessUtils.AccessUtils.Log.Debug("IdDevice:  " + idDevice);

                // Ticket settings come from the device's first ticket configuration row; with no
                // row the click is only logged as an error.
                DataTable dt = this._acTrack.Devs.getDevicesTickets(idDevice);
                if (dt != null && dt.Rows.Count > 0)
                {

                    string printerDriver = dt.Rows[0]["printerDriver"].ToString();
                    // Button 1's printer is the default and is also used for unrecognised codes.
                    string printName = dt.Rows[0]["printerNameButton1"].ToString();
                    if (buttonClicked == "1")
                    {
                        printName = dt.Rows[0]["printerNameButton1"].ToString();
                    }
                    else if (buttonClicked == "10")
                    {
                        printName = dt.Rows[0]["printerNameButton2"].ToString();
                    }
                    else if (buttonClicked == "100")
                    {
                        printName = dt.Rows[0]["printerNameButton3"].ToString();
                    }
                    else if (buttonClicked == "1000")
                    {
                        string deviceName = this._acTrack.Devs.getDeviceName(idDevice);
                        // The alert text carries the device name and the current time and date,
                        // and the handler returns without numbering or printing a ticket.
                        this._acTrack.Devs.InsertDeviceAlert(idDevice, "Foi ativada a chave de emergência no terminal " + deviceName + " às " + DateTime.Now.ToString("HH:mm") + " do dia " + DateTime.Now.ToString("dd-MM-yyyy") + "!", DateTime.Now);
                        return;
                    }
                    string templateLocation = dt.Rows[0]["templateLocation"].ToString();

                    AccessUtils.AccessUtils.Log.Debug("printerDriver:  " + printerDriver);
                    AccessUtils.AccessUtils.Log.Debug("printerName:  " + printName);
                    AccessUtils.AccessUtils.Log.Debug("templateLocation:  " + templateLocation);


                    string barcodeValue = "";
                    bool isAlreadyAUpdate = true;
                    // The next barcode comes from the stored last ticket number: cut to 12
                    // characters, left-padded with zeros to 12, incremented and given a check
                    // digit. Example: stored 5600000000007 is cut to 560000000000, becomes
                    // 560000000001 and then 5600000000014. The cut drops the check digit the
                    // stored 13-digit value carries.
                    DataTable dtPrintTicketsLastNumber = this._acTrack.Visitors.GetVisitorsPrintTicketsLastNumber();
                    if (dtPrintTicketsLastNumber != null && dtPrintTicketsLastNumber.Rows.Count > 0)
                    {
                        barcodeValue = dtPrintTicketsLastNumber.Rows[0]["ticketNumber"].ToString();
                        if (barcodeValue.Length > 12)
                        {
                            barcodeValue = barcodeValue.Substring(0, 12);
                        }
                        // Padding covers stored numbers shorter than 12 digits: 42 becomes
                        // 000000000042 before parsing.
                        while (barcodeValue.Length < 12)
                        {
                            barcodeValue = "0" + barcodeValue;
                        }
                        // The value is parsed as 64-bit because 12-digit numbers exceed the int
                        // range.
                        Int64 barcodeNumber = Convert.ToInt64(barcodeValue);
                        barcodeNumber = barcodeNumber + 1;
                        barcodeValue = barcodeNumber.ToString();
                    }
                    else
                    {
                        // With no stored number the sequence starts at 560000000000, printed with
                        // its check digit as 5600000000007, and the last-number row is inserted
                        // rather than updated at the end.
                        barcodeValue = "560000000000";
                        isAlreadyAUpdate = false;
                    }

                    barcodeValue = this.calculateBarcodeCheckDigit(barcodeValue);
                    AccessUtils.AccessUtils.Log.Debug("barcodeValue:  " + barcodeValue);
                    PrintObject printObject = new PrintObject(0);
                    // The ticket is printed before any record is written, so a print failure goes
                    // to the catch and no visitor or ticket row is stored.
                    printObject.printTicketToTicketing(barcodeValue, printerDriver, printName, templateLocation);

                    // A new visitor number is drawn and a visitor with state 1 is created whose
                    // second argument is the barcode, with the fixed identifier arguments noted
                    // inline; the returned string is logged and stored as the ticket's visitor.
                    int visitorIdToTicket = this._acTrack.Visitors.GetNextVisitorNumber();
                    AccessUtils.AccessUtils.Log.Debug("GetNextVisitorNumber:  " + visitorIdToTicket);
                    const int state = 1;
                    string ret = this._acTrack.Visitors.AddOrUpdateVisitor(visitorIdToTicket,
                                                                    barcodeValue, string.Empty, state.ToString(),
                                                                    "751555e7-8331-42e8-ab82-f13a9ec54684", // VistorAttribute
                                                                    string.Empty, string.Empty, string.Empty,
                                                                    true, true,
                                                                    "4a4ba34f-3395-4544-843c-db227dd9c1fb", // LKVisitangTime
                                                                    true, 0,
                                                                    "8821a767-a260-452e-a11e-eb37b6f33315", // CechingPointStatus
                                                                    "2c795b56-1eb4-4a72-b8b3-e4e489b0c05a", // VisitorCategory
                                                                    0, DateTime.Now.AddYears(-10), string.Empty, string.Empty,
                                                                    string.Empty, string.Empty, string.Empty, string.Empty,
                                                                    string.Empty, string.Empty, string.Empty, string.Empty,
                                                                    DateTime.Now, string.Empty, string.Empty, string.Empty,
                                                                    string.Empty, string.Empty, string.Empty, string.Empty,
                                                                    string.Empty, DateTime.Now, DateTime.Now, DateTime.Now,
                                                                    string.Empty, false, false, false);
                    AccessUtils.AccessUtils.Log.Debug("idVisitor:  " + ret);
                    // The ticket row links the barcode, the device, the visitor id and the current
                    // time.
                    this._acTrack.Visitors.AddVisitorsPrintTickets(barcodeValue, idDevice, ret, DateTime.Now);
                    // The last-number row is updated when one existed and inserted for the first
                    // ticket; the value stored is the full 13-digit barcode.
                    if (isAlreadyAUpdate)
                    {
                        this._acTrack.Visitors.UpdateVisitorsPrintTicketsLastNumber(barcodeValue);
                    }
                    else
                    {
                        this._acTrack.Visitors.AddVisitorsPrintTicketsLastNumber(barcodeValue);
                    }
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Error("There is no device tickets configuration in database for device with id " + idDevice);
                    return;
                }
            }
            catch (Exception ee)
            {
                AccessUtils.AccessUtils.Log.Error("error process button click on kimaldi: " + ee.Message, ee);
            }

        }

        /// <summary>
        /// Calcula o código de barras, segundo o algoritmo do código de barras EAN13
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string calculateBarcodeCheckDigit(string code)
        {
            // Recebe 12 digitos e calcula o digito de controle
            int[] a = new int[12];

            // Only the first 12 characters are read and each must be a digit; even positions keep
            // weight 1 and odd positions get weight 3. Fewer than 12 characters throw, and
            // characters after the twelfth stay in the returned string.
            a[0] = int.Parse(code[0].ToString());
            a[1] = int.Parse(code[1].ToString()) * 3;
            a[2] = int.Parse(code[2].ToString());
            a[3] = int.Parse(code[3].ToString()) * 3;
            a[4] = int.Parse(code[4].ToString());
            a[5] = int.Parse(code[5].ToString()) * 3;
            a[6] = int.Parse(code[6].ToString());
            a[7] = int.Parse(code[7].ToString()) * 3;
            a[8] = int.Parse(code[8].ToString());
            a[9] = int.Parse(code[9].ToString()) * 3;
            a[10] = int.Parse(code[10].ToString());
            a[11] = int.Parse(code[11].ToString()) * 3;

            //soma os itens para chegar ao cálculo e pega o resto da divisão do resultado obtido por 10
            int soma = a[0] + a[1] + a[2] + a[3] + a[4] + a[5] + a[6] + a[7] + a[8] + a[9] + a[10] + a[11];

            // The digit is what brings the weighted sum up to a multiple of 10, with the outer
            // modulo turning 10 into 0. Example: 560000000000 gives 5 + 6×3 = 23, so the digit is
            // 7; a sum of 40 gives 0.
            int digitoVerificador = (10 - (soma % 10)) % 10;
            return code + digitoVerificador.ToString();
        }

        /// <summary>
        /// Retorna se é pra abrir o relé no horário definido de giro
        /// </summary>
        /// <param name="gateRow"></param>
        /// <param name="hasSchedule"></param>
        /// <returns></returns>
        private bool checkIfNeedToProcessSchedule(DataRow gateRow, out DateTime startDate, out DateTime endDate, out bool hasSchedule)
        {
            // Both outputs start at today's midnight, so on a closed day, or when a column fails
            // to convert, startDate equals endDate and the method returns false with hasSchedule
            // false.
            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            hasSchedule = false;
            try
            {

                // Every day flag and every open and close column is converted before the day is
                // chosen, so one bad column on any day turns off the schedule for all days; the
                // exception is only logged.
                bool openMonday = Convert.ToBoolean(gateRow["openMonday"]);
                bool openTuesday = Convert.ToBoolean(gateRow["openTuesday"]);
                bool openWednesday = Convert.ToBoolean(gateRow["openWednesday"]);
                bool openThursday = Convert.ToBoolean(gateRow["openThursday"]);
                bool openFriday = Convert.ToBoolean(gateRow["openFriday"]);
                bool openSaturday = Convert.ToBoolean(gateRow["openSaturday"]);
                bool openSunday = Convert.ToBoolean(gateRow["openSunday"]);

                // Only the time of day of each stored value is used; its date is replaced with
                // today's below.
                DateTime openGateTimeMonday = Convert.ToDateTime(gateRow["openGateTimeMonday"]);
                DateTime closeGateTimeMonday = Convert.ToDateTime(gateRow["closeGateTimeMonday"]);
                DateTime openGateTimeTuesday = Convert.ToDateTime(gateRow["openGateTimeTuesday"]);
                DateTime closeGateTimeTuesday = Convert.ToDateTime(gateRow["closeGateTimeTuesday"]);
                DateTime openGateTimeWednesday = Convert.ToDateTime(gateRow["openGateTimeWednesday"]);
                DateTime closeGateTimeWednesday = Convert.ToDateTime(gateRow["closeGateTimeWednesday"]);
                DateTime openGateTimeThursday = Convert.ToDateTime(gateRow["openGateTimeThursday"]);
                DateTime closeGateTimeThursday = Convert.ToDateTime(gateRow["closeGateTimeThursday"]);
                DateTime openGateTimeFriday = Convert.ToDateTime(gateRow["openGateTimeFriday"]);
                DateTime closeGateTimeFriday = Convert.ToDateTime(gateRow["closeGateTimeFriday"]);
                DateTime openGateTimeSaturday = Convert.ToDateTime(gateRow["openGateTimeSaturday"]);
                DateTime closeGateTimeSaturday = Convert.ToDateTime(gateRow["closeGateTimeSaturday"]);
                DateTime openGateTimeSunday = Convert.ToDateTime(gateRow["openGateTimeSunday"]);
                DateTime closeGateTimeSunday = Convert.ToDateTime(gateRow["closeGateTimeSunday"]);

                // The current day picks its flag and times; when the flag is set, hasSchedule
                // becomes true and the window is today's date with that day's open and close
                // times.
                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        if (openMonday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeMonday.Hour, openGateTimeMonday.Minute, openGateTimeMonday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeMonday.Hour, closeGateTimeMonday.Minute, closeGateTimeMonday.Second);
                        }
                        break;
                    case DayOfWeek.Tuesday:
                        if (openTuesday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeTuesday.Hour, openGateTimeTuesday.Minute, openGateTimeTuesday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeTuesday.Hour, closeGateTimeTuesday.Minute, closeGateTimeTuesday.Second);
                        }
                        break;
                    case DayOfWeek.Wednesday:
                        if (openWednesday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeWednesday.Hour, openGateTimeWednesday.Minute, openGateTimeWednesday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeWednesday.Hour, closeGateTimeWednesday.Minute, closeGateTimeWednesday.Second);
                        }
                        break;
                    case DayOfWeek.Thursday:
                        if (openThursday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeThursday.Hour, openGateTimeThursday.Minute, openGateTimeThursday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeThursday.Hour, closeGateTimeThursday.Minute, closeGateTimeThursday.Second);
                        }
                        break;
                    case DayOfWeek.Friday:
                        if (openFriday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeFriday.Hour, openGateTimeFriday.Minute, openGateTimeFriday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeFriday.Hour, closeGateTimeFriday.Minute, closeGateTimeFriday.Second);
                        }
                        break;
                    case DayOfWeek.Saturday:
                        if (openSaturday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeSaturday.Hour, openGateTimeSaturday.Minute, openGateTimeSaturday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeSaturday.Hour, closeGateTimeSaturday.Minute, closeGateTimeSaturday.Second);
                        }
                        break;
                    case DayOfWeek.Sunday:
                        if (openSunday)
                        {
                            hasSchedule = true;
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        openGateTimeSunday.Hour, openGateTimeSunday.Minute, openGateTimeSunday.Second);
                            endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        closeGateTimeSunday.Hour, closeGateTimeSunday.Minute, closeGateTimeSunday.Second);
                        }
                        break;
                }


            }
            catch (Exception ee)
            {
                AccessUtils.AccessUtils.Log.Error("Error checkIfNeedToProcessSchedule: ", ee);
            }


            // Both bounds are exclusive. Example: Monday 08:00 to 18:00 returns true at 09:30 and
            // false at exactly 18:00; a 22:00 to 06:00 window puts the end before the start and
            // never returns true.
            if (DateTime.Now > startDate && DateTime.Now < endDate)
            {
                return true;
            }
            return false;
        }
    }
    #endregion
}
