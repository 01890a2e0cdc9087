using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessEntities;
using DataLayer;
using DeviceConnections;
using KimaldiKeyboardManager;

namespace AccessLogic.AccessDevices
{
    public partial class Devices
    {
        private DataLayerAccess _dataLayer;
        private Hashtable _allDevices;
        private DataTable _dtDevices;

        public enum DeviceType
        {
            AC1,
            AStarC3,
            AStarC4,
            AStarV3,
            AnvizA350Duo,
            AnvizA350DuoSL,
            AnvizA500,
            AnvizA535TD,
            AshT990,
            Barrier,
            Bio5,
            C3_GYJ,
            CardReader3KeysOK,
            ControlCardKimaldi,
            DA320FRLive,
            EM03,
            EM05,
            EM10,
            EM10Brasil,
            EM10Small,
            EM10_2,
            EM10_4,
            EM200,
            Eco1CQ,
            Eco1µFPCQ,
            Eco2EPCQ,
            Eco2FPPµ,
            Eco2FPµ,
            Eco2FPµCV2,
            Eco2QPPµ,
            Eco2QPµCV2,
            EcoFPCQ,
            EcoPC,
            EcoQPC,
            EcoTPC,
            Entry_GW03,
            F5,
            FM200,
            HikVision,
            HorusFMicro,
            HorusFMicroPlus,
            HorusFMini,
            HorusFMiniPlus,
            INBIOPRO10,
            Inbio160,
            Inbio160Plus,
            Inbio260,
            Inbio260Pro,
            Inbio460,
            Inbio460Plus,
            Inbio460Pro,
            Inbio5,
            KDLMonoFace,
            KimaldiKeyboard,
            LprDahua,
            LprHikVision,
            M5,
            ML01,
            ML10,
            ML10Small,
            ML10_2,
            ML10_3,
            ML10_Idemia,
            ML10a,
            MR8iB,
            Moon,
            Mx8_Face,
            NoDevices,
            ProATouch,
            Rfid7000,
            SFA820Plus,
            SIM,
            SIMFacil,
            SLK20R,
            SUPREMA,
            Sti_DH_T5,
            SynergyJ99,
            TCPR3,
            TCPXA,
            TD350,
            TOPLines,
            TopazD,
            TopazR,
            TopazT,
            UrmetIn,
            VirdiSmartLight
        }

        #region Properties

        /// <summary>
        /// Um DeviceConnection por equipamento da base de dados, pela chave idDevices, com as definições da sua linha.
        /// </summary>
        public Hashtable AllDevices
        {
            get
            {
                if (_allDevices == null)
                {
                    _allDevices = BuildAllDevices();
                }
                return _allDevices;
            }
            set { _allDevices = value; }
        }

        public DataTable DtDevices
        {
            get
            {
                if (_dtDevices == null)
                {
                    _dtDevices = GetAllDevices();
                }
                return _dtDevices;
            }
            set { _dtDevices = value; }
        }

        #endregion

        #region Constructor

        public Devices(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public static string GetDeviceName(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public static Devices.DeviceType GetDeviceType(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public static Devices.DeviceType GetDeviceType(DeviceConnection.DevicesType devicesType)
        {
            throw new NotImplementedException();
        }

        public static string GetDeviceTypeOids(DeviceConnection.DevicesType devicesType)
        {
            throw new NotImplementedException();
        }

        public static FingerPrints.FPrintType GetFingerPrintType(Devices.DeviceType deviceType)
        {
            throw new NotImplementedException();
        }

        public static bool IsParkingLotControler(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public static bool MustDeviceProcessMoviments(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public void AddDevicesInbioTriggerEvents(string idDevice, DateTime date, int doorId, int eventType, int inOutState, int verifyMode)
        {
            throw new NotImplementedException();
        }

        public void AssociateDeviceTimeZone(string idDevice, string idTimeZones)
        {
            throw new NotImplementedException();
        }

        public void CleanPushServer()
        {
            throw new NotImplementedException();
        }

        public void DenyAccess(string idDevice, DeviceConnection device, int relayDenyNumber)
        {
            throw new NotImplementedException();
        }

        private Hashtable BuildAllDevices()
        {
            Hashtable devices = new Hashtable();
            foreach (DataRow row in DtDevices.Rows)
            {
                DeviceConnection device = new DeviceConnection(row["idDevices"].ToString(), row["name"].ToString(), row["ip"].ToString(), Convert.ToInt32(row["port"]),
                    (DeviceConnection.DevicesType)Enum.Parse(typeof(DeviceConnection.DevicesType), row["devicesType"].ToString()),
                    row["timeTrackDevicesType"] == DBNull.Value ? DeviceConnection.TimeTrackDevicesType.None : (DeviceConnection.TimeTrackDevicesType)Enum.Parse(typeof(DeviceConnection.TimeTrackDevicesType), row["timeTrackDevicesType"].ToString()),
                    Convert.ToBoolean(row["isAdms"]));
                device.Enable = Convert.ToBoolean(row["enable"]);
                device.MachineNumber = Convert.ToInt32(row["machineNumber"]);
                device.DeviceTimeZone = row["deviceTimeZone"].ToString();
                device.CommunicationLogin = row["communicationLogin"].ToString();
                device.CommunicationPassword = row["communicationPassword"].ToString();
                devices.Add(device.IdDevice, device);
            }
            return devices;
        }

        public DataTable GetAllDevices()
        {
            return _dataLayer.GetDataTable("SELECT * FROM Devices ORDER BY name");
        }

        public DataTable GetAllEnableDevices()
        {
            throw new NotImplementedException();
        }

        public KeyboardManager.AutenticationType GetAutenticationType(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesById(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesByIdAnviz(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesByIp(string ip)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesByNumber(string number)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesBySerialNumber(string serialNumber)
        {
            throw new NotImplementedException();
        }

        public DataTable GetFactoryRegisterVehicles()
        {
            throw new NotImplementedException();
        }

        public DataTable GetInbioDoorName(string idDevice, int doorID)
        {
            throw new NotImplementedException();
        }

        public bool GrantAccess(string idDevice, DeviceConnection device, int relayNumber, int p4)
        {
            throw new NotImplementedException();
        }

        public void InsertDeviceAlert(string idDevice, string message, DateTime date)
        {
            throw new NotImplementedException();
        }

        public bool IsGetFacesSet(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public bool IsGetFingerPrintsSet(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public bool IsGetPalmSet(DataTable dtDevices, string idDevice)
        {
            throw new NotImplementedException();
        }

        public bool IsTimeZoneDevice(DeviceConnection device)
        {
            throw new NotImplementedException();
        }

        public void UpdateDevicesLastCommunication(string idDevice)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Guarda o número de utilizadores licenciados, que AccessTrack.HasReachedUsersLimit verifica.
        /// </summary>
        public void UpdatePushServerLicence(int numberUsers, int numberUsersCloud)
        {
            _dataLayer.ExecuteNonQuery("REPLACE INTO PushServerLicence (idPushServerLicence, numberUsers, numberUsersCloud, updatedAt) VALUES (1, @p0, @p1, NOW())",
                numberUsers, numberUsersCloud);
        }

        public string getDeviceName(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable getDevicesInbioConfigurations(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable getDevicesTickets(string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
