/*
 * Manages the live device connections held in _deviceList and pushes configuration to them.
 * UnregisterEvents detaches, for each device type, the handlers and timers that the rest of
 * DeviceManager attaches. The other public methods connect, disconnect, set the clock, clear logs,
 * grant access and push time-zone schedules, returning either Portuguese status text or flags.
 * Devices in ADMS mode are mostly skipped or answered at once, and their log clearing is queued as
 * database commands instead. Each schedule write brackets its device call between
 * EnableDevice(false) and EnableDevice(true). The methods share the single _acTrack.AccessTimeZone
 * object, which LoadAccessTimeZone reloads in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AccessLogic.AccessDevices;
using DeviceConnections;
using System.Data;
using AccessUtils;
using AccessLogic;
using AccessLogic.AccessEntities;
using log4net;
using log4net.Config;
using SupremaServer;
using System.Data.SqlClient;
using log4net.Appender;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Linq;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {

        /// <summary>
        /// Walks every connection in _deviceList and removes the handlers and timers that match its
        /// transport and device type, so that later events from these objects no longer reach
        /// DeviceManager.
        /// </summary>
        public void UnregisterEvents()
        {
            foreach (DeviceConnection dev in _deviceList.Values)
            {
                // ADMS devices are served by a push server instead of a direct connection, so only
                // that server's service and push handler are torn down here.
                if (dev.IsAdms)
                {
                    if (dev._pushServer != null)
                    {
                        // admsEvent is keyed by port. The first ADMS device found on a port stops
                        // the service and removes the key, and any later device on the same port
                        // skips this block.
                        if (admsEvent.ContainsKey(dev.Port))
                        {
                            dev._pushServer.stopService();
                            admsEvent.Remove(dev.Port);
                            dev._pushServer.OnPushEvent -= new PushServer.PushEventHandler(_device_OnPushEvent);
                        }

                    }
                }
                else
                {
                    // The try sits inside the loop, so an exception for one device is logged and
                    // the walk goes on to the next device.
                    try
                    {
                        // Each case removes the handlers that belong to its own device family.
                        // SERIES_500_95 and SERIES_500 share one branch.
                        switch (dev.DeviceType)
                        {
                            //Series 500
                            case DeviceConnection.DevicesType.SERIES_500_95:
                            case DeviceConnection.DevicesType.SERIES_500:

                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                dev.onReceiveNewActiveTag -= new ActiveTagReceivedEventHandler((o, e) => AccessUtils.AccessUtils.Log.Debug(@"-- Test onReceiveNewActiveTag -- Tag: " + e.Number));
                                dev.onReceiveNewCumulativeListActiveTag -= new ActiveTagCumulativeListReceivedEventHandler((o, e) => { });
                                dev.onReceiveUpdatesMembersCumulativeListActiveTag -= new ActiveCumulativeListUpdateRecievedEventHandler((o, e) => { });
                                break;

                            //Kimaldi
                            case DeviceConnection.DevicesType.KIMALDI:

                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnVerifyCardKimaldi -= new CardVerifyKimaldiEventHandler(_device_OnCardVerifyKimaldi);
                                dev.OnKimaldiButtonClick -= new CardVerifyKimaldiButtonClickEventHandler(_device_OnKimaldiButtonClick);

                                // The digital input handler is removed only for devices that the
                                // device table marks as parking lot controllers, matching the
                                // condition under which such a handler would be present.
                                if (Devices.IsParkingLotControler(_acTrack.Devs.DtDevices, dev.IdDevice))
                                {
                                    dev.OnKimaldiDigitalInput -= new KimaldiOnDigitalInputEventHandler(_device_OnKimaldiDigitalInput);
                                }


                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                break;

                            //Keyboard Kimaldi
                            case DeviceConnection.DevicesType.KIMALDI_KEYBOARD_T9:
                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnVerifyCardKimaldi -= new CardVerifyKimaldiEventHandler(_device_OnCardVerifyKimaldi);
                                dev.OnKimaldiKey -= new KimaldiOnKeyEventHandler(_device_OnKimaldiKey);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                break;

                            //Anviz
                            case DeviceConnection.DevicesType.OC_SERIES:
                            case DeviceConnection.DevicesType.W_SERIES:
                            case DeviceConnection.DevicesType.J_SERIES:
                            case DeviceConnection.DevicesType.SERIES_800C:
                            case DeviceConnection.DevicesType.WIEGAND:
                            case DeviceConnection.DevicesType.W100B:
                                dev.OnDoorStatusChanged -= new DoorStatusHandler(_device_DoorStatusHandler);
                                dev.OnVerifyUser -= new UserVerifyEventHandler(_device_OnVerifyUser);
                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                break;

                            //INNER
                            case DeviceConnection.DevicesType.INNER_BIO260_PLAFORM:
                            case DeviceConnection.DevicesType.INNER_UF:
                                dev.OnVerifyUser -= new UserVerifyEventHandler(_device_OnVerifyUser);
                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                dev.OnInbioEventTrigger -= new InbioEventTriggerHandler(_device_OnInbioEventTrigger);
                                // timerTagInbioSchedule is a single field shared by all devices of
                                // these types and of the ANVIZ_CX2_PRO group below. Whichever
                                // device reaches this first disposes it, and setting it to null
                                // keeps later devices from disposing it again.
                                if (timerTagInbioSchedule != null)
                                {
                                    timerTagInbioSchedule.Dispose();
                                    timerTagInbioSchedule = null;
                                }
                                break;

                            //RonView
                            case DeviceConnection.DevicesType.RONVIEW:
                                dev.OnTagUHFReceived -= new TagUHFReceivedHandler(_device_OnTagUHFReceived);
                                dev.OnUHFReaderSchedule -= new UHFReaderScheduleHandler(_device_OnUHFReaderSchedule);
                                break;


                            //Suprema
                            case DeviceConnection.DevicesType.XPASS:
                            case DeviceConnection.DevicesType.BIOENTRY:
                            case DeviceConnection.DevicesType.BIOSTATION:
                            case DeviceConnection.DevicesType.BIOLITE:
                            case DeviceConnection.DevicesType.BIOENTRY_W2:
                            case DeviceConnection.DevicesType.XSTATION:
                            case DeviceConnection.DevicesType.BIOSTATION_L2:
                            case DeviceConnection.DevicesType.BIOLITE_L1:
                            case DeviceConnection.DevicesType.BIOSTATION_2:
                            case DeviceConnection.DevicesType.BIOSTATION_A2:
                                // supremaEvent gates the removal of the log handler from a
                                // per-device server. Once it is set true, later devices in this
                                // group, in this call and any later call, skip the detach until
                                // other code resets the flag.
                                if (!supremaEvent)
                                {
                                    if (dev._supremaServer != null)
                                    {
                                        dev._supremaServer.OnLogEvent -= new SupremaServer.LogEventHandler(_device_OnLogEvent);
                                        supremaEvent = true;
                                    }
                                }

                                dev.OnVerifyUser -= new UserVerifyEventHandler(_device_OnVerifyUser);
                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                break;

                            case DeviceConnection.DevicesType.X938:
                                dev.OnVerifyUser -= new UserVerifyEventHandler(_device_OnVerifyUser);
                                break;

                            case DeviceConnection.DevicesType.ANVIZ_M2:
                                dev.OnVerifyUserAnviz -= new UserVerifyAnvizEventHandler(_device_OnVerifyUserAnviz);
                                break;

                            // VIRDI
                            case DeviceConnection.DevicesType.VIRDI:
                                {
                                    // This reads dev._virdiServer with no null check, so a null
                                    // server throws and is caught by the outer catch, which logs
                                    // it.
                                    dev._virdiServer.OnLogEvent -= new VirdiServer.LogEventHandler(_device_OnLogEventVirdi);
                                }
                                break;

                            case DeviceConnection.DevicesType.ANVIZ_CX2_PRO:
                            case DeviceConnection.DevicesType.ANVIZ_FACIAL_SQ1:
                                dev.OnLprPlateReceived -= new LprPlateReceivedHandler(_device_OnLprPlateReceived);
                                dev.OnCountPeopleReceived -= new CountPeopleReceivedHandler(_device_OnCountPeopleReceived);
                                if (timerTagInbioSchedule != null)
                                {
                                    timerTagInbioSchedule.Dispose();
                                    timerTagInbioSchedule = null;
                                }
                                break;


                            case DeviceConnection.DevicesType.PCBOX_TV:
                                // The timer is looked up by device id. A missing entry throws into
                                // the catch below, which logs the error and moves on to the next
                                // device.
                                timerPCBoxTV[dev.IdDevice].Dispose();
                                timerPCBoxTV[dev.IdDevice] = null;
                                break;

                            // Any type not listed above gets the generic set of verify, error,
                            // connect and disconnect handlers removed.
                            default:
                                dev.OnVerifyUser -= new UserVerifyEventHandler(_device_OnVerifyUser);
                                dev.OnErrorConnectingDevice -= new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                                dev.OnConnect -= new DeviceConnections.ConnectDevice(_device_OnConnect);
                                dev.OnDisconnect -= new DeviceConnections.DisconnectDevice(_device_OnDisconnect);
                                break;
                        }
                    }
                    catch (Exception e) { AccessUtils.AccessUtils.Log.Error("UnregisterEvents: " + e.Message, e); }
                }
            }

        }

        /// <summary>
        /// Returns a Portuguese status message in every case rather than throwing: ADMS mode,
        /// already connected, connection error, success, device data unavailable, or device not in
        /// the list.
        /// </summary>
        public string ConnectDevice(string idDevice, bool sendMessage)
        {
            if (_deviceList.ContainsKey(idDevice))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[idDevice];
                // ADMS devices never open a direct connection, so the method reports that mode and
                // stops.
                if (dev.IsAdms)
                {
                    return "Terminal em modo ADMS";
                }


                if (dev != null)
                {


                    if (!dev.Connected)
                    {
                        bool ret = false;

                        // The test is for SERIES_500 exactly. SERIES_500_95 and every other type
                        // take the Ethernet path, after InitSDK has prepared the device's SDK.
                        if (dev.DeviceType != DeviceConnection.DevicesType.SERIES_500)
                        {
                            dev.InitSDK();
                            ret = dev.ConnectEthernet();
                        }
                        else
                        {
                            // A SERIES_500 connects over a serial port, and real-time reads are
                            // started only when that connection succeeds.
                            ret = dev.ConnectCOM();

                            if (ret)
                            {
                                dev.StartRealTimeReads();
                            }
                        }


                        // The last-communication time is recorded only for a successful
                        // connection.
                        if (!ret)
                        {
                            return "Erro na conexão ao terminal";
                        }
                        else
                        {
                            UpdateDeviceLastCommunication(idDevice);
                            return "Terminal conectado com sucesso";
                        }
                    }
                    else
                    {
                        return "Terminal já se encontra conectado";
                    }
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Error("Device Manager - > Error Connecting Device id : " + idDevice);
                    return "Não foi possível carregar as informações do terminal";
                }

            }
            else
            {
                AccessUtils.AccessUtils.Log.Warn("TCP connect device -> _deviceList dont contain idDevice : " + idDevice);
                return "O terminal não foi encontrado na listagem";
            }
        }

        /// <summary>
        /// Set _accesTime.  Special for devices Inner Control Unit.
        /// </summary>
        public void SetAccessTime(string idDevice, DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            // Passes three start and stop pairs straight to the connected device. A device that is
            // absent or disconnected only produces a logged error, because the method returns
            // nothing.
            DeviceConnection dev = (DeviceConnection)_deviceList[idDevice];

            if (dev != null && dev.Connected)
            {
                UpdateDeviceLastCommunication(idDevice);
                dev.SetAccessPeriodOfTime(startTime1, stopTime1, startTime2, stopTime2, startTime3, stopTime3);
            }
            else
            {
                AccessUtils.AccessUtils.Log.Error("Device Manager - > Error Setting access time for device id : " + idDevice);
            }
        }

        /// <summary>
        /// Returns true at once for ADMS devices. Otherwise it returns the device's own result of
        /// setting its clock with its configured DeviceTimeZone, or false when the device is not
        /// connected.
        /// </summary>
        public bool SetDeviceTime(string idDevice)
        {
            bool oret = false;
            DeviceConnection dev = (DeviceConnection)_deviceList[idDevice];

            if (dev != null && dev.IsAdms)
            {
                return true;
            }

            if (dev != null && dev.Connected)
            {
                UpdateDeviceLastCommunication(idDevice);
                oret = dev.SetDeviceTime(dev.DeviceTimeZone);
            }
            else
            {
                AccessUtils.AccessUtils.Log.Error("Device Manager - > Error Setting the device time in device : " + idDevice);
            }

            return oret;
        }

        /// <summary>
        /// Returns true when the log was cleared or queued. On false, message holds the Portuguese
        /// reason. message starts as an empty string so that every path assigns the out parameter.
        /// </summary>
        public bool DelLog(string idDevice, out string message)
        {
            message = "";
            bool isOk = false;
          
            DeviceConnection dev = (DeviceConnection)_deviceList[idDevice];

            if (dev != null && dev.Connected)
            {
                // The ADMS branch is reached only when the device also reports Connected. It
                // queues two commands in the auxiliary table, import first and delete second, and
                // returns true without talking to the device.
                if (dev.IsAdms)
                {
                    //Bug #14079: Deve fazer apagar os movimentos no Terminal J
                    _acTrack.Param.AllAuxTab.CreateCommand(dev.IdDevice, "e14d30a5-ec57-4c23-b450-ffffbb0a9078", "False", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Importar movimentos");
                    _acTrack.Param.AllAuxTab.CreateCommand(dev.IdDevice, "9ade2240-66c5-470b-8f2d-3683878151fd", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Eliminar movimentos");
                    return true;
                }
                UpdateDeviceLastCommunication(idDevice);
                // Both date arguments are DateTime.Now, and the first argument is false. The
                // result is passed back as the method's return value.
                isOk = dev.ClearLog(false, DateTime.Now, DateTime.Now);

                if (!isOk)
                {
                    message = "Erro ao eliminar movimentos";
                }
            }
            else
            {
                AccessUtils.AccessUtils.Log.Error("Device Manager - > Error deleting the log in device : " + idDevice);
                message = "O terminal não se encontra conectado";
            }

            return isOk;
        }

        /// <summary>
        /// Function used to set timezone entities to timezone device.
        /// </summary>
        public bool SetSchedule(string idDevice, string idTimezone)
        {
            // bRet starts true, so a device that is not time-zone capable, or is disabled, gives
            // true. Only an enabled device that is disconnected, or a failed SetTZInfo, gives
            // false.
            bool bRet = true;
            AccessTimeZone timezone = _acTrack.AccessTimeZone;
            timezone.LoadAccessTimeZone(idTimezone);
            // The schedules are converted into a Hashtable and later handed whole to SetTZInfo,
            // together with the time zone's number.
            Hashtable hSchedules = timezone.ConvertSchedulesCollection();

            // The device comes from _acTrack.Devs.AllDevices, not _deviceList, so this works with
            // the device registry held by _acTrack.
            DeviceConnection dev = (DeviceConnection)_acTrack.Devs.AllDevices[idDevice];



            if (_acTrack.Devs.IsTimeZoneDevice(dev))
            {
                if (dev.Enable && !dev.Connected)
                {
                    bRet = false;
                }

                if (dev.Enable && dev.Connected)
                {
                    UpdateDeviceLastCommunication(idDevice);


                    // This condition is true only for the nine INNER models listed and for
                    // INNER_A240. Only those types get InitSDK called before the time-zone write.
                    if (!(
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_PRO) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_LITE) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_PRO_S4) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_LITE_S4) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_LITE) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_PRO) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX240) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_S4) &&
                        (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_PRO_S4)) ||
                        (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INNER_A240)
                        )
                    {
                        dev.InitSDK();
                    }

                    // The device is disabled for the write and enabled again afterwards, whether
                    // SetTZInfo succeeds or fails.
                    dev.EnableDevice(false);

                    if (!dev.SetTZInfo(timezone.NumberTimeZones, hSchedules))
                    {
                        bRet = false;
                    }
                    else
                    {
                        // The time zone is recorded as associated with the device only after the
                        // device accepts the schedules.
                        _acTrack.Devs.AssociateDeviceTimeZone(dev.IdDevice, timezone.IdTimeZones);
                    }
                    dev.EnableDevice(true);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Pushes one employee's schedule to one device. It returns true when the device is
        /// missing, not time-zone capable, disabled or not connected, and false only when the
        /// device rejects the write.
        /// </summary>
        private bool SetUserScheduleInDevice(string idTimezone, string idEmployee, string idDevice)
        {
            ArrayList arrTimezones = new ArrayList();
            bool bRet = true;

            if (_acTrack.Devs.AllDevices.ContainsKey(idDevice))
            {
                DeviceConnection dev = (DeviceConnection)_acTrack.Devs.AllDevices[idDevice];

                if (_acTrack.Devs.IsTimeZoneDevice(dev))
                {
                    if (dev.Enable)
                    {
                        arrTimezones.Clear();
                        // A restricting time zone configured for the device takes priority over
                        // the requested one. The values "0" and "-1" mean there is none, and then
                        // idTimezone is used.
                        string idFirstDeviceTimeZone = _acTrack.DeviceRestrictTimezone.GetFirstDeviceRestrictTimezone(dev.IdDevice);
                        if (idFirstDeviceTimeZone != "0" && idFirstDeviceTimeZone != "-1")
                        {
                            arrTimezones.Add(idFirstDeviceTimeZone);
                        }
                        else
                        {
                            arrTimezones.Add(idTimezone);
                        }
                        // The chosen id is loaded into the shared AccessTimeZone, and slot 0 is
                        // overwritten with its NumberTimeZones. After this, arrTimezones holds one
                        // int rather than an id string.
                        _acTrack.AccessTimeZone.LoadAccessTimeZone((string)arrTimezones[0]);
                        arrTimezones[0] = _acTrack.AccessTimeZone.NumberTimeZones;

                        // This is the same test as in SetSchedule: InitSDK runs only for the nine
                        // listed INNER models and INNER_A240, and it runs before the connection
                        // check.
                        if (!((dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_PRO) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_LITE) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_PRO_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_LITE_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_LITE) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_PRO) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX240) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_PRO_S4)) ||
                            (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INNER_A240))
                        {
                            dev.InitSDK();
                        }

                        if (dev.Connected)
                        {
                            dev.EnableDevice(false);

                            // Employee data is read from the first row of the result. privilege is
                            // always 0 here.
                            DataTable dtSelectedEmployee = _acTrack.Employees.GetEmployee(idEmployee, false);
                            int number = Convert.ToInt32(dtSelectedEmployee.Rows[0]["number"]);
                            string name = dtSelectedEmployee.Rows[0]["name"].ToString();
                            string password = dtSelectedEmployee.Rows[0]["password"].ToString();
                            int privilege = 0;
                            uint rfCardNumber = 0;
                            int customID = 0;
                            bool enable = Convert.ToBoolean(dtSelectedEmployee.Rows[0]["enable"]);
                            bool hasAccess = Convert.ToBoolean(dtSelectedEmployee.Rows[0]["hasAccess"]);



                            // This is true for the ten INNER types listed, including INNER_A240,
                            // and for ANVIZ_M2. Those devices receive the full user record through
                            // SetCompleteUserInfo. Any other time-zone device receives only the
                            // time-zone list through SetUserTZ.
                            if (!(dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_PRO &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_LITE &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_PRO_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_LITE_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_LITE &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_PRO &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX240 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_PRO_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A240)
                                ||
                                dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ANVIZ_M2)
                            {

                                string strRFCardNumber = "";
                                // A card is sent only when HasEmployeeActiveCard reports it
                                // active. Otherwise the string stays empty and the numeric card
                                // and custom ID stay 0.
                                DataTable dtCard = _acTrack.Cards.GetEmployeeRFID_Card(idEmployee, true);

                                if (dtCard != null && dtCard.Rows.Count > 0)
                                {
                                    bool cardActivationState = AccessUtils.AccessUtils.HasEmployeeActiveCard(dtCard);
                                    if (cardActivationState)
                                    {
                                        strRFCardNumber = dtCard.Rows[0]["number"].ToString();
                                        // customID is converted before the card number. If only
                                        // the card number fails to convert, customID keeps its new
                                        // value, strRFCardNumber is already set, and rfCardNumber
                                        // stays 0.
                                        try
                                        {
                                            customID = Convert.ToInt32(dtCard.Rows[0]["customID"]);
                                            rfCardNumber = Convert.ToUInt32(dtCard.Rows[0]["number"]);
                                        }
                                        catch (Exception ex)
                                        {
                                            AccessUtils.AccessUtils.Log.Error("Error convert number to UInt, ignore conversion", ex);
                                        }
                                    }
                                }

                                DataTable dtFingerPrint = _acTrack.FingerPrints.GetEmployeeFingerPrint(idEmployee);
                                if (dtFingerPrint == null)
                                {
                                    dtFingerPrint = new DataTable();
                                }

                                // A null fingerprint result is replaced by an empty table before
                                // filtering, so the filter always receives a table. Its count and
                                // bytes go to the device as a pair.
                                ArrayList tmpldatas = _acTrack.FingerPrints.GetFilteredFingerPrintsList(dtFingerPrint, dev.DeviceType, idEmployee);

                                // A password that is not a valid integer, including an empty one,
                                // is swallowed by the bare catch and sent as -1.
                                int passworddata = -1;
                                try
                                {
                                    passworddata = Convert.ToInt32(password);
                                }
                                catch { }
                                // flag is 768, the value 256 plus 512, and it is passed unchanged
                                // to FingerprintsToBytes.
                                int flag = 256 + 512;


                                // A time-zone number of 1 is sent as 255. Any other number goes
                                // through as is, so 1 becomes 255 and 3 stays 3.
                                int timezone1 = (int)arrTimezones[0];
                                if (timezone1 == 1)
                                {
                                    timezone1 = 255;
                                }

                                DataTable dtFace = _acTrack.Faces.GetEmployeeFace(idEmployee);
                                if (dtFace == null)
                                {
                                    dtFace = new DataTable();
                                }

                                // ANVIZ_M2 is the only type that gets the card as a string and the
                                // face table. Every other type gets the numeric card and an empty
                                // byte array instead.
                                if (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ANVIZ_M2)
                                {
                                    bRet = dev.SetCompleteUserInfo(number, name, passworddata, hasAccess, privilege, strRFCardNumber, tmpldatas.Count, FingerprintsToBytes(tmpldatas, flag), customID, timezone1, dtFace);
                                }
                                else
                                {
                                    bRet = dev.SetCompleteUserInfo(number, name, passworddata, hasAccess, privilege, rfCardNumber, tmpldatas.Count, FingerprintsToBytes(tmpldatas, flag), customID, timezone1, new byte[0]);
                                }

                                }
                            else
                            {

                                // Devices outside the full-record group receive only the employee
                                // number and the time-zone list.
                                bRet = dev.SetUserTZ(number, arrTimezones);
                            }

                            // The device is enabled again whichever branch wrote the user, unless
                            // an exception left the method before this line.
                            dev.EnableDevice(true);
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Applies a schedule for one employee to every time-zone-capable device in AllDevices. It
        /// returns the ids of devices that rejected the write. Devices that are disabled, not
        /// time-zone capable or not connected are not added, because bRes stays true for them.
        /// </summary>
        public List<string> SetUserSchedule(string idTimezone, string idEmployee)
        {
            List<string> idDevicesNotSet = new List<string>();
            ArrayList arrTimezones = new ArrayList();
            AccessTimeZone timezone = _acTrack.AccessTimeZone;
            // The requested time zone is loaded once here. Both branches below rely on the shared
            // object holding it when each device is handled.
            timezone.LoadAccessTimeZone(idTimezone);

            foreach (string idDevice in _acTrack.Devs.AllDevices.Keys)
            {
                bool bRes = true;
                DeviceConnection dev = (DeviceConnection)_acTrack.Devs.AllDevices[idDevice];

                if (_acTrack.Devs.IsTimeZoneDevice(dev))
                {
                    if (dev.Enable)
                    {
                        arrTimezones.Clear();
                        // As in SetUserScheduleInDevice, a device's restricting time zone
                        // overrides the requested one unless the id is "0" or "-1".
                        string idFirstDeviceTimeZone = _acTrack.DeviceRestrictTimezone.GetFirstDeviceRestrictTimezone(dev.IdDevice);
                        if (idFirstDeviceTimeZone != "0" && idFirstDeviceTimeZone != "-1")
                        {
                            // The restricting zone is loaded only to read its number. Reloading
                            // the requested id right after restores the shared object before the
                            // next device is handled.
                            timezone.LoadAccessTimeZone(idFirstDeviceTimeZone);
                            arrTimezones.Add(timezone.NumberTimeZones);
                            timezone.LoadAccessTimeZone(idTimezone); // os terminais seguintes recebem o horário pedido
                        }
                        else
                        {
                            // INNER_UF receives four entries: three consecutive indexes starting
                            // at NumberTimeZones*3-2, then 1. For NumberTimeZones 2 this gives 4,
                            // 5, 6, 1, and for 1 it gives 1, 2, 3, 1. INNER_UF is not in the
                            // full-record group, so this list reaches SetUserTZ.
                            if (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INNER_UF)
                            {
                                int baseIndex = (timezone.NumberTimeZones * 3) - 2;
                                arrTimezones.Add(baseIndex);
                                arrTimezones.Add(baseIndex + 1);
                                arrTimezones.Add(baseIndex + 2);
                                arrTimezones.Add(1);
                            }
                            else
                            {
                                arrTimezones.Add(timezone.NumberTimeZones);
                            }
                        }

                        // As in the other schedule methods, InitSDK runs only for the nine listed
                        // INNER models and INNER_A240, and it runs before the connection check.
                        if (!((dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_PRO) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_LITE) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_PRO_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_LITE_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_LITE) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_PRO) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX240) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_S4) &&
                            (dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_PRO_S4))
                            ||
                                (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INNER_A240))
                        {
                            dev.InitSDK();
                        }

                        // Unlike SetUserScheduleInDevice, this method records the
                        // last-communication time before writing.
                        if (dev.Connected)
                        {
                            UpdateDeviceLastCommunication(dev.IdDevice);
                            dev.EnableDevice(false);


                            DataTable dtSelectedEmployee = _acTrack.Employees.GetEmployee(idEmployee, false);
                            int number = Convert.ToInt32(dtSelectedEmployee.Rows[0]["number"]);
                            string name = dtSelectedEmployee.Rows[0]["name"].ToString();
                            string password = dtSelectedEmployee.Rows[0]["password"].ToString();
                            int privilege = 0;
                            uint rfCardNumber = 0;
                            int customID = 0;
                            bool enable = Convert.ToBoolean(dtSelectedEmployee.Rows[0]["enable"]);
                            bool hasAccess = Convert.ToBoolean(dtSelectedEmployee.Rows[0]["hasAccess"]);

                            // Here too, the ten INNER types and ANVIZ_M2 receive the full user
                            // record, and every other type, INNER_UF included, receives SetUserTZ.
                            if (!(dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_PRO &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_LITE &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_PRO_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A260_LITE_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_LITE &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX2_PRO &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_CX240 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_VF260_PRO_S4 &&
                                dev.TimeTrackDeviceType != DeviceConnection.TimeTrackDevicesType.INNER_A240) ||
                                dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ANVIZ_M2)
                            {

                                string strRFCardNumber = "";
                                DataTable dtCard = _acTrack.Cards.GetEmployeeRFID_Card(idEmployee, true);

                                if (dtCard != null && dtCard.Rows.Count > 0)
                                {
                                    bool cardActivationState = AccessUtils.AccessUtils.HasEmployeeActiveCard(dtCard);
                                    if (cardActivationState)
                                    {
                                        strRFCardNumber = dtCard.Rows[0]["number"].ToString();
                                        try
                                        {
                                            customID = Convert.ToInt32(dtCard.Rows[0]["customID"]);
                                            rfCardNumber = Convert.ToUInt32(dtCard.Rows[0]["number"]);
                                        }
                                        catch (Exception ex)
                                        {
                                            AccessUtils.AccessUtils.Log.Error("Error convert number to UInt, ignore conversion", ex);
                                        }
                                    }
                                }

                                DataTable dtFingerPrint = _acTrack.FingerPrints.GetEmployeeFingerPrint(idEmployee);
                                if (dtFingerPrint == null)
                                {
                                    dtFingerPrint = new DataTable();
                                }

                                ArrayList tmpldatas = _acTrack.FingerPrints.GetFilteredFingerPrintsList(dtFingerPrint, dev.DeviceType, idEmployee);

                                int passworddata = -1;
                                try
                                {
                                    passworddata = Convert.ToInt32(password);
                                }
                                catch { }
                                int flag = 256 + 512;



                            // Slot 0 holds the time-zone number, and it is sent as 255 when it
                            // equals 1, the same mapping as in SetUserScheduleInDevice.
                            int timezone1 = (int)arrTimezones[0];


                            if (timezone1 == 1)
                                {
                                    timezone1 = 255;
                            }





                            DataTable dtFace = _acTrack.Faces.GetEmployeeFace(idEmployee);
                                if (dtFace == null)
                                {
                                    dtFace = new DataTable();
                                }

                                // ANVIZ_M2 receives the string card and the face table. The other
                                // full-record types receive the numeric card and an empty byte
                                // array.
                                if (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ANVIZ_M2)
                                {
                                    bRes = dev.SetCompleteUserInfo(number, name, passworddata, hasAccess, privilege, strRFCardNumber, tmpldatas.Count, FingerprintsToBytes(tmpldatas, flag), customID, timezone1, dtFace);
                                }
                                else
                                {
                                    bRes = dev.SetCompleteUserInfo(number, name, passworddata, hasAccess, privilege, rfCardNumber, tmpldatas.Count, FingerprintsToBytes(tmpldatas, flag), customID, timezone1, new byte[0]);
                                }

                            }
                            else
                            {
                                
                                // For INNER_UF this sends the four-entry list built above, unless
                                // a restricting time zone replaced it with a single entry.
                                bRes = dev.SetUserTZ(number, arrTimezones);
                               
                            }

                            dev.EnableDevice(true);
                        }
                    }
                }
                // A device is reported only when its write returns false. Skipped devices keep the
                // initial true.
                if (!bRes)
                {
                    idDevicesNotSet.Add(idDevice);
                }
            }

            return idDevicesNotSet;
        }

        /// <summary>
        /// Returns true for ADMS devices and when Disconnect itself succeeds. Every other path
        /// returns false with a Portuguese reason in message, or the exception text when Disconnect
        /// throws.
        /// </summary>
        public bool DisconnectDevice(string idDevice, out string message)
        {
            message = "";
            if (_deviceList.ContainsKey(idDevice))
            {
                DeviceConnection conn = (DeviceConnection)_deviceList[idDevice];
                // ADMS devices hold no direct connection, so there is nothing to close, and the
                // method reports success.
                if (conn.IsAdms)
                {
                    message = "O terminal está em modo ADMS";
                    return true; // como nunca conecta nada a fazer ...
                }

                if (conn != null && conn.Connected)
                {
                    UpdateDeviceLastCommunication(idDevice);

                    // Only a thrown exception reaches the catch. A false from Disconnect is
                    // returned as is, with message left empty.
                    try
                    {
                        return conn.Disconnect();
                    }
                    catch (Exception e)
                    {
                        AccessUtils.AccessUtils.Log.Error("DisconnectDevice " + idDevice, e);
                        message = e.Message;
                    }
                }
                else
                {
                    message = "O terminal não se encontra conectado";
                }
            }
            else
            {
                AccessUtils.AccessUtils.Log.Warn("TCP disconnect device ->  _deviceList dont contain idDevice : " + idDevice);
                message = "O terminal não foi encontrado na listagem";
            }

            return false;
        }

        /// <summary>
        /// Opens the relay given by relayNumber through _acTrack.Devs.GrantAccess, passing -1 as
        /// its last argument. ADMS devices return true without any action.
        /// </summary>
        public bool GrantAccessDevice(string idDevice, int relayNumber)
        {
            try
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[idDevice];
                if (dev.IsAdms)
                {
                    return true; // como nunca outras coisas a fazer ...
                }

                // A disconnected device of any type gets one Ethernet connection attempt. The
                // access is granted only if Connected is true afterwards.
                if (!dev.Connected)
                {
                    dev.ConnectEthernet();
                }
                if (dev.Connected)
                {
                    UpdateDeviceLastCommunication(idDevice);

                    return _acTrack.Devs.GrantAccess(idDevice, dev, relayNumber, -1);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one raised while looking up or casting the device, is
                // logged here, and the method returns false.
                AccessUtils.AccessUtils.Log.Error("Error GrantAccessDevice!!!!", ex);
            }

            return false;
        }
    }
}
