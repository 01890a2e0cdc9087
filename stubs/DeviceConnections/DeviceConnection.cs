// Stand-in for the DeviceConnections library: the access terminals (ZKTeco, InBio, Suprema, Virdi, Anviz,
// Kimaldi, UHF readers, LPR cameras, people counters, LED panels) and their vendor SDKs. One plain class for
// every device type, talking one text line at a time to whatever listens at the device's Ip:Port (README).

using System;
using System.Collections;
using System.Data;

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

        #region Methods

        public bool CheckConnection()
        {
            throw new NotImplementedException();
        }

        public bool ClearAdministrators()
        {
            throw new NotImplementedException();
        }

        public bool ClearAllData()
        {
            throw new NotImplementedException();
        }

        public bool ClearCountPeople()
        {
            throw new NotImplementedException();
        }

        public bool ClearLog(bool p1, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public bool ConnectCOM()
        {
            throw new NotImplementedException();
        }

        public bool ConnectEthernet()
        {
            throw new NotImplementedException();
        }

        public bool DeleteEnrollData(int enrollNumber, int backupNumber)
        {
            throw new NotImplementedException();
        }

        public bool Disconnect()
        {
            throw new NotImplementedException();
        }

        public void EnableDevice(bool enable)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllUserInfo(bool getFingerPrints, bool getFace, bool getPalm)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            throw new NotImplementedException();
        }

        public DataTable GetGeneralLogData(bool p1, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public bool InbioData(int type, string tableName, string data, string filter, string options, ref string result)
        {
            throw new NotImplementedException();
        }

        public void InitSDK()
        {
            throw new NotImplementedException();
        }

        public string ReadCardWithReturn()
        {
            throw new NotImplementedException();
        }

        public string ReadConfig()
        {
            throw new NotImplementedException();
        }

        public string ReadSystemInfo()
        {
            throw new NotImplementedException();
        }

        public bool RefreshData()
        {
            throw new NotImplementedException();
        }

        public bool Restart()
        {
            throw new NotImplementedException();
        }

        public string ScreenShot(string path)
        {
            throw new NotImplementedException();
        }

        public bool SendInbioInformation()
        {
            throw new NotImplementedException();
        }

        public void SendPictureLedPanel(int window, int width, int height, string picturePath)
        {
            throw new NotImplementedException();
        }

        public bool SendStaticTextLedPanel(int window, string text, string textColor, int font, int width, int height)
        {
            throw new NotImplementedException();
        }

        public void SendTextLedPanel(int window, string text, string textColor, int font)
        {
            throw new NotImplementedException();
        }

        public void SetAccessPeriodOfTime(DateTime start1, DateTime stop1, DateTime start2, DateTime stop2, DateTime start3, DateTime stop3)
        {
            throw new NotImplementedException();
        }

        public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool hasAccess, int privilege, string cardNumber, int fingerCount, byte[] fingerPrints, int customID, int timezone, DataTable faces)
        {
            throw new NotImplementedException();
        }

        public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool hasAccess, int privilege, uint cardNumber, int fingerCount, byte[] fingerPrints, int customID, int timezone, byte[] face)
        {
            throw new NotImplementedException();
        }

        public bool SetConfigurations(bool deletePhoto, bool saveLog, bool useCompression, string identifyScore, string verifyScore, string downloadMode, string finger, string locale)
        {
            throw new NotImplementedException();
        }

        public bool SetDeviceTime(string deviceTimeZone)
        {
            throw new NotImplementedException();
        }

        public bool SetEnrollData(int enrollNumber, int fingerIndex, int flag, string template, int password)
        {
            throw new NotImplementedException();
        }

        public bool SetEnrollData(int enrollNumber, int fingerIndex, int flag, string template, int password, byte[] templateBytes)
        {
            throw new NotImplementedException();
        }

        public void SetFace(int machineNumber, int enrollNumber, int faceIndex, string template, int length)
        {
            throw new NotImplementedException();
        }

        public bool SetTZInfo(int numberTimeZones, Hashtable schedules)
        {
            throw new NotImplementedException();
        }

        public void SetUserAuthorize(string pin, string timezone, int doors)
        {
            throw new NotImplementedException();
        }

        public bool SetUserInfo(int enrollNumber, string name, string password, int privilege, bool enabled, string card, bool hasAccess, string group, string startDate, string endDate)
        {
            throw new NotImplementedException();
        }

        public bool SetUserTZ(int enrollNumber, ArrayList timezones)
        {
            throw new NotImplementedException();
        }

        public byte[] StartEnrollWithReturn(int p1, int p2)
        {
            throw new NotImplementedException();
        }

        public void StartRealTimeReads()
        {
            throw new NotImplementedException();
        }

        public void StopRealTimeReads()
        {
            throw new NotImplementedException();
        }

        public bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            throw new NotImplementedException();
        }

        public bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            throw new NotImplementedException();
        }

        public bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            throw new NotImplementedException();
        }

        public bool SupremaRemoveDoor()
        {
            throw new NotImplementedException();
        }

        public void SwitchRelay(string idDevice, int relayNumber, bool state)
        {
            throw new NotImplementedException();
        }

        public bool UnlockDoor(int p1, int doorNumber)
        {
            throw new NotImplementedException();
        }

        public void WriteToLCD(int line, int column, string text)
        {
            throw new NotImplementedException();
        }

        public bool deleteInbioEvents(string value)
        {
            throw new NotImplementedException();
        }

        public bool deleteInbioMultiCard(string index, string group)
        {
            throw new NotImplementedException();
        }

        public string getDoorName()
        {
            throw new NotImplementedException();
        }

        public bool setInbioEvents(string value)
        {
            throw new NotImplementedException();
        }

        public bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            throw new NotImplementedException();
        }

        public bool setInbioParameters(string value)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
