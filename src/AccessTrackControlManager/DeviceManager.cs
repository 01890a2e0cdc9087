/*
 * Manages the access-control hardware: it loads device rows, connects each enabled device and
 * wires its events, and it connects the display panels. It also turns people-count readings into
 * zone capacity decisions. The constructor fills the collections first and then runs
 * BuildDeviceList and BuildPanelsList. BuildDeviceList calls RegisterEvents for each device it
 * keeps, and some device types also get a shared timer there. Count events go from
 * _device_OnCountPeopleReceived through ProcessAccessZones and ProcessDeviceCapacity to the relay
 * and LED panel updates. The devices that zone logic and plate handling can drive are the ones
 * held in _deviceList.
 */
using AccessLogic;
using AccessLogic.AccessDevices;
using AccessEntities = AccessLogic.AccessEntities;
using AccessDevices = AccessLogic.AccessDevices;
using DeviceType = AccessLogic.AccessDevices.Devices.DeviceType;
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using DeviceConnections;
using AccessUtils;
using System.Collections.Generic;
using KimaldiKeyboardManager;
using System.Data;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        /// <summary>
        /// One timer shared by the whole manager. RegisterEvents creates it for the first Inbio Pro
        /// or LPR device whose gates have detail rows, and its null checks stop a second timer from
        /// being made.
        /// </summary>
        private System.Threading.Timer timerTagInbioSchedule;
        /// <summary>
        /// Holds one timer per device id for Sti_DH_T5 devices. The id is also passed as the timer
        /// state, so the shared callback can tell which device fired. Dictionary.Add throws if the
        /// same id is registered twice.
        /// </summary>
        private Dictionary<string, System.Threading.Timer> timerPCBoxTV;
        private Dictionary<string, int> dicLastIndex;
        private Hashtable _deviceList;
        /// <summary>
        /// Becomes true once the shared server's OnLogEvent has a handler, so later Suprema, Horus,
        /// Topaz and Anviz devices do not add a second one.
        /// </summary>
        private bool supremaEvent = false;
        private Hashtable _deviceDoors;
        private Hashtable _devicesKeyManagers; // id device / key manager
        private Hashtable _deviceReadedTagManag; // id device / readed tag for timeout
        private AccessTrack _acTrack;
        private string _readedCardNumber;
        private AccessDevices.IN_OUT_SensorsSequence _in_Out_Sequence;
        private Dictionary<string, PanelDeviceConnection.PanelConnection> _panelsList;
        /// <summary>
        /// BuildDeviceList seeds every enabled device with NotDef under its key, and it adds no
        /// entry for a key that is already present.
        /// </summary>
        private Dictionary<string, AccessDevices.Doors.DoorMovType> _currentMovimentDevice;
        private Dictionary<string, Hashtable> _deviceDigitalInputs;

        /// <summary>
        /// Keyed by ADMS port number. A port gets an entry when its push server's event is
        /// subscribed, so devices that share a port cause only one subscription.
        /// </summary>
        private Dictionary<int, bool> admsEvent;
        private DateTime _lastBioMaxLastVisitorProcess;

        /// <summary>
        /// Returns the live Hashtable, not a copy, so callers see and change the same device set
        /// this class uses.
        /// </summary>
        public Hashtable DeviceList
        {
            get { return this._deviceList; }
        }

        /// <summary>
        /// Static, so every DeviceManager instance shares this one value.
        /// </summary>
        public static string readedCard;

        /// <summary>
        /// Takes the AccessTrack that supplies data access, device rows, doors, gates, zones and
        /// parameters for every step in this class.
        /// </summary>
        public DeviceManager(AccessTrack acTrackRef)
        {
            this._acTrack = acTrackRef;
            // These collections must exist before BuildDeviceList and RegisterEvents run, because
            // both write into them while the object is being built.
            this._deviceDigitalInputs = new Dictionary<string, Hashtable>();
            this._deviceList = new Hashtable();
            this._deviceDoors = new Hashtable();
            this._devicesKeyManagers = new Hashtable(); // id device / key manager
            this._deviceReadedTagManag = new Hashtable(); // id device / readed tag for timeout
            this.timerPCBoxTV = new Dictionary<string, System.Threading.Timer>();
            this.dicLastIndex = new Dictionary<string, int>();
            this.admsEvent = new Dictionary<int, bool>();
            this._currentMovimentDevice = new Dictionary<string, Doors.DoorMovType>(); // inbio device e seu sentido atual
            // Starts as "0" rather than null, so code reading it before any card is seen gets a
            // string.
            this._readedCardNumber = "0";
            this.BuildDeviceList();
            this.BuildPanelsList();

            // Carrega informações de sequência de sensores
            this._in_Out_Sequence = new IN_OUT_SensorsSequence(this._acTrack.DataLayer,
                AccessEntities.Moviments.MovDirectionType.NoDirectinControl,
                new ParkingLotSensors(this._acTrack.DataLayer));
        }

        /// <summary>
        /// Builds one PanelConnection per distinct panel id, attaches its connect, disconnect and
        /// error handlers, and connects only the panels that answer a ping.
        /// </summary>
        private void BuildPanelsList()
        {
            // The panel collection is fetched outside the try block, so a failure here propagates
            // out of the constructor instead of being logged.
            ParkingLotsPanelsCollection panelsCollection =
             this._acTrack.ParkingLotsPanels.GetAllParkingLotsPanelsColl();

            this._panelsList = new Dictionary<string, PanelDeviceConnection.PanelConnection>();

            try
            {
                for (int i = 0; i < panelsCollection.Count; i++)
                {
                    // If two rows share a panel id, the first row wins and later ones are ignored,
                    // even when their IP or port differ.
                    if (!this._panelsList.ContainsKey(panelsCollection[i].DisplayPanel.IdPanels))
                    {
                        PanelDeviceConnection.PanelConnection panel = new PanelDeviceConnection.PanelConnection
                            (panelsCollection[i].DisplayPanel.IpAdress, panelsCollection[i].DisplayPanel.Port);
                        this._panelsList.Add(panelsCollection[i].DisplayPanel.IdPanels, panel);
                    }
                }
                // The handlers are attached before the ping. A panel that fails the ping still has
                // its handlers, but ConnectPanel is never called for it.
                foreach (PanelDeviceConnection.PanelConnection c in this._panelsList.Values)
                {
                    c.OnConnect += new PanelDeviceConnection.PanelConnection.OnConnectDelegate(panel_OnConnect);
                    c.OnDisconnect += new PanelDeviceConnection.PanelConnection.OnDisconnectDelegate(panel_OnDisconnect);
                    c.OnError += new PanelDeviceConnection.PanelConnection.OnErrorDelegate(panel_OnError);
                    if (!c.Ping())
                    {
                        AccessUtils.AccessUtils.Log.Warn("Cant pinging panel ip : " + c.IpPanel + "!!");
                        continue;
                    }

                    AccessUtils.AccessUtils.Log.Info("Ping for panel ip : " + c.IpPanel + " success!!");
                    c.ConnectPanel();
                }
            }
            catch (Exception err)
            {
                AccessUtils.AccessUtils.Log.Error("Error building panels List!!!", err);
            }
        }

        /// <summary>
        /// Reloads device rows, skips disabled ones, and sets up each device by type: Kimaldi
        /// controllers, Kimaldi keyboards, or everything else. Then it connects non-ADMS devices
        /// and records their last communication on success.
        /// </summary>
        public void BuildDeviceList()
        {
            AccessUtils.AccessUtils.Log.Debug("BuildDeviceList 1");
            // These per-call flags make sure the Kimaldi UDP event registration and the vendor SDK
            // initialisation each happen at most once per build.
            bool kimaldiControllerCardEventsRegistered = false;
            bool InitSDKCalled = false;
            this._acTrack.Devs.AllDevices = null; // reload the device rows of the database

            // AllDevices was just set to null, so reading its Keys works on freshly loaded rows.
            foreach (string devKey in this._acTrack.Devs.AllDevices.Keys)
            {
                DeviceConnection device
                    = (DeviceConnection)_acTrack.Devs.AllDevices[devKey];

                // A disabled device is skipped before anything else, so it gets no movement entry,
                // no events and no connection attempt.
                if (!device.Enable)
                {
                    AccessUtils.AccessUtils.Log.Info("Device is disabled, ignored connection. id dev : " + devKey);
                    continue;
                }

                AccessDevices.Devices.DeviceType devType
                    = AccessDevices.Devices.GetDeviceType(this._acTrack.Devs.DtDevices, device.IdDevice);

                // Insere para ser acompanhado o ultimo status do device
                try
                {
                    // The ContainsKey guard lets BuildDeviceList run again without Dictionary.Add
                    // throwing for devices it already tracks.
                    if (!this._currentMovimentDevice.ContainsKey(devKey))
                    {
                        AccessUtils.AccessUtils.Log.Info("Adding mov device item for id dev : " + devKey);
                        this._currentMovimentDevice.Add(devKey, AccessDevices.Doors.DoorMovType.NotDef);
                    }
                }
                catch (Exception error)
                {
                    AccessUtils.AccessUtils.Log.Error("Error adding current mov device!", error);
                }

                //Control Card Kimaldi ***********************************************************************************************************************
                if (devType == AccessDevices.Devices.DeviceType.ControlCardKimaldi)
                {
                    if (!device.Enable)
                    {
                        AccessUtils.AccessUtils.Log.Info("DeviceConnection.DevicesType.ControlCardKimaldi disabled  id dev : " + devKey);
                        continue;
                    }

                    // In UDP mode all Kimaldi controllers share one communication channel, so only
                    // the first one registers events, enters _deviceList and opens the Ethernet
                    // connection.
                    if (this._acTrack.DataLayer.KimaldiUdpCommunication == true)
                    {
                        if (kimaldiControllerCardEventsRegistered == false)
                        {
                            RegisterEvents(device, devType);
                            kimaldiControllerCardEventsRegistered = true;

                            this._deviceList.Add(device.IdDevice, device);
                            device.ConnectEthernet();
                        }
                        else
                        {
                            // A later controller in UDP mode is only flagged Connected. It is not
                            // added to _deviceList and gets no handlers of its own.
                            AccessUtils.AccessUtils.Log.Info("Set device connected : " + device.IdDevice);
                            device.Connected = true;
                        }
                    }
                    else
                    {
                        // Without UDP every Kimaldi controller is registered, listed and connected
                        // on its own.
                        RegisterEvents(device, devType);
                        this._deviceList.Add(device.IdDevice, device);
                        device.ConnectEthernet();
                    }

                    //*********************Seta as portas do device ***************
                    AccessUtils.AccessUtils.Log.Debug("Getting device id " + devKey + " doors!");
                    // GetDeviceDoors takes the current door table and returns the one to keep, so
                    // doors from earlier devices are passed along on each call.
                    this._deviceDoors = this._acTrack.Doors.GetDeviceDoors(this._deviceDoors, devKey);

                    #region DEBUG Door List
                    // Debug only: logs each device's doors, with each entry being a Hashtable of
                    // Doors keyed by an int.
                    foreach (string deviceDoor in this._deviceDoors.Keys)
                    {
                        Hashtable doorList = (Hashtable)this._deviceDoors[deviceDoor];
                        foreach (int key in doorList.Keys)
                        {
                            Doors door = (Doors)doorList[key];
                            AccessUtils.AccessUtils.Log.Debug("door for id Device : " + deviceDoor
                                + " doorType : " + door.DoorTypeName + " idDoorType : " + door.IdDoor);
                        }
                    }
                }
                    #endregion
                //Control Card Kimaldi_______________________________________________________________________________________________________________
                else if (devType == AccessDevices.Devices.DeviceType.KimaldiKeyboard)
                {
                    #region KimaldiKeyboard
                    //*********************Seta as portas do device ***************
                    this._deviceDoors = this._acTrack.Doors.GetDeviceDoors(this._deviceDoors, device.IdDevice);

                    // Guards against the field having been cleared elsewhere before a manager is
                    // stored.
                    if (this._devicesKeyManagers == null)
                    {
                        this._devicesKeyManagers = new Hashtable();
                    }

                    // Only one KeyboardManager is created per device id, so a repeat build keeps
                    // the existing manager and its handler.
                    if (!this._devicesKeyManagers.ContainsKey(device.IdDevice))
                    {
                        KeyboardManager keyManag
                                = new KeyboardManager(device, this._acTrack.Devs.GetAutenticationType(device.IdDevice));

                        keyManag.OnResultKeyboard
                            += new OnResultKeyboardEventHandler(keyManag_OnResultKeyboard);

                        // Card-only devices are not put into key listening. Any other
                        // authentication type starts listening right away.
                        if (this._acTrack.Devs.GetAutenticationType(device.IdDevice)
                                != KeyboardManager.AutenticationType.CardOnly)
                        {
                            keyManag.StartKeysListen();
                        }

                        this._devicesKeyManagers.Add(device.IdDevice, keyManag);
                    }
                    // Hashtable.Add throws if the id is already listed, so a device id is expected
                    // only once per list.
                    this._deviceList.Add(device.IdDevice, device);
                    RegisterEvents(device, devType);
                    #endregion
                }
                else
                {
                    #region Outros devices

                    // Every other type, including ADMS devices, is listed and then handed to
                    // RegisterEvents, which branches on type.
                    this._deviceList.Add(device.IdDevice, device);
                    RegisterEvents(device, devType);

                    #endregion
                }
                // ADMS devices skip this block because they are reached through their push server,
                // not connected here.
                if (device.Enable && !device.IsAdms)
                {
                    if (device.DeviceType == DeviceConnection.DevicesType.HorusFMini || device.DeviceType == DeviceConnection.DevicesType.HorusFMicro ||
                        device.DeviceType == DeviceConnection.DevicesType.HorusFMiniPlus || device.DeviceType == DeviceConnection.DevicesType.HorusFMicroPlus ||
                        device.DeviceType == DeviceConnection.DevicesType.TopazD || device.DeviceType == DeviceConnection.DevicesType.TopazT ||
                        device.DeviceType == DeviceConnection.DevicesType.TopazR || device.DeviceType == DeviceConnection.DevicesType.AnvizA350Duo ||
                        device.DeviceType == DeviceConnection.DevicesType.AnvizA350DuoSL ||
                        device.DeviceType == DeviceConnection.DevicesType.AnvizA535TD) // Verifica se é algum device que utilize the SDK do fabricante
                    {
                        // The vendor SDK is initialised through the first matching device only,
                        // and the call is made before any of them connects.
                        if (!InitSDKCalled)  // inicializar SDK do fabricante
                        {
                            device.InitSDK();
                            InitSDKCalled = true;
                        }
                    }

                    // Barriers are driven over a COM port and start real-time reads as soon as
                    // they connect.
                    if (devType == AccessDevices.Devices.DeviceType.Barrier)
                    {
                        device.ConnectCOM();
                        device.StartRealTimeReads();
                    }
                    else
                    {
                        // Kimaldi controllers are left out because their connection was already
                        // opened, or marked as connected, in the branch above.
                        if (devType != AccessDevices.Devices.DeviceType.ControlCardKimaldi)
                        {
                            // After the Ethernet connection the device clock and time zone are
                            // set. Only Inbio260Pro devices also start real-time reads here.
                            device.ConnectEthernet();

                            //SETA DATA E HORA ATUAL E FUSO HORÁRIO
                            device.SetDeviceTime(device.DeviceTimeZone);

                            // Inicializa captura de dados em tempo real
                            if (device.DeviceType == DeviceConnection.DevicesType.Inbio260Pro)
                            {
                                device.StartRealTimeReads();
                            }
                        }
                    }

                    // A failed connection is only logged with the device's last error, and the
                    // loop goes on to the next device.
                    if (!device.Connected)
                    {
                        AccessUtils.AccessUtils.Log.Error("Cannot connect to device : " + device.Name
                                                    + "!" + device.LastErrorString);
                    }
                    else
                    {
                        this.UpdateDeviceLastCommunication(device.IdDevice);
                    }
                }
            }
        }
        #region Events to Devices

        /// <summary>
        /// Subscribes this manager's handlers to a device's events based on its type. ADMS devices
        /// are handled per push-server port, and some types also start shared or per-device timers.
        /// </summary>
        private void RegisterEvents(DeviceConnection _device, AccessDevices.Devices.DeviceType devType)
        {
            AccessUtils.AccessUtils.Log.Debug("Going to register events for device : " + _device.Name +
                                                " devtype : " + _device.DeviceType);


            if (_device.IsAdms)
            {
                // A device with no push server gets nothing, and a port that already has an entry
                // is not subscribed again.
                if (_device._pushServer != null && !admsEvent.ContainsKey(_device.Port))
                {
                    admsEvent.Add(_device.Port, true);
                    _device._pushServer.OnPushEvent += new PushServer.PushEventHandler(_device_OnPushEvent);
                }
            }
            else
            {
                DataTable dtDeviceControl;
                switch (devType)
                {
                    // Barrier and HikVision devices get connection handlers plus inline tag
                    // handlers. The inline handlers only refresh the last communication time and
                    // log the tags.
                    case DeviceType.Barrier:
                    case DeviceType.HikVision:
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);

                        if (this._deviceReadedTagManag == null)
                        {
                            this._deviceReadedTagManag = new Hashtable();
                        }

                        // Anonymous delegates are not kept anywhere, so they cannot be removed
                        // later with -=.
                        _device.onReceiveNewActiveTag += delegate(object o, ActiveTagReceivedEventArgs e)
                        {
                            AccessUtils.AccessUtils.Log.Debug("-- Test onReceiveNewActiveTag -- Tag: " + e.Number);
                        };

                        _device.onReceiveNewCumulativeListActiveTag += delegate(object o, ActiveTagCumulativeListReceivedEventArgs e)
                        {
                            this.UpdateDeviceLastCommunication(e.IdDevice);

                            foreach (DictionaryEntry c in e.CumulativeList)
                            {
                                AccessUtils.AccessUtils.Log.Debug("-- Test onReceiveNewCumulativeListActiveTag -- Tag: " + c.Key);
                            }

                        };
                        _device.onReceiveUpdatesMembersCumulativeListActiveTag += delegate(object o, ActiveCumulativeListUpdateRecievedEventArgs e)
                        {
                            this.UpdateDeviceLastCommunication(e.IdDevice);
                            foreach (DictionaryEntry c in e.UpdateMemberscumulativeList)
                            {
                                AccessUtils.AccessUtils.Log.Debug("-- Test onReceiveUpdatesMembersCumulativeListActiveTag -- Tag: " + c.Key);
                            }
                        };


                        break;

                    case DeviceType.ControlCardKimaldi:
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnVerifyCardKimaldi += new CardVerifyKimaldiEventHandler(_device_OnCardVerifyKimaldi);
                        _device.OnKimaldiButtonClick += new CardVerifyKimaldiButtonClickEventHandler(_device_OnKimaldiButtonClick);

                        //Change Car Mode Event
                        if (AccessDevices.Devices.IsParkingLotControler(this._acTrack.Devs.DtDevices, _device.IdDevice))
                        {
                            // The digital input handler is attached only when the device row marks
                            // it as a parking lot controller.
                            _device.OnKimaldiDigitalInput += new KimaldiOnDigitalInputEventHandler(_device_OnKimaldiDigitalInput);
                        }

                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        break;

                    case DeviceType.KimaldiKeyboard:
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnVerifyCardKimaldi += new CardVerifyKimaldiEventHandler(_device_OnCardVerifyKimaldi);
                        _device.OnKimaldiKey += new KimaldiOnKeyEventHandler(_device_OnKimaldiKey);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        break;

                    // These Inbio models also report door status changes. The Pro models below do
                    // not, and get the Inbio event trigger instead.
                    case DeviceType.Inbio160:
                    case DeviceType.Inbio460:
                    case DeviceType.Inbio460Plus:
                    case DeviceType.Inbio160Plus:
                    case DeviceType.Inbio5:
                    case DeviceType.Inbio260:

                        _device.OnDoorStatusChanged += new DoorStatusHandler(_device_DoorStatusHandler);
                        _device.OnVerifyUser += new UserVerifyEventHandler(_device_OnVerifyUser);
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        break;

                    case DeviceType.Inbio260Pro:
                    case DeviceType.Inbio460Pro:
                        _device.OnVerifyUser += new UserVerifyEventHandler(_device_OnVerifyUser);
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        _device.OnInbioEventTrigger += new InbioEventTriggerHandler(_device_OnInbioEventTrigger);

                        // The timer is created at most once for the manager, and only if this
                        // device's gates return detail rows. It fires first after 5 seconds and
                        // then every 30 seconds.
                        if (this.timerTagInbioSchedule == null)
                        {
                            DataTable dtGatesDetails = this._acTrack.Gates.GetGatesDetailsByDevice(_device.IdDevice);
                            if (dtGatesDetails != null && dtGatesDetails.Rows.Count > 0)
                            {
                                // Inicializa thread para envio dos horários dos leitores
                                TimerCallback timerCallback = new TimerCallback(_device_OnInbioReaderSchedule);
                                timerTagInbioSchedule = new System.Threading.Timer(timerCallback, null, 5000, 30000);
                            }
                        }
                        break;
                    // Rfid7000 gets only tag and schedule handlers, with no connect or disconnect
                    // handlers.
                    case DeviceType.Rfid7000:

                        _device.OnTagUHFReceived += new TagUHFReceivedHandler(_device_OnTagUHFReceived);
                        _device.OnUHFReaderSchedule += new UHFReaderScheduleHandler(_device_OnUHFReaderSchedule);
                        break;

                    case DeviceType.SUPREMA:
                    case DeviceType.HorusFMini:
                    case DeviceType.HorusFMicro:
                    case DeviceType.HorusFMiniPlus:
                    case DeviceType.HorusFMicroPlus:
                    case DeviceType.TopazD:
                    case DeviceType.TopazR:
                    case DeviceType.TopazT:
                    case DeviceType.AnvizA350Duo:
                    case DeviceType.AnvizA350DuoSL:
                    case DeviceType.AnvizA535TD:
                        // The shared server's log event is subscribed only once, for the first of
                        // these devices that has a non-null server. Each device still gets its own
                        // verify and connection handlers.
                        if (!supremaEvent && _device._supremaServer != null)
                        {
                            _device._supremaServer.OnLogEvent += new SupremaServer.LogEventHandler(_device_OnLogEvent);
                            supremaEvent = true;
                        }

                        _device.OnVerifyUser += new UserVerifyEventHandler(_device_OnVerifyUser);
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        break;

                    case DeviceType.UrmetIn:
                        _device.OnVerifyUser += new UserVerifyEventHandler(_device_OnVerifyUser);
                        break;

                    case DeviceType.AnvizA500:
                        _device.OnVerifyUserAnviz += new UserVerifyAnvizEventHandler(_device_OnVerifyUserAnviz);
                        break;

                    // Subscribes this device's Virdi server log event. This case has no guard of
                    // its own.
                    case DeviceType.VirdiSmartLight:
                        _device._virdiServer.OnLogEvent += new VirdiServer.LogEventHandler(_device_OnLogEventVirdi);
                        break;

                    case DeviceType.LprHikVision:
                    case DeviceType.LprDahua:
                        _device.OnLprPlateReceived += new LprPlateReceivedHandler(_device_OnLprPlateReceived);
                        _device.OnCountPeopleReceived += new CountPeopleReceivedHandler(_device_OnCountPeopleReceived);

                        // LPR devices use the same timer field as the Inbio Pro case, so whichever
                        // type is registered first creates it.
                        if (this.timerTagInbioSchedule == null)
                        {
                            DataTable dtGatesDetails = this._acTrack.Gates.GetGatesDetailsByDevice(_device.IdDevice);
                            if (dtGatesDetails != null && dtGatesDetails.Rows.Count > 0)
                            {
                                // Inicializa thread para envio dos horários dos leitores
                                TimerCallback timerCallback = new TimerCallback(_device_OnInbioReaderSchedule);
                                timerTagInbioSchedule = new System.Threading.Timer(timerCallback, null, 5000, 30000);
                            }
                        }
                        break;

                    case DeviceType.Sti_DH_T5:
                        // The timer period comes from the device row in seconds. For example, 10
                        // becomes 10000 ms, and the first tick comes after 5 seconds.
                        dtDeviceControl = this._acTrack.Devs.GetDevicesById(_device.IdDevice);
                        if (dtDeviceControl != null && dtDeviceControl.Rows.Count > 0)
                        {
                            // Inicializa thread para envio da caixa de TV e play list dinamico
                            TimerCallback timerCallback;

                            timerCallback = new TimerCallback(_device_OnPCBoxTV);

                            timerPCBoxTV.Add(_device.IdDevice,
                                new System.Threading.Timer(timerCallback, _device.IdDevice,
                                5000,
                                Convert.ToInt32(dtDeviceControl.Rows[0]["secondsLinesSwitchTemplateDynamic"]) * 1000));
                        }
                        break;

                    // Entry_GW03 deliberately registers no handlers.
                    case DeviceType.Entry_GW03:
                        break;

                    // TD350 only reports people counts.
                    case DeviceType.TD350:
                        _device.OnCountPeopleReceived += new CountPeopleReceivedHandler(_device_OnCountPeopleReceived);
                        break;

                    // Any other type gets user verification and the connection handlers.
                    default:
                        _device.OnVerifyUser += new UserVerifyEventHandler(_device_OnVerifyUser);
                        _device.OnErrorConnectingDevice += new ConnectDeviceEventHandler(_device_OnErrorConnectingDevice);
                        _device.OnConnect += new ConnectDevice(_device_OnConnect);
                        _device.OnDisconnect += new DisconnectDevice(_device_OnDisconnect);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a plate from an LPR camera. It resolves the device by IP, runs the shared plate
        /// processing, and opens a relay if that processing names a device and relay.
        /// </summary>
        private void _device_OnLprPlateReceived(object sender, LprPlateReceived e)
        {
            AccessUtils.AccessUtils.Log.Debug(string.Format("_device_OnLprPlateReceived:  ip: {0}, name: {1}, plate: {2}, file: {3} ",
                e.Ip, e.DeviceName, e.Plate, e.FileName));

            // The comparison ignores case, so "no plate" is dropped as well.
            if (e.Plate.ToUpper() == "NO PLATE")
            {
                AccessUtils.AccessUtils.Log.Debug(string.Format("No plate received, ignore"));                
            }
            else
            {
                string idDevice = e.IdDevice;

                // A device row found by the event's IP replaces the id carried in the event. If no
                // row matches, the event id is kept.
                DataTable dtDevices = _acTrack.Devs.GetDevicesByIp(e.Ip);
                if (dtDevices != null && dtDevices.Rows.Count > 0)
                {                 
                    idDevice = dtDevices.Rows[0]["idDevices"].ToString();                    
                }

                string idSentDevice = "";
                Int32 sRelayN;
                // ProccessPlate reports through its out values which device and relay to pulse.
                Shared.ProccessPlate(this._acTrack.DataLayer.ClientId, idDevice, e.FileName, e.Plate,
                                                this._acTrack.Devs,
                                                this._acTrack.Gates,
                                                null, null,
                                                this._acTrack.Param,
                                                null,
                                                this._acTrack.VisitorMoviments, null,
                                                out idSentDevice, out sRelayN,
                                                this._acTrack.DataLayer);

                // Access is granted only when neither out value is -1. The device object comes
                // from _deviceList and is null if that id was never listed.
                if (idSentDevice != "-1" && sRelayN != -1)
                {
                    DeviceConnection device = (DeviceConnection)this._deviceList[idSentDevice];
                    this._acTrack.Devs.GrantAccess(idSentDevice, device, sRelayN, -1);
                }
            }
        }

        /// <summary>
        /// Stores a people-count reading, recomputes hourly totals for one device type, and runs
        /// capacity control for the device's first access zone. Any exception is logged and
        /// swallowed.
        /// </summary>
        private void _device_OnCountPeopleReceived(object sender, CountPeopleReceived e)
        {
            AccessUtils.AccessUtils.Log.Debug(string.Format("_device_OnCountPeopleReceived:  ip: {0}, name: {1}, string: {2} ",
                e.Ip, e.DeviceName, e.Str));

            try
            {
                string idDevice = e.IdDevice;
                // This fixed type identifier is the fallback used when no device row matches the
                // IP. Otherwise the row's type column replaces it.
                string deviceTypeNumberEntriesExits = "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2";

                DataTable dtDevices = _acTrack.Devs.GetDevicesByIp(e.Ip);

                if (dtDevices != null && dtDevices.Rows.Count > 0)
                {
                    idDevice = dtDevices.Rows[0]["idDevices"].ToString();
                    deviceTypeNumberEntriesExits = dtDevices.Rows[0]["type"].ToString();
                }

                // The last communication time is refreshed before storing, so the device counts as
                // alive even if storing later fails.
                UpdateDeviceLastCommunication(idDevice);

                // Here we add CountPeopleRegister
                _acTrack.Devs.AddCountPeople(idDevice, e.NumberEntries, e.NumberExits, e.Type);

                // The hourly recount runs only when the device type equals this second fixed
                // identifier.
                if (deviceTypeNumberEntriesExits == "784a4bb1-4c4b-43e6-8207-e575c8643e58")
                {
                    UpdateDahuaDeviceCounts(idDevice, e);
                }

                // Only the first zone row is used, even when the device belongs to several zones.
                DataTable dtAccessZones = _acTrack.Zones.getAccessZonesByDevice(idDevice);
                if (dtAccessZones != null && dtAccessZones.Rows.Count > 0)
                {
                    ProcessAccessZones(dtAccessZones.Rows[0], idDevice, e);
                }
            }
            catch (Exception err)
            {
                AccessUtils.AccessUtils.Log.Error("Error process CountPeople", err);
            }
        }

        /// <summary>
        /// Turns the device's running totals into per-hour figures. For example, at 14:35 the
        /// current window is 14:00:00–14:59:59 and the previous one is 13:00:00–13:59:59. The
        /// previous hour's stored values are subtracted from the new readings.
        /// </summary>
        private void UpdateDahuaDeviceCounts(string idDevices, CountPeopleReceived e)
        {
            DateTime currentTime = DateTime.Now;
            DateTime startLastHour = currentTime.Date.AddHours(currentTime.Hour);
            DateTime currLastHour = startLastHour.AddHours(1).AddSeconds(-1);

            DataTable dtLastHour = _acTrack.Devs.GetCountPeople(idDevices,
                startLastHour.AddHours(-1), currLastHour.AddHours(-1), "");

            // With entries at 120 and 100 stored for the previous hour, this gives 20.
            int totalNumberEntries = GetNumberOfEntriesExits(dtLastHour, e.NumberEntries, "entryValue");
            int totalNumberExits = GetNumberOfEntriesExits(dtLastHour, e.NumberExits, "exitValue");

            // A row already stored for this hour is updated in place. Otherwise a new row of type
            // 1 is added, so there is one row per hour.
            DataTable dtType1 = _acTrack.Devs.GetCountPeopleType(idDevices, startLastHour, currLastHour);
            if (dtType1 != null && dtType1.Rows.Count > 0)
            {
                _acTrack.Devs.UpdateCountPeopleCount(dtType1.Rows[0]["idCountPeople"].ToString(),
                    totalNumberEntries, totalNumberExits);
            }
            else
            {
                _acTrack.Devs.AddCountPeople(idDevices, totalNumberEntries, totalNumberExits, 1);
            }
        }

        /// <summary>
        /// Returns currentCount minus the first row's value in the column, never less than zero.
        /// For example, 120 - 100 gives 20, 90 - 100 gives 0, and no rows gives currentCount.
        /// </summary>
        private int GetNumberOfEntriesExits(DataTable dtLastHour, int currentCount, string column)
        {
            int numberValue = 0;

            if (dtLastHour != null && dtLastHour.Rows.Count > 0)
            {
                numberValue = Convert.ToInt32(dtLastHour.Rows[0][column]);
            }

            var totalNumberOfEntriesExits = currentCount - numberValue;
            if (totalNumberOfEntriesExits < 0)
                return 0;
            else
                return totalNumberOfEntriesExits;
        }

        /// <summary>
        /// Reads the zone's capacity and relay settings and runs capacity control only while the
        /// zone's time zone is active.
        /// </summary>
        private void ProcessAccessZones(DataRow zoneRow, string idDevices, CountPeopleReceived e)
        {
            int maxCapacity = Convert.ToInt32(zoneRow["maxCapacity"]);
            string idAccessZones = zoneRow["idAccessZones"].ToString();
            string idTimeZones = zoneRow["idTimeZones"].ToString();

            // When CheckIfInsideTimezone returns false, nothing happens: no capacity log, no relay
            // change and no panel update.
            bool isTimeZoneToControl = CheckIfInsideTimezone(idTimeZones, true);

            if (isTimeZoneToControl)
            {
                string idDevicesRelayControl = zoneRow["idDevicesRelayControl"].ToString();
                string idDevicesRelayControl2 = zoneRow["idDevicesRelayControl2"].ToString();
                int relayNumber = Convert.ToInt32(zoneRow["relayNumber"]);
                int relayNumber2 = Convert.ToInt32(zoneRow["relayNumber2"]);
                bool inverse = Convert.ToBoolean(zoneRow["inverse"]);
                bool inverse2 = Convert.ToBoolean(zoneRow["inverse2"]);
                int lastOpenCloseStatus = Convert.ToInt32(zoneRow["lastOpenCloseStatus"]);
                bool ignoreAutomaticClose = Convert.ToBoolean(zoneRow["ignoreAutomaticClose"]);

                // The Hashtable indexer returns null for an id not in _deviceList. Later steps
                // test for that null before pulsing a relay.
                DeviceConnection deviceRelayControl = (DeviceConnection)_deviceList[idDevicesRelayControl];

                // Control runs only with a positive capacity, a relay device id that is set and is
                // not this fixed identifier, and a relay number above zero.
                if (maxCapacity > 0 && !string.IsNullOrEmpty(idDevicesRelayControl) &&
                    idDevicesRelayControl != "1b427d1e-48e0-43b4-b960-30020af78eaa" && relayNumber > 0)
                {
                    ProcessDeviceCapacity(idAccessZones, idDevices, maxCapacity, idDevicesRelayControl, relayNumber,
                                        lastOpenCloseStatus, ignoreAutomaticClose, deviceRelayControl, idDevicesRelayControl2,
                                        relayNumber2, inverse, inverse2);
                }
            }
        }

        /// <summary>
        /// Sums the current occupancy over all of the zone's devices, logs it against capacity,
        /// then updates the relays and LED panels.
        /// </summary>
        private void ProcessDeviceCapacity(string idAccessZones, string idDevices, int maxCapacity,
            string idDevicesRelayControl, int relayNumber, int lastOpenCloseStatus,
            bool ignoreAutomaticClose, DeviceConnection objDevice, string idDevicesRelayControl2,
            int relayNumber2, bool inverse, bool inverse2)
        {
            DataTable dtAccessZonesDevice = _acTrack.Zones.GetAllAccessZonesDevices(idAccessZones);

            // A zone with no devices produces no log, relay or panel change.
            if (dtAccessZonesDevice == null || dtAccessZonesDevice.Rows.Count == 0)
                return;

            #region Get list of String to device to Query in CountPeopleRegister

            System.Text.StringBuilder listOfDevicesSensors = new System.Text.StringBuilder();
            List<DataTable> ledPanelMessages = new List<DataTable>();
            // Builds a comma-separated list of single-quoted ids, such as "'a', 'b'". The same
            // pass gathers the message tables of devices whose type is the LED panel identifier.
            foreach (DataRow row in dtAccessZonesDevice.Rows)
            {
                if (listOfDevicesSensors.Length > 0)
                {
                    listOfDevicesSensors.Append(", ");
                }
                listOfDevicesSensors.Append(string.Format("'{0}'", row["idDevices"]));

                // Monta lista de leds painéis para ser atualizado com o espaco disponivel com base no no tipo de device da Zona
                if (row["type"].ToString() == "784a4bb1-4c4b-43e6-8207-e575c8643e55")  // Led Panelo Device type
                {
                    ledPanelMessages.Add(_acTrack.Devs.GetDevicesLedPanelMessages(row["idDevices"].ToString()));
                }
            }

            #endregion

            string listDevicesSensors = listOfDevicesSensors.ToString();

            // Metodo para pegar a ultima hora de registro...
            int registerCapacity = GetNumberRegister(listDevicesSensors);
            string zeroPaddingCapacity = registerCapacity.ToString().PadLeft(4, '0');
            bool isToOpen = registerCapacity >= maxCapacity;

            // Every reading is logged with the open flag as 1 or 0, whether or not the relays
            // change.
            _acTrack.Devs.AddAccessZonesCapacityLog(idAccessZones, isToOpen ? 1 : 0, registerCapacity, maxCapacity);

            // The relays are updated before the panels, and both use the same isToOpen value and
            // count.
            UpdateRelayStatus(isToOpen, idAccessZones, idDevicesRelayControl, relayNumber, lastOpenCloseStatus,
                         ignoreAutomaticClose, objDevice, idDevicesRelayControl2, relayNumber2, inverse, inverse2);
            UpdateLedPanels(isToOpen, zeroPaddingCapacity, ledPanelMessages);
        }

        /// <summary>
        /// Adds entries minus exits across the latest register rows of the listed devices. For
        /// example, rows (30,10) and (5,12) give 20 - 7 = 13.
        /// </summary>
        private int GetNumberRegister(string listIdDevices)
        {
            int registerCapacity = 0;

            // is stream in to be inverted in sense of disponibility count
            DataTable dtLast = _acTrack.Devs.GetLastCountPeopleRegisterByDevices(listIdDevices);
            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                foreach (DataRow row in dtLast.Rows)
                {
                    // An empty entry or exit value counts as 0 instead of failing the conversion.
                    int inValue = row["entryValue"].ToString() != "" ? Convert.ToInt32(row["entryValue"]) : 0;
                    int outValue = row["exitValue"].ToString() != "" ? Convert.ToInt32(row["exitValue"]) : 0;
                    registerCapacity += inValue - outValue;
                }
            }

            // A net negative total, with more exits than entries, is reported as 0.
            return registerCapacity < 0 ? 0 : registerCapacity;
        }

        /// <summary>
        /// Acts on the relay only when the zone's stored status changes, then persists the new
        /// status. In ignoreAutomaticClose mode it also drives the relays through CheckOpenStatus.
        /// </summary>
        private void UpdateRelayStatus(bool isToOpen, string idAccessZones, string idDevicesRelayControl, int relayNumber,
            int lastOpenCloseStatus, bool ignoreAutomaticClose, DeviceConnection objDevice,
            string idDevicesRelayControl2, int relayNumber2, bool inverse, bool inverse2)
        {
            // The stored status is 1 for open and 0 for closed. A reading that matches it does
            // nothing here, so repeated readings do not pulse the relay again.
            if (isToOpen && lastOpenCloseStatus != 1)
            {
                AccessUtils.AccessUtils.Log.Debug("Access granted to visitor");
                if (objDevice != null && !ignoreAutomaticClose)
                {
                    _acTrack.Devs.GrantAccess(idDevicesRelayControl, objDevice, relayNumber, -1);
                }
                // The status is saved even when no pulse was sent, because objDevice was null or
                // ignoreAutomaticClose was set.
                _acTrack.Zones.UpdateAccessZoneLastOpenCloseStatus(idAccessZones, 1);
            }
            else if (!isToOpen && lastOpenCloseStatus != 0)
            {
                AccessUtils.AccessUtils.Log.Debug("Access granted to visitor");
                if (objDevice != null && !ignoreAutomaticClose)
                {
                    _acTrack.Devs.GrantAccess(idDevicesRelayControl, objDevice, relayNumber, -1);
                }
                // Saving 0 here keeps the stored status in step with the new state.
                _acTrack.Zones.UpdateAccessZoneLastOpenCloseStatus(idAccessZones, 0);
            }

            // In this mode, CheckOpenStatus receives the relay, device, open flag and inverse
            // setting on every reading, not only when the status changes.
            if (ignoreAutomaticClose)
            {
                CheckOpenStatus(relayNumber, objDevice, isToOpen, inverse);

                // The second relay is used only when its id is set, is not the fixed placeholder
                // identifier, and is in _deviceList, so the cast never receives a missing device.
                if (!string.IsNullOrEmpty(idDevicesRelayControl2) &&
                    idDevicesRelayControl2 != "1b427d1e-48e0-43b4-b960-30020af78eaa" &&
                    this._deviceList.ContainsKey(idDevicesRelayControl2))
                {
                    CheckOpenStatus(relayNumber2, (DeviceConnection)_deviceList[idDevicesRelayControl2],
                                                isToOpen, inverse2);
                }
            }
        }

        #endregion
    }
}
