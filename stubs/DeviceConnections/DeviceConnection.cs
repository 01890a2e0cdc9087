// Stand-in for the DeviceConnections library: the access terminals (ZKTeco, InBio, Suprema, Virdi, Anviz,
// Kimaldi, UHF readers, LPR cameras, people counters, LED panels) and their vendor SDKs. One plain class for
// every device type, talking one text line at a time to whatever listens at the device's Ip:Port (README).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceConnections
{
    public class DeviceConnection
    {
        public enum DevicesType
        {
            ANVIZ_CX2_PRO,
            ANVIZ_FACIAL_SQ1,
            ANVIZ_M2,
            Access_Time,
            Anviz,
            AnvizA350Duo,
            AnvizA350DuoSL,
            AnvizA535TD,
            BIOENTRY,
            BIOENTRY_W2,
            BIOLITE,
            BIOLITE_L1,
            BIOMETRICREADER,
            BIOMETRICREADER2,
            BIOSTATION,
            BIOSTATION_2,
            BIOSTATION_A2,
            BIOSTATION_L2,
            C3,
            ControlCardKimaldi,
            DigitalPersona,
            DigitalPersona_Strict,
            Duo_Px500,
            FRA206F,
            HorusFMicro,
            HorusFMicroPlus,
            HorusFMini,
            HorusFMiniPlus,
            INBIO160PRO,
            INBIO160PROE,
            INBIO160S,
            INBIO160S2,
            INBIO2600,
            INBIO260PRO,
            INBIO260PROE,
            INBIO260S2,
            INBIO460ECP,
            INBIO460PRO,
            INBIO460PROE,
            INBIO460S,
            INBIO460S2,
            INBIO460S2ECP,
            INBIO460SECP,
            INBIO462S2,
            INBIO4800,
            INBIO835CM,
            INNER_BIO260_PLAFORM,
            INNER_UF,
            InBioCard,
            InBioWithCard,
            Inbio,
            Inbio160,
            Inbio260,
            Inbio260Pro,
            Inbio4,
            Inbio460,
            Inbio460Panel,
            Inbio4Panel,
            Inbio5,
            Inbio_Workstation,
            J_SERIES,
            KIMALDI,
            KIMALDI_KEYBOARD_T9,
            KimaldiKeyboard,
            KingOfClocks,
            LPR,
            LPR2,
            Mb20,
            Mx8Face,
            NPR6000S,
            NPR6K,
            Network,
            NetworkV8,
            OC_SERIES,
            PCBOX_TV,
            READER,
            RONVIEW,
            SERIES_500,
            SERIES_500_95,
            SERIES_800C,
            SIC_260,
            SUPREMA,
            Suprema,
            Suprema_Access,
            Suprema_BioEntryW2,
            Suprema_Biolite,
            Suprema_Biominiplus,
            Suprema_BiostationA2,
            Suprema_BiostationAE,
            Suprema_BiostationL2,
            Suprema_BiostationL2B,
            Suprema_Faceid,
            Suprema_Faceid2,
            Suprema_XPass,
            TA100,
            TopazD,
            TopazR,
            TopazT,
            UHFREADER200,
            UHFREADER292,
            UHFREADER300,
            UHFREADERONLY,
            UHFREADERONLY2,
            UniNFC_All_In_One,
            UniNFC_Mini,
            VIRDI,
            Virdi,
            W100B,
            WIEGAND,
            W_SERIES,
            X938,
            XPASS,
            XSTATION,
            bioPOS,
            iCLock260,
            iCLock680,
            iCLock880,
            iCLockProximity,
            inBio,
            inBioC3,
            inBioC3T,
            inBioEth,
            inBioLock
        }

        public enum TimeTrackDevicesType
        {
            None,
            ANVIZ_M2,
            Access_Time,
            AdmsSuprema,
            AdmsVirdi,
            DigitalPersona,
            DigitalPersona_Strict,
            Duo_Px500,
            FRA206F,
            INBIO260S2,
            INBIO460PROE,
            INBIO460S2,
            INBIO462S2,
            INNER_A240,
            INNER_A260_LITE_S4,
            INNER_A260_PRO_S4,
            INNER_CX240,
            INNER_CX2_LITE,
            INNER_CX2_PRO,
            INNER_LITE,
            INNER_PRO,
            INNER_UF,
            INNER_VF260_PRO_S4,
            INNER_VF260_S4,
            Inbio,
            Inbio4Panel,
            Inbio_Workstation,
            KingOfClocks,
            LPR,
            LPR2,
            Mb20,
            Mx8Face,
            NetworkV8,
            SPU,
            UHFREADER200,
            UHFREADER292,
            UHFREADER300,
            UHFREADERONLY,
            Virdi,
            inBioC3_2,
            inBioIWEC3
        }

        public enum KimaldiKey
        {
            KEY_0,
            KEY_1,
            KEY_2,
            KEY_3,
            KEY_4,
            KEY_5,
            KEY_6,
            KEY_7,
            KEY_8,
            KEY_9,
            KEY_A,
            KEY_B,
            KEY_C,
            KEY_CLEAR,
            KEY_D,
            KEY_ENTER
        }

        #region Properties

        public PushServer.PushServer _pushServer;

        public SupremaServer.SupremaServer _supremaServer;

        public VirdiServer.VirdiServer _virdiServer;

        public string CommunicationLogin { get; set; }

        public string CommunicationPassword { get; set; }

        public bool Connected { get; set; }

        public bool DeleteMovimentsAfterImport { get; set; }

        public DeviceConnection.DevicesType DeviceType { get; set; }

        public string DeviceTimeZone { get; set; }

        public Hashtable DigitalInput { get; set; }

        public bool Enable { get; set; }

        public string IdDevice { get; set; }

        public string Ip { get; set; }

        public bool IsAdms { get; set; }

        public bool IsIntegrated { get; set; }

        public bool IsTimeDevice { get; set; }

        public string LastErrorString { get; set; }

        public int MachineNumber { get; set; }

        public string Name { get; set; }

        public bool NeedCardConversion { get; set; }

        public bool NeedSentTwoCards { get; set; }

        public int NumberToAddTwoCards { get; set; }

        public int Port { get; set; }

        public int SupremaMode { get; set; }

        public DeviceConnection.TimeTrackDevicesType TimeTrackDeviceType { get; set; }

        public bool UseGroups { get; set; }

        public event ConnectDevice OnConnect;

        public event DisconnectDevice OnDisconnect;

        public event ConnectDeviceEventHandler OnErrorConnectingDevice;

        public event CountPeopleReceivedHandler OnCountPeopleReceived;

        public event DoorStatusHandler OnDoorStatusChanged;

        public event InbioEventTriggerHandler OnInbioEventTrigger;

        public event CardVerifyKimaldiButtonClickEventHandler OnKimaldiButtonClick;

        public event KimaldiOnDigitalInputEventHandler OnKimaldiDigitalInput;

        public event KimaldiOnKeyEventHandler OnKimaldiKey;

        public event LprPlateReceivedHandler OnLprPlateReceived;

        public event TagUHFReceivedHandler OnTagUHFReceived;

        public event UHFReaderScheduleHandler OnUHFReaderSchedule;

        public event CardVerifyKimaldiEventHandler OnVerifyCardKimaldi;

        public event RFIDCardVerifyEventHandler OnVerifyRFIDCard;

        public event UserVerifyEventHandler OnVerifyUser;

        public event UserVerifyAnvizEventHandler OnVerifyUserAnviz;

        public event ActiveTagReceivedEventHandler onReceiveNewActiveTag;

        public event ActiveTagCumulativeListReceivedEventHandler onReceiveNewCumulativeListActiveTag;

        public event ActiveCumulativeListUpdateRecievedEventHandler onReceiveUpdatesMembersCumulativeListActiveTag;

        #endregion

        #region Link and device memory (private)

        private const int ConnectTimeoutMs = 2000;
        private const int WaitTimeoutMs = 5000;

        // The one event server of every Suprema terminal (the program registers its OnLogEvent once).
        private static SupremaServer.SupremaServer _sharedSupremaServer;
        private static readonly object _serversLock = new object();

        private readonly object _linkLock = new object();
        private TcpClient _client;
        private StreamWriter _writer;

        private readonly object _waitLock = new object();
        private Waiter _waiter;

        private bool _realTimeReads = true;

        private readonly object _memoryLock = new object();
        private readonly SortedDictionary<int, UserRecord> _users = new SortedDictionary<int, UserRecord>();
        private readonly Dictionary<int, SortedDictionary<int, Template>> _fingers = new Dictionary<int, SortedDictionary<int, Template>>();
        private readonly Dictionary<int, SortedDictionary<int, Template>> _faces = new Dictionary<int, SortedDictionary<int, Template>>();
        private readonly SortedDictionary<int, string> _timeZones = new SortedDictionary<int, string>();
        private readonly Dictionary<int, string> _userTimeZones = new Dictionary<int, string>();
        private readonly Dictionary<string, List<List<KeyValuePair<string, string>>>> _inbioTables = new Dictionary<string, List<List<KeyValuePair<string, string>>>>(StringComparer.OrdinalIgnoreCase);
        // The fields this program writes to each InBio table: the header of a "*" read, even with no rows.
        private static readonly Dictionary<string, string> InbioTableFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "user", "CardNo,Pin,Name,Password" }, { "userauthorize", "Pin,AuthorizeTimezoneId,AuthorizeDoorId" },
            { "multimcard", "Index,DoorId,Group1,Group2,Group3,Group4,Group5" }
        };
        private readonly SortedDictionary<string, string> _config = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Hashtable _activeTags = new Hashtable();
        private readonly DataTable _log = NewLogTable();
        private string _accessPeriods = "";
        private string _doorName = "";
        private string _clockTimeZone = "";
        private bool _deviceEnabled = true;
        private int _countEntries;
        private int _countExits;

        private class UserRecord
        {
            public int EnrollNumber;
            public string Name = "";
            public string Password = "";
            public int Privilege;
            public bool Enabled = true;
            public string Card = "";
            public bool HasAccess = true;
            public string Group = "";
            public string StartDate = "";
            public string EndDate = "";
            public int CustomID;
        }

        private class Template
        {
            public string Data = "";
            public int Length;
            public int Flag;
        }

        private class Waiter
        {
            public string Kind;
            public string Value;
            public ManualResetEvent Done = new ManualResetEvent(false);
        }

        #endregion

        #region Constructor

        public DeviceConnection(string idDevice, string name, string ip, int port, DevicesType deviceType, TimeTrackDevicesType timeTrackDeviceType, bool isAdms)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Port = port;
            DeviceType = deviceType;
            TimeTrackDeviceType = timeTrackDeviceType;
            IsAdms = isAdms;
            Enable = true;
            LastErrorString = "";
            DeviceTimeZone = "";
            CommunicationLogin = "";
            CommunicationPassword = "";

            DigitalInput = new Hashtable();
            for (int i = 1; i <= 4; i++)
            {
                DigitalInput[i] = false;
            }

            try
            {
                if (IsSuprema())
                {
                    lock (_serversLock)
                    {
                        if (_sharedSupremaServer == null)
                        {
                            _sharedSupremaServer = new SupremaServer.SupremaServer();
                        }
                    }
                    _supremaServer = _sharedSupremaServer;
                    _supremaServer.AddTerminal(ip, () => Connected);
                }

                if (IsVirdi())
                {
                    _virdiServer = new VirdiServer.VirdiServer();
                }

                if (isAdms)
                {
                    _pushServer = PushServer.PushServer.ForPort(port);
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("DeviceConnection " + name + ": error creating the device servers", ex);
            }
        }

        #endregion

        #region Methods

        #region Link

        public bool ConnectEthernet()
        {
            if (Connected && _client != null)
            {
                return true;
            }

            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(Ip, Port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
                {
                    throw new TimeoutException("Timeout connecting to " + Ip + ":" + Port);
                }
                client.EndConnect(ar);
            }
            catch (Exception ex)
            {
                client.Close();
                Connected = false;
                LastErrorString = ex.Message;
                AccessUtils.AccessUtils.Log.Error("Cannot connect to device " + Name + " (" + Ip + ":" + Port + "): " + ex.Message);
                ConnectDeviceEventHandler error = OnErrorConnectingDevice;
                if (error != null)
                {
                    RaiseNow(() => error(this, new DeviceConnErrorEventArgs()));
                }
                return false;
            }

            lock (_linkLock)
            {
                if (_client != null)
                {
                    _client.Close();
                }
                _client = client;
                _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                _writer.AutoFlush = true;
                Connected = true;
                LastErrorString = "";
            }

            Thread reader = new Thread(() => ReadLines(client));
            reader.IsBackground = true;
            reader.Name = "Device " + Name;
            reader.Start();

            AccessUtils.AccessUtils.Log.Info("Connected to device " + Name + " (" + Ip + ":" + Port + ")");
            ConnectDevice connect = OnConnect;
            if (connect != null)
            {
                RaiseNow(() => connect(this, IdDevice));
            }
            return true;
        }

        public bool ConnectCOM()
        {
            return ConnectEthernet();
        }

        public bool Disconnect()
        {
            TcpClient client = _client;
            if (client != null && CloseLink(client))
            {
                RaiseDisconnect();
            }
            Connected = false;
            return true;
        }

        public bool CheckConnection()
        {
            TcpClient client = _client;
            return Connected && client != null && client.Connected;
        }

        public void InitSDK()
        {
            AccessUtils.AccessUtils.Log.Debug("InitSDK for device " + Name);
        }

        public void StartRealTimeReads()
        {
            _realTimeReads = true;
            Send("StartRealTimeReads");
        }

        public void StopRealTimeReads()
        {
            _realTimeReads = false;
            Send("StopRealTimeReads");
        }

        #endregion

        #region Commands

        public void EnableDevice(bool enable)
        {
            if (Send("EnableDevice", enable))
            {
                _deviceEnabled = enable;
            }
        }

        public bool RefreshData()
        {
            return Send("RefreshData");
        }

        public bool Restart()
        {
            return Send("Restart");
        }

        public bool UnlockDoor(int releaseTime, int doorNumber)
        {
            return Send("UnlockDoor", releaseTime, doorNumber);
        }

        public void SwitchRelay(string idDevice, int relayNumber, bool state)
        {
            Send("SwitchRelay", idDevice, relayNumber, state);
        }

        public void WriteToLCD(int line, int column, string text)
        {
            Send("WriteToLCD", line, column, text);
        }

        public void SendTextLedPanel(int window, string text, string textColor, int font)
        {
            Send("SendTextLedPanel", window, text, textColor, font);
        }

        public bool SendStaticTextLedPanel(int window, string text, string textColor, int font, int width, int height)
        {
            return Send("SendStaticTextLedPanel", window, text, textColor, font, width, height);
        }

        public void SendPictureLedPanel(int window, int width, int height, string picturePath)
        {
            Send("SendPictureLedPanel", window, width, height, picturePath);
        }

        public bool SetDeviceTime(string deviceTimeZone)
        {
            if (!Send("SetDeviceTime", DateTime.Now, deviceTimeZone))
            {
                return false;
            }
            _clockTimeZone = deviceTimeZone ?? "";
            return true;
        }

        public bool ClearCountPeople()
        {
            if (!Send("ClearCountPeople"))
            {
                return false;
            }
            lock (_memoryLock)
            {
                _countEntries = 0;
                _countExits = 0;
            }
            return true;
        }

        public bool SendInbioInformation()
        {
            return Send("SendInbioInformation");
        }

        #endregion

        #region Users, templates and time zones

        public bool SetUserInfo(int enrollNumber, string name, string password, int privilege, bool enabled, string card, bool hasAccess, string group, string startDate, string endDate)
        {
            if (!Send("SetUserInfo", enrollNumber, name, password, privilege, enabled, card, hasAccess, group, startDate, endDate))
            {
                return false;
            }
            lock (_memoryLock)
            {
                UserRecord user = GetOrAddUser(enrollNumber);
                user.Name = name ?? "";
                user.Password = password ?? "";
                user.Privilege = privilege;
                user.Enabled = enabled;
                user.Card = card ?? "";
                user.HasAccess = hasAccess;
                user.Group = group ?? "";
                user.StartDate = startDate ?? "";
                user.EndDate = endDate ?? "";
            }
            return true;
        }

        public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool hasAccess, int privilege, string cardNumber, int fingerCount, byte[] fingerPrints, int customID, int timezone, DataTable faces)
        {
            int faceCount = faces == null ? 0 : faces.Rows.Count;
            if (!Send("SetCompleteUserInfo", enrollNumber, name, password, hasAccess, privilege, cardNumber, fingerCount, fingerPrints, customID, timezone, faceCount))
            {
                return false;
            }
            StoreCompleteUser(enrollNumber, name, password, hasAccess, privilege, cardNumber, fingerCount, fingerPrints, customID, timezone);
            lock (_memoryLock)
            {
                _faces.Remove(enrollNumber);
                if (faces != null)
                {
                    for (int i = 0; i < faces.Rows.Count; i++)
                    {
                        string data = FaceTemplateOf(faces.Rows[i]);
                        if (data != "")
                        {
                            FacesOf(enrollNumber)[FaceIndexOf(faces.Rows[i], i)] = new Template { Data = data, Length = data.Length };
                        }
                    }
                }
            }
            return true;
        }

        public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool hasAccess, int privilege, uint cardNumber, int fingerCount, byte[] fingerPrints, int customID, int timezone, byte[] face)
        {
            if (!Send("SetCompleteUserInfo", enrollNumber, name, password, hasAccess, privilege, cardNumber, fingerCount, fingerPrints, customID, timezone, face))
            {
                return false;
            }
            StoreCompleteUser(enrollNumber, name, password, hasAccess, privilege, cardNumber == 0 ? "" : cardNumber.ToString(), fingerCount, fingerPrints, customID, timezone);
            lock (_memoryLock)
            {
                _faces.Remove(enrollNumber);
                if (face != null && face.Length > 0)
                {
                    FacesOf(enrollNumber)[50] = new Template { Data = Convert.ToBase64String(face), Length = face.Length };
                }
            }
            return true;
        }

        public bool SetEnrollData(int enrollNumber, int fingerIndex, int flag, string template, int password)
        {
            return SetEnrollData(enrollNumber, fingerIndex, flag, template, password, null);
        }

        public bool SetEnrollData(int enrollNumber, int fingerIndex, int flag, string template, int password, byte[] templateBytes)
        {
            if (!Send("SetEnrollData", enrollNumber, fingerIndex, flag, template, password, templateBytes))
            {
                return false;
            }
            lock (_memoryLock)
            {
                string data = !string.IsNullOrEmpty(template) ? template
                    : (templateBytes != null ? Convert.ToBase64String(templateBytes) : "");
                int length = !string.IsNullOrEmpty(template) ? template.Length : (templateBytes != null ? templateBytes.Length : 0);
                FingersOf(enrollNumber)[fingerIndex] = new Template { Data = data, Length = length, Flag = flag };
                if (password >= 0)
                {
                    GetOrAddUser(enrollNumber).Password = password.ToString();
                }
            }
            return true;
        }

        public void SetFace(int machineNumber, int enrollNumber, int faceIndex, string template, int length)
        {
            if (Send("SetFace", machineNumber, enrollNumber, faceIndex, template, length))
            {
                lock (_memoryLock)
                {
                    FacesOf(enrollNumber)[faceIndex] = new Template { Data = template ?? "", Length = length };
                }
            }
        }

        public bool DeleteEnrollData(int enrollNumber, int backupNumber)
        {
            if (!Send("DeleteEnrollData", enrollNumber, backupNumber))
            {
                return false;
            }
            lock (_memoryLock)
            {
                if (backupNumber >= 0 && backupNumber <= 9)
                {
                    if (_fingers.ContainsKey(enrollNumber))
                    {
                        _fingers[enrollNumber].Remove(backupNumber);
                    }
                }
                else if (backupNumber == 10)
                {
                    if (_users.ContainsKey(enrollNumber))
                    {
                        _users[enrollNumber].Password = "";
                    }
                }
                else if (backupNumber == 11)
                {
                    _fingers.Remove(enrollNumber);
                }
                else
                {
                    _users.Remove(enrollNumber);
                    _fingers.Remove(enrollNumber);
                    _faces.Remove(enrollNumber);
                    _userTimeZones.Remove(enrollNumber);
                }
            }
            return true;
        }

        public bool ClearAdministrators()
        {
            if (!Send("ClearAdministrators"))
            {
                return false;
            }
            lock (_memoryLock)
            {
                foreach (UserRecord user in _users.Values)
                {
                    user.Privilege = 0;
                }
            }
            return true;
        }

        public bool ClearAllData()
        {
            if (!Send("ClearAllData"))
            {
                return false;
            }
            lock (_memoryLock)
            {
                _users.Clear();
                _fingers.Clear();
                _faces.Clear();
                _timeZones.Clear();
                _userTimeZones.Clear();
                _inbioTables.Clear();
                _log.Clear();
            }
            return true;
        }

        public bool SetTZInfo(int numberTimeZones, Hashtable schedules)
        {
            string description = DescribeSchedules(schedules);
            if (!Send("SetTZInfo", numberTimeZones, description))
            {
                return false;
            }
            lock (_memoryLock)
            {
                _timeZones[numberTimeZones] = description;
            }
            return true;
        }

        public bool SetUserTZ(int enrollNumber, ArrayList timezones)
        {
            string list = timezones == null ? "" : string.Join(",", timezones.Cast<object>().Select(t => Convert.ToString(t, CultureInfo.InvariantCulture)).ToArray());
            if (!Send("SetUserTZ", enrollNumber, list))
            {
                return false;
            }
            lock (_memoryLock)
            {
                _userTimeZones[enrollNumber] = list;
            }
            return true;
        }

        public void SetAccessPeriodOfTime(DateTime start1, DateTime stop1, DateTime start2, DateTime stop2, DateTime start3, DateTime stop3)
        {
            string periods = string.Format("{0:HH:mm}-{1:HH:mm},{2:HH:mm}-{3:HH:mm},{4:HH:mm}-{5:HH:mm}", start1, stop1, start2, stop2, start3, stop3);
            if (Send("SetAccessPeriodOfTime", periods))
            {
                lock (_memoryLock)
                {
                    _accessPeriods = periods;
                }
            }
        }

        public DataTable GetAllUserInfo(bool getFingerPrints, bool getFace, bool getPalm)
        {
            DataTable table = NewUserTable();
            lock (_memoryLock)
            {
                foreach (UserRecord user in _users.Values)
                {
                    AddUserRow(table, user, getFingerPrints, getFace);
                }
            }
            return table;
        }

        public DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            DataTable table = NewUserTable();
            lock (_memoryLock)
            {
                SortedDictionary<int, UserRecord> users = new SortedDictionary<int, UserRecord>(_users);
                foreach (List<KeyValuePair<string, string>> row in TableRows("user"))
                {
                    int pin;
                    if (!int.TryParse(FieldOf(row, "Pin"), out pin) || users.ContainsKey(pin))
                    {
                        continue;
                    }
                    users[pin] = new UserRecord
                    {
                        EnrollNumber = pin,
                        Name = FieldOf(row, "Name"),
                        Password = FieldOf(row, "Password"),
                        Card = FieldOf(row, "CardNo"),
                        Group = FieldOf(row, "Group"),
                        StartDate = FieldOf(row, "StartTime"),
                        EndDate = FieldOf(row, "EndTime"),
                        Privilege = ToInt(FieldOf(row, "Privilege"), 0)
                    };
                }

                foreach (UserRecord user in users.Values)
                {
                    if (doorsInBio > 0 && (AuthorizedDoors(user.EnrollNumber) & doorsInBio) == 0)
                    {
                        continue;
                    }
                    AddUserRow(table, user, getFingerPrints, false);
                }
            }
            return table;
        }

        public byte[] StartEnrollWithReturn(int enrollNumber, int fingerIndex)
        {
            string value = WaitFor("ENROLL", "StartEnrollWithReturn", enrollNumber, fingerIndex);
            if (value == null)
            {
                return null;
            }
            try
            {
                byte[] template = Convert.FromBase64String(value);
                if (enrollNumber >= 0 && fingerIndex >= 0)
                {
                    lock (_memoryLock)
                    {
                        FingersOf(enrollNumber)[fingerIndex] = new Template { Data = value, Length = template.Length, Flag = 1 };
                    }
                }
                return template;
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("StartEnrollWithReturn " + Name + ": the template is not base64", ex);
                return null;
            }
        }

        public string ReadCardWithReturn()
        {
            return WaitFor("CARD", "ReadCardWithReturn") ?? "";
        }

        #endregion

        #region Log

        public DataTable GetGeneralLogData(bool byDates, DateTime start, DateTime end)
        {
            lock (_memoryLock)
            {
                DataTable table = _log.Clone();
                foreach (DataRow row in _log.Rows)
                {
                    DateTime date = (DateTime)row["dwDate"];
                    if (!byDates || (date >= start && date <= end))
                    {
                        table.ImportRow(row);
                    }
                }
                return table;
            }
        }

        public bool ClearLog(bool byDates, DateTime start, DateTime end)
        {
            if (!(byDates ? Send("ClearLog", start, end) : Send("ClearLog")))
            {
                return false;
            }
            lock (_memoryLock)
            {
                for (int i = _log.Rows.Count - 1; i >= 0; i--)
                {
                    DateTime date = (DateTime)_log.Rows[i]["dwDate"];
                    if (!byDates || (date >= start && date <= end))
                    {
                        _log.Rows.RemoveAt(i);
                    }
                }
            }
            return true;
        }

        #endregion

        #region Configuration

        public bool SetConfigurations(bool deletePhoto, bool saveLog, bool useCompression, string identifyScore, string verifyScore, string downloadMode, string finger, string locale)
        {
            if (!Send("SetConfigurations", deletePhoto, saveLog, useCompression, identifyScore, verifyScore, downloadMode, finger, locale))
            {
                return false;
            }
            SetConfig("DeletePhoto", deletePhoto, "SaveLog", saveLog, "UseCompression", useCompression, "IdentifyScore", identifyScore,
                "VerifyScore", verifyScore, "DownloadMode", downloadMode, "Finger", finger, "Locale", locale);
            return true;
        }

        public bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            if (!Send("SupremaAuthConfig", authMode, useServerMatching, useFullAccess, authTimeout))
            {
                return false;
            }
            SetConfig("AuthMode", authMode, "UseServerMatching", useServerMatching, "UseFullAccess", useFullAccess, "AuthTimeout", authTimeout);
            return true;
        }

        public bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            if (!Send("SupremSystemConfig", timezone, syncTime, useInterphone, keyEncrypted, useJobCode, useAlphanumericID, cameraFrequency, secureTamper))
            {
                return false;
            }
            SetConfig("TimeZone", timezone, "SyncTime", syncTime, "UseInterphone", useInterphone, "KeyEncrypted", keyEncrypted,
                "UseJobCode", useJobCode, "UseAlphanumericID", useAlphanumericID, "CameraFrequency", cameraFrequency, "SecureTamper", secureTamper);
            return true;
        }

        public bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            if (!Send("SupremaAddDoor", doorName, timeout, relay, doorPort, doorSwitchType))
            {
                return false;
            }
            _doorName = doorName ?? "";
            SetConfig("DoorName", doorName, "DoorTimeout", timeout, "DoorRelay", relay, "DoorPort", doorPort, "DoorSwitchType", doorSwitchType);
            return true;
        }

        public bool SupremaRemoveDoor()
        {
            if (!Send("SupremaRemoveDoor"))
            {
                return false;
            }
            _doorName = "";
            lock (_memoryLock)
            {
                foreach (string key in _config.Keys.Where(k => k.StartsWith("Door", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    _config.Remove(key);
                }
            }
            return true;
        }

        public string getDoorName()
        {
            return _doorName;
        }

        public string ReadConfig()
        {
            lock (_memoryLock)
            {
                List<string> items = _config.Select(kv => kv.Key + "=" + kv.Value).ToList();
                if (_accessPeriods != "")
                {
                    items.Add("AccessPeriods=" + _accessPeriods);
                }
                foreach (KeyValuePair<int, string> tz in _timeZones)
                {
                    items.Add("TZ" + tz.Key + "=" + tz.Value);
                }
                return string.Join(";", items.ToArray());
            }
        }

        public string ReadSystemInfo()
        {
            lock (_memoryLock)
            {
                int fingers = _fingers.Values.Sum(f => f.Count);
                int faces = _faces.Values.Sum(f => f.Count);
                return string.Format(CultureInfo.InvariantCulture,
                    "Name={0};MachineNumber={1};Ip={2};Port={3};DeviceType={4};Enabled={5};Users={6};Administrators={7};Passwords={8};Cards={9};Fingerprints={10};Faces={11};TimeZones={12};Logs={13};Entries={14};Exits={15};DeviceTime={16:yyyy-MM-dd HH:mm:ss};TimeZone={17}",
                    Name, MachineNumber, Ip, Port, DeviceType, _deviceEnabled ? 1 : 0, _users.Count,
                    _users.Values.Count(u => u.Privilege > 0), _users.Values.Count(u => u.Password != ""),
                    _users.Values.Count(u => u.Card != "" && u.Card != "0"), fingers, faces, _timeZones.Count, _log.Rows.Count,
                    _countEntries, _countExits, DateTime.Now, _clockTimeZone);
            }
        }

        #endregion

        #region InBio tables

        public bool InbioData(int type, string tableName, string data, string filter, string options, ref string result)
        {
            result = "";
            if (type == 0)
            {
                lock (_memoryLock)
                {
                    result = SelectRows(tableName, data, filter);
                }
                return true;
            }

            if (type != 1 && type != 2)
            {
                return false;
            }

            if (!Send("InbioData", type, tableName, data, filter, options))
            {
                return false;
            }

            lock (_memoryLock)
            {
                if (type == 1)
                {
                    foreach (string record in SplitRecords(data))
                    {
                        UpsertRow(tableName, ParseRecord(record));
                    }
                }
                else
                {
                    string conditions = string.IsNullOrEmpty(data) ? filter : data;
                    List<string> records = SplitRecords(conditions);
                    if (records.Count == 0)
                    {
                        TableRows(tableName).Clear();
                    }
                    foreach (string record in records)
                    {
                        List<KeyValuePair<string, string>> condition = ParseRecord(record);
                        TableRows(tableName).RemoveAll(row => Matches(row, condition));
                    }
                }
            }
            return true;
        }

        public void SetUserAuthorize(string pin, string timezone, int doors)
        {
            if (Send("SetUserAuthorize", pin, timezone, doors))
            {
                lock (_memoryLock)
                {
                    UpsertRow("userauthorize", ParseRecord("Pin=" + pin + "\tAuthorizeTimezoneId=" + timezone + "\tAuthorizeDoorId=" + doors));
                }
            }
        }

        public bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            if (!Send("setInbioMultiCard", index, doorId, group1, group2, group3, group4, group5))
            {
                return false;
            }
            lock (_memoryLock)
            {
                UpsertRow("multimcard", ParseRecord(string.Format("Index={0}\tDoorId={1}\tGroup1={2}\tGroup2={3}\tGroup3={4}\tGroup4={5}\tGroup5={6}",
                    index, doorId, group1, group2, group3, group4, group5)));
            }
            return true;
        }

        public bool deleteInbioMultiCard(string index, string group)
        {
            if (!Send("deleteInbioMultiCard", index, group))
            {
                return false;
            }
            lock (_memoryLock)
            {
                TableRows("multimcard").RemoveAll(row =>
                    (!string.IsNullOrEmpty(index) && FieldOf(row, "Index") == index) ||
                    (!string.IsNullOrEmpty(group) && row.Any(f => f.Key.StartsWith("Group", StringComparison.OrdinalIgnoreCase) && f.Value == group)));
            }
            return true;
        }

        public bool setInbioEvents(string value)
        {
            return Send("setInbioEvents", value);
        }

        public bool deleteInbioEvents(string value)
        {
            return Send("deleteInbioEvents", value);
        }

        public bool setInbioParameters(string value)
        {
            if (!Send("setInbioParameters", value))
            {
                return false;
            }
            lock (_memoryLock)
            {
                foreach (string item in (value ?? "").Split(new[] { ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = item.IndexOf('=');
                    if (eq > 0)
                    {
                        _config[item.Substring(0, eq).Trim()] = item.Substring(eq + 1).Trim();
                    }
                }
            }
            return true;
        }

        #endregion

        #region LPR camera

        public string ScreenShot(string path)
        {
            string value = WaitFor("PICTURE", "ScreenShot");
            if (value == null)
            {
                return "";
            }
            try
            {
                byte[] picture = Convert.FromBase64String(value);
                string folder = string.IsNullOrEmpty(path) ? "." : path;
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, string.Format("{0}_{1:yyyyMMddHHmmssfff}.jpg", IdDevice, DateTime.Now));
                File.WriteAllBytes(file, picture);
                return file;
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("ScreenShot " + Name + ": cannot save the picture", ex);
                return "";
            }
        }

        #endregion

        #endregion

        #region Private helpers

        #region Line writing and waiting

        private bool Send(string command, params object[] args)
        {
            StringBuilder line = new StringBuilder(command);
            foreach (object arg in args)
            {
                line.Append('|').Append(FormatArg(arg));
            }

            lock (_linkLock)
            {
                if (!Connected || _writer == null)
                {
                    AccessUtils.AccessUtils.Log.Warn("Device " + Name + " not connected, not sent: " + command);
                    return false;
                }
                try
                {
                    _writer.Write(line.Append('\n').ToString());
                    return true;
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("Device " + Name + ": error writing " + command, ex);
                }
            }

            TcpClient client = _client;
            if (client != null && CloseLink(client))
            {
                RaiseDisconnect();
            }
            return false;
        }

        private static string FormatArg(object arg)
        {
            if (arg == null)
            {
                return "";
            }
            if (arg is bool)
            {
                return (bool)arg ? "1" : "0";
            }
            if (arg is DateTime)
            {
                return ((DateTime)arg).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (arg is byte[])
            {
                return Convert.ToBase64String((byte[])arg);
            }
            string text = Convert.ToString(arg, CultureInfo.InvariantCulture);
            return text.Replace("\r", "").TrimEnd('\n').Replace("\n", " ");
        }

        // Writes the command and waits for the device's line of the given kind (CARD, ENROLL, PICTURE); null when none came.
        private string WaitFor(string kind, string command, params object[] args)
        {
            Waiter waiter = new Waiter { Kind = kind };
            lock (_waitLock)
            {
                _waiter = waiter;
            }
            try
            {
                if (!Send(command, args))
                {
                    return null;
                }
                if (!waiter.Done.WaitOne(WaitTimeoutMs))
                {
                    AccessUtils.AccessUtils.Log.Warn("Device " + Name + ": no " + kind + " line after " + command);
                    return null;
                }
                return waiter.Value;
            }
            finally
            {
                lock (_waitLock)
                {
                    if (_waiter == waiter)
                    {
                        _waiter = null;
                    }
                }
            }
        }

        private bool CompleteWaiter(string kind, string value)
        {
            lock (_waitLock)
            {
                if (_waiter == null || _waiter.Kind != kind)
                {
                    return false;
                }
                _waiter.Value = value;
                _waiter.Done.Set();
                _waiter = null;
                return true;
            }
        }

        #endregion

        #region Line reading

        private void ReadLines(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        HandleLine(line.TrimEnd('\r'));
                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error("Device " + Name + ": error handling line '" + line + "'", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Debug("Device " + Name + ": link closed: " + ex.Message);
            }

            if (CloseLink(client))
            {
                RaiseDisconnect();
            }
        }

        private void HandleLine(string line)
        {
            if (line.Trim() == "")
            {
                return;
            }
            string[] f = line.Split('|');
            string kind = f[0].Trim().ToUpperInvariant();
            AccessUtils.AccessUtils.Log.Debug("Device " + Name + " line: " + line);

            switch (kind)
            {
                case "VERIFY":
                    HandleVerify(f);
                    break;

                case "CARD":
                    if (!CompleteWaiter("CARD", Field(f, 1, "")))
                    {
                        HandleCard(f);
                    }
                    break;

                case "ENROLL":
                    CompleteWaiter("ENROLL", Field(f, 1, ""));
                    break;

                case "PICTURE":
                    CompleteWaiter("PICTURE", Field(f, 1, ""));
                    break;

                case "KEY":
                    {
                        DeviceConnection.KimaldiKey key;
                        KimaldiOnKeyEventHandler handler = OnKimaldiKey;
                        if (ParseKey(Field(f, 1, ""), out key) && handler != null && _realTimeReads)
                        {
                            Raise(() => handler(this, new KimaldiOnKeyEventArgs { Key = key }));
                        }
                    }
                    break;

                case "BUTTON":
                    {
                        CardVerifyKimaldiButtonClickEventHandler handler = OnKimaldiButtonClick;
                        if (handler != null && _realTimeReads)
                        {
                            CardVerifyKimaldiButtonClickEventArgs args = new CardVerifyKimaldiButtonClickEventArgs { ButtonClicked = Field(f, 1, ""), IdDevice = IdDevice };
                            Raise(() => handler(this, args));
                        }
                    }
                    break;

                case "INPUT":
                    {
                        string state = Field(f, 2, "0").ToLowerInvariant();
                        Hashtable inputs;
                        lock (_memoryLock)
                        {
                            DigitalInput[ToInt(Field(f, 1, ""), 0)] = state == "1" || state == "true" || state == "on";
                            inputs = new Hashtable(DigitalInput);
                        }
                        KimaldiOnDigitalInputEventHandler handler = OnKimaldiDigitalInput;
                        if (handler != null && _realTimeReads)
                        {
                            Raise(() => handler(this, new KimaldiOnDigitalInputEventArgs { DigitalInputs = inputs, IdDevice = IdDevice }));
                        }
                    }
                    break;

                case "DOOR":
                    {
                        DoorStatusHandler handler = OnDoorStatusChanged;
                        if (handler != null && _realTimeReads)
                        {
                            Raise(() => handler(this, new DoorStatusEventArgs { IdDevice = IdDevice }));
                        }
                    }
                    break;

                case "TAG":
                    {
                        TagUHFReceivedHandler handler = OnTagUHFReceived;
                        if (handler != null && _realTimeReads)
                        {
                            TagUHFReceived args = new TagUHFReceived { IdDevice = IdDevice, TagNumber = Field(f, 1, "") };
                            Raise(() => handler(this, args));
                        }
                    }
                    break;

                case "SCHEDULE":
                    {
                        UHFReaderScheduleHandler handler = OnUHFReaderSchedule;
                        if (handler != null && _realTimeReads)
                        {
                            Raise(() => handler(this, new UHFReaderSchedule { IdDevice = IdDevice }));
                        }
                    }
                    break;

                case "ACTIVETAG":
                    HandleActiveTag(Field(f, 1, ""));
                    break;

                case "PLATE":
                    {
                        LprPlateReceivedHandler handler = OnLprPlateReceived;
                        if (handler != null && _realTimeReads)
                        {
                            LprPlateReceived args = new LprPlateReceived { DeviceName = Name, FileName = Field(f, 2, ""), IdDevice = IdDevice, Ip = Ip, Plate = Field(f, 1, "") };
                            Raise(() => handler(this, args));
                        }
                    }
                    break;

                case "COUNT":
                    {
                        CountPeopleReceived args = new CountPeopleReceived
                        {
                            DeviceName = Name, IdDevice = IdDevice, Ip = Ip, Str = line,
                            NumberEntries = ToInt(Field(f, 1, ""), 0), NumberExits = ToInt(Field(f, 2, ""), 0), Type = ToInt(Field(f, 3, ""), 0)
                        };
                        lock (_memoryLock)
                        {
                            _countEntries = args.NumberEntries;
                            _countExits = args.NumberExits;
                        }
                        CountPeopleReceivedHandler handler = OnCountPeopleReceived;
                        if (handler != null && _realTimeReads)
                        {
                            Raise(() => handler(this, args));
                        }
                    }
                    break;

                case "TRIGGER":
                    {
                        InbioEventTriggerHandler handler = OnInbioEventTrigger;
                        if (handler != null && _realTimeReads)
                        {
                            string trigger = Field(f, 5, "0").ToLowerInvariant();
                            InbioEventTriggerEventArgs args = new InbioEventTriggerEventArgs
                            {
                                Date = DateTime.Now, DeviceName = Name, IdDevice = IdDevice,
                                DoorId = ToInt(Field(f, 1, ""), -1), EventType = ToInt(Field(f, 2, ""), 0),
                                InOutState = ToInt(Field(f, 3, ""), 0), VerifyMode = ToInt(Field(f, 4, ""), 0),
                                TriggerEvent = trigger == "1" || trigger == "true"
                            };
                            Raise(() => handler(this, args));
                        }
                    }
                    break;

                default:
                    AccessUtils.AccessUtils.Log.Warn("Device " + Name + ": unknown line '" + line + "'");
                    break;
            }
        }

        private void HandleVerify(string[] f)
        {
            int enrollNumber = ToInt(Field(f, 1, ""), -1);
            int verifyMethod = ToInt(Field(f, 2, ""), 0);
            int attState = ToInt(Field(f, 3, ""), 0);
            string doorId = Field(f, 4, "-1");
            int eventType = ToInt(Field(f, 5, ""), 0);
            DateTime date = DateTime.Now;

            lock (_memoryLock)
            {
                _log.Rows.Add(enrollNumber, verifyMethod, attState, 0, date, ToInt(doorId, -1), attState, eventType);
            }

            if (!_realTimeReads)
            {
                return;
            }

            if (_supremaServer != null)
            {
                SupremaServer.LogEventArgs args = new SupremaServer.LogEventArgs
                {
                    EnrollNumber = enrollNumber, IP = Ip, MovementDate = date, SerialNumber = MachineNumber,
                    TnaEvent = attState, VerifyMethod = verifyMethod
                };
                Raise(() => _supremaServer.RaiseLogEvent(args));
                return;
            }

            if (_virdiServer != null)
            {
                VirdiServer.LogEventArgs args = new VirdiServer.LogEventArgs
                {
                    MovementDate = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), TerminalID = MachineNumber, UserID = enrollNumber
                };
                Raise(() => _virdiServer.RaiseLogEvent(args));
                return;
            }

            DeviceConnVerifyEventArgs verify = new DeviceConnVerifyEventArgs
            {
                AttState = attState, DoorID = doorId, EnrollNumber = enrollNumber, EventType = eventType, IdDevice = IdDevice,
                IpAddressDevice = Ip, MovementDate = date, NameDevice = Name, TnaEvent = attState, VerifyMethod = verifyMethod, WorkCode = "0"
            };

            if (DeviceType == DevicesType.ANVIZ_M2)
            {
                UserVerifyAnvizEventHandler anviz = OnVerifyUserAnviz;
                if (anviz != null)
                {
                    Raise(() => anviz(this, verify));
                }
            }
            else
            {
                UserVerifyEventHandler handler = OnVerifyUser;
                if (handler != null)
                {
                    Raise(() => handler(this, verify));
                }
            }
        }

        private void HandleCard(string[] f)
        {
            if (!_realTimeReads)
            {
                return;
            }
            string card = Field(f, 1, "");
            long cardNumber;
            if (!long.TryParse(card, NumberStyles.Integer, CultureInfo.InvariantCulture, out cardNumber))
            {
                cardNumber = -1;
            }

            if (DeviceType == DevicesType.KIMALDI || DeviceType == DevicesType.KIMALDI_KEYBOARD_T9 ||
                DeviceType == DevicesType.ControlCardKimaldi || DeviceType == DevicesType.KimaldiKeyboard)
            {
                CardVerifyKimaldiEventHandler kimaldi = OnVerifyCardKimaldi;
                if (kimaldi != null)
                {
                    CardVerifyKimaldiEventArgs args = new CardVerifyKimaldiEventArgs
                    {
                        AllCardInfo = card, CardNumber = cardNumber, CommonIdDevice = IdDevice, DoorType = ToInt(Field(f, 2, ""), 0),
                        IdDevice = IdDevice, IpAddressDevice = Ip
                    };
                    Raise(() => kimaldi(this, args));
                }
                return;
            }

            RFIDCardVerifyEventHandler handler = OnVerifyRFIDCard;
            if (handler != null)
            {
                int customID = 0;
                lock (_memoryLock)
                {
                    UserRecord owner = _users.Values.FirstOrDefault(u => u.Card == card);
                    if (owner != null)
                    {
                        customID = owner.CustomID;
                    }
                }
                RFIDCardVerifyEventArgs args = new RFIDCardVerifyEventArgs { CardNumber = cardNumber, CustomID = customID };
                Raise(() => handler(this, args));
            }
        }

        private void HandleActiveTag(string tag)
        {
            Hashtable all;
            Hashtable update = new Hashtable();
            lock (_memoryLock)
            {
                if (!_activeTags.ContainsKey(tag))
                {
                    update[tag] = DateTime.Now;
                }
                _activeTags[tag] = DateTime.Now;
                all = new Hashtable(_activeTags);
            }
            if (!_realTimeReads)
            {
                return;
            }

            ActiveTagReceivedEventHandler received = onReceiveNewActiveTag;
            if (received != null)
            {
                Raise(() => received(this, new ActiveTagReceivedEventArgs { Number = tag }));
            }
            ActiveTagCumulativeListReceivedEventHandler list = onReceiveNewCumulativeListActiveTag;
            if (list != null)
            {
                Raise(() => list(this, new ActiveTagCumulativeListReceivedEventArgs { CumulativeList = all, IdDevice = IdDevice }));
            }
            ActiveCumulativeListUpdateRecievedEventHandler updated = onReceiveUpdatesMembersCumulativeListActiveTag;
            if (updated != null && update.Count > 0)
            {
                Raise(() => updated(this, new ActiveCumulativeListUpdateRecievedEventArgs { IdDevice = IdDevice, UpdateMemberscumulativeList = update }));
            }
        }

        private static bool ParseKey(string text, out DeviceConnection.KimaldiKey key)
        {
            string name = text.Trim().ToUpperInvariant();
            if (!name.StartsWith("KEY_"))
            {
                name = "KEY_" + name;
            }
            return Enum.TryParse(name, out key);
        }

        #endregion

        #region Link state and events

        // Closes the link if it is still the current one; true when it was (the caller then raises OnDisconnect).
        private bool CloseLink(TcpClient client)
        {
            lock (_linkLock)
            {
                if (_client != client)
                {
                    return false;
                }
                try
                {
                    client.Close();
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("Device " + Name + ": error closing the link", ex);
                }
                _client = null;
                _writer = null;
                Connected = false;
            }
            AccessUtils.AccessUtils.Log.Info("Device " + Name + " disconnected");
            return true;
        }

        private void RaiseDisconnect()
        {
            DisconnectDevice handler = OnDisconnect;
            if (handler != null)
            {
                RaiseNow(() => handler(this, IdDevice));
            }
        }

        private void RaiseNow(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Device " + Name + ": error in event handler", ex);
            }
        }

        // Device events are raised off the reader thread, as the SDKs' callbacks are, so a handler may wait for more lines.
        private void Raise(Action raise)
        {
            ThreadPool.QueueUserWorkItem(state => RaiseNow(raise));
        }

        private bool IsSuprema()
        {
            switch (DeviceType)
            {
                case DevicesType.SUPREMA:
                case DevicesType.Suprema:
                case DevicesType.XPASS:
                case DevicesType.BIOENTRY:
                case DevicesType.BIOSTATION:
                case DevicesType.BIOLITE:
                case DevicesType.BIOENTRY_W2:
                case DevicesType.XSTATION:
                case DevicesType.BIOSTATION_L2:
                case DevicesType.BIOLITE_L1:
                case DevicesType.BIOSTATION_2:
                case DevicesType.BIOSTATION_A2:
                    return true;
                default:
                    return TimeTrackDeviceType == TimeTrackDevicesType.AdmsSuprema;
            }
        }

        private bool IsVirdi()
        {
            return DeviceType == DevicesType.VIRDI || DeviceType == DevicesType.Virdi ||
                   TimeTrackDeviceType == TimeTrackDevicesType.AdmsVirdi || TimeTrackDeviceType == TimeTrackDevicesType.Virdi;
        }

        #endregion

        #region Memory

        private static DataTable NewLogTable()
        {
            DataTable table = new DataTable("GeneralLogData");
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("dwVerifyMode", typeof(int));
            table.Columns.Add("dwInOUTMode", typeof(int));
            table.Columns.Add("dwWorkCode", typeof(int));
            table.Columns.Add("dwDate", typeof(DateTime));
            table.Columns.Add("doorID", typeof(int));
            table.Columns.Add("tnaEvent", typeof(int));
            table.Columns.Add("eventType", typeof(int));
            return table;
        }

        private static DataTable NewUserTable()
        {
            DataTable table = new DataTable("UserInfo");
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("privilege", typeof(int));
            table.Columns.Add("customID", typeof(int));
            table.Columns.Add("card", typeof(string));
            table.Columns.Add("enabled", typeof(bool));
            table.Columns.Add("hasAccess", typeof(bool));
            table.Columns.Add("group", typeof(string));
            table.Columns.Add("startDate", typeof(string));
            table.Columns.Add("endDate", typeof(string));
            table.Columns.Add("timezones", typeof(string));
            table.Columns.Add("fingers", typeof(object));
            table.Columns.Add("faces", typeof(object));
            table.Columns.Add("palm", typeof(object));
            return table;
        }

        private static DataTable NewTemplateTable(string indexColumn, bool withFlag)
        {
            DataTable table = new DataTable();
            table.Columns.Add(indexColumn, typeof(int));
            table.Columns.Add("tmpData", typeof(string));
            table.Columns.Add("tmpLength", typeof(int));
            if (withFlag)
            {
                table.Columns.Add("flag", typeof(int));
            }
            return table;
        }

        private void AddUserRow(DataTable table, UserRecord user, bool getFingerPrints, bool getFace)
        {
            DataTable fingers = NewTemplateTable("fingerIndex", true);
            if (getFingerPrints && _fingers.ContainsKey(user.EnrollNumber))
            {
                foreach (KeyValuePair<int, Template> t in _fingers[user.EnrollNumber])
                {
                    fingers.Rows.Add(t.Key, t.Value.Data, t.Value.Length, t.Value.Flag);
                }
            }
            DataTable faces = NewTemplateTable("faceIndex", false);
            if (getFace && _faces.ContainsKey(user.EnrollNumber))
            {
                foreach (KeyValuePair<int, Template> t in _faces[user.EnrollNumber])
                {
                    faces.Rows.Add(t.Key, t.Value.Data, t.Value.Length);
                }
            }
            string timezones;
            _userTimeZones.TryGetValue(user.EnrollNumber, out timezones);

            table.Rows.Add(user.EnrollNumber, user.Name, user.Password, user.Privilege, user.CustomID, user.Card, user.Enabled,
                user.HasAccess, user.Group, user.StartDate, user.EndDate, timezones ?? "", fingers, faces, NewTemplateTable("palmIndex", false));
        }

        private UserRecord GetOrAddUser(int enrollNumber)
        {
            UserRecord user;
            if (!_users.TryGetValue(enrollNumber, out user))
            {
                user = new UserRecord { EnrollNumber = enrollNumber };
                _users[enrollNumber] = user;
            }
            return user;
        }

        private SortedDictionary<int, Template> FingersOf(int enrollNumber)
        {
            if (!_fingers.ContainsKey(enrollNumber))
            {
                _fingers[enrollNumber] = new SortedDictionary<int, Template>();
            }
            return _fingers[enrollNumber];
        }

        private SortedDictionary<int, Template> FacesOf(int enrollNumber)
        {
            if (!_faces.ContainsKey(enrollNumber))
            {
                _faces[enrollNumber] = new SortedDictionary<int, Template>();
            }
            return _faces[enrollNumber];
        }

        private void StoreCompleteUser(int enrollNumber, string name, int password, bool hasAccess, int privilege, string card, int fingerCount, byte[] fingerPrints, int customID, int timezone)
        {
            lock (_memoryLock)
            {
                UserRecord user = GetOrAddUser(enrollNumber);
                user.Name = name ?? "";
                user.Password = password < 0 ? "" : password.ToString();
                user.HasAccess = hasAccess;
                user.Enabled = hasAccess;
                user.Privilege = privilege;
                user.Card = card ?? "";
                user.CustomID = customID;
                _userTimeZones[enrollNumber] = timezone.ToString();

                // The templates come one after the other, each in a block of the same size padded with zeros.
                _fingers.Remove(enrollNumber);
                if (fingerCount > 0 && fingerPrints != null && fingerPrints.Length >= fingerCount)
                {
                    int size = fingerPrints.Length / fingerCount;
                    for (int i = 0; i < fingerCount; i++)
                    {
                        int length = size;
                        while (length > 0 && fingerPrints[i * size + length - 1] == 0)
                        {
                            length--;
                        }
                        byte[] template = new byte[length];
                        Buffer.BlockCopy(fingerPrints, i * size, template, 0, length);
                        FingersOf(enrollNumber)[i] = new Template { Data = Convert.ToBase64String(template), Length = length, Flag = 1 };
                    }
                }
            }
        }

        private static string FaceTemplateOf(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                string name = column.ColumnName.ToLowerInvariant();
                if ((name.Contains("tmp") || name.Contains("template")) && !name.Contains("length") && row[column] != DBNull.Value)
                {
                    byte[] bytes = row[column] as byte[];
                    return bytes != null ? Convert.ToBase64String(bytes) : Convert.ToString(row[column], CultureInfo.InvariantCulture);
                }
            }
            return "";
        }

        private static int FaceIndexOf(DataRow row, int position)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                if (column.ColumnName.ToLowerInvariant().Contains("index") && row[column] != DBNull.Value)
                {
                    return ToInt(Convert.ToString(row[column], CultureInfo.InvariantCulture), position);
                }
            }
            return position;
        }

        private void SetConfig(params object[] keyValues)
        {
            lock (_memoryLock)
            {
                for (int i = 0; i + 1 < keyValues.Length; i += 2)
                {
                    _config[(string)keyValues[i]] = FormatArg(keyValues[i + 1]);
                }
            }
        }

        // The days of a time zone as "Monday=08:00-12:00,14:00-18:00;...", read from the program's schedule blocks.
        private static string DescribeSchedules(Hashtable schedules)
        {
            if (schedules == null)
            {
                return "";
            }
            List<string> days = new List<string>();
            foreach (DictionaryEntry day in schedules)
            {
                List<string> blocks = new List<string>();
                object collection = day.Value;
                if (collection != null)
                {
                    System.Reflection.PropertyInfo count = collection.GetType().GetProperty("Count");
                    System.Reflection.PropertyInfo item = collection.GetType().GetProperty("Item", new[] { typeof(int) });
                    int n = count != null ? Convert.ToInt32(count.GetValue(collection, null)) : 0;
                    for (int i = 0; item != null && i < n; i++)
                    {
                        object block = item.GetValue(collection, new object[] { i });
                        System.Reflection.PropertyInfo start = block.GetType().GetProperty("StartHour");
                        System.Reflection.PropertyInfo stop = block.GetType().GetProperty("StopHour");
                        if (start != null && stop != null)
                        {
                            blocks.Add(string.Format("{0:HH:mm}-{1:HH:mm}", start.GetValue(block, null), stop.GetValue(block, null)));
                        }
                    }
                }
                days.Add(day.Key + "=" + string.Join(",", blocks.ToArray()));
            }
            days.Sort(StringComparer.Ordinal);
            return string.Join(";", days.ToArray());
        }

        private List<List<KeyValuePair<string, string>>> TableRows(string tableName)
        {
            string name = tableName ?? "";
            if (!_inbioTables.ContainsKey(name))
            {
                _inbioTables[name] = new List<List<KeyValuePair<string, string>>>();
            }
            return _inbioTables[name];
        }

        private static List<string> SplitRecords(string data)
        {
            return (data ?? "").Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(r => r.Trim() != "" && r.Trim() != "*").ToList();
        }

        private static List<KeyValuePair<string, string>> ParseRecord(string record)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (string part in record.Split(new[] { '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                {
                    fields.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                }
            }
            return fields;
        }

        private static string FieldOf(List<KeyValuePair<string, string>> row, string name)
        {
            foreach (KeyValuePair<string, string> field in row)
            {
                if (string.Equals(field.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return field.Value;
                }
            }
            return "";
        }

        private static bool Matches(List<KeyValuePair<string, string>> row, List<KeyValuePair<string, string>> condition)
        {
            return condition.All(c => FieldOf(row, c.Key) == c.Value);
        }

        // A row replaces the row with the same key: Pin and AuthorizeTimezoneId in userauthorize, the first field elsewhere.
        private void UpsertRow(string tableName, List<KeyValuePair<string, string>> row)
        {
            if (row.Count == 0)
            {
                return;
            }
            List<KeyValuePair<string, string>> key = string.Equals(tableName, "userauthorize", StringComparison.OrdinalIgnoreCase)
                ? row.Where(f => f.Key.Equals("Pin", StringComparison.OrdinalIgnoreCase) || f.Key.Equals("AuthorizeTimezoneId", StringComparison.OrdinalIgnoreCase)).ToList()
                : new List<KeyValuePair<string, string>> { row[0] };
            List<List<KeyValuePair<string, string>>> rows = TableRows(tableName);
            int index = rows.FindIndex(r => Matches(r, key));
            if (index >= 0)
            {
                rows[index] = row;
            }
            else
            {
                rows.Add(row);
            }
        }

        // The rows as the controller gives them: a header line of the field names, then one comma-separated line a row.
        private string SelectRows(string tableName, string fields, string filter)
        {
            List<List<KeyValuePair<string, string>>> rows = TableRows(tableName);
            List<string> names;
            if (string.IsNullOrEmpty(fields) || fields.Trim() == "*")
            {
                names = InbioTableFields.ContainsKey(tableName ?? "") ? InbioTableFields[tableName].Split(',').ToList() : new List<string>();
                foreach (List<KeyValuePair<string, string>> row in rows)
                {
                    foreach (KeyValuePair<string, string> field in row)
                    {
                        if (!names.Contains(field.Key, StringComparer.OrdinalIgnoreCase))
                        {
                            names.Add(field.Key);
                        }
                    }
                }
            }
            else
            {
                names = fields.Split(new[] { ',', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            }

            List<KeyValuePair<string, string>> condition = ParseRecord((filter ?? "").Replace("\r", "").Replace("\n", ""));
            List<string> lines = new List<string> { string.Join(",", names.ToArray()) };
            foreach (List<KeyValuePair<string, string>> row in rows)
            {
                if (Matches(row, condition))
                {
                    lines.Add(string.Join(",", names.Select(n => FieldOf(row, n)).ToArray()));
                }
            }
            return string.Join("\r\n", lines.ToArray());
        }

        private int AuthorizedDoors(int pin)
        {
            int doors = 0;
            foreach (List<KeyValuePair<string, string>> row in TableRows("userauthorize"))
            {
                if (FieldOf(row, "Pin") == pin.ToString())
                {
                    doors |= ToInt(FieldOf(row, "AuthorizeDoorId"), 0);
                }
            }
            return doors;
        }

        private static string Field(string[] fields, int index, string defaultValue)
        {
            return fields.Length > index && fields[index].Trim() != "" ? fields[index].Trim() : defaultValue;
        }

        private static int ToInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        #endregion

        #endregion
    }
}
