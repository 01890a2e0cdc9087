/*
 * Manages the terminal list. It lazily loads the Devices table into a DataTable and builds a
 * Hashtable of DeviceConnection objects keyed by idDevices, with the settings from each row. It
 * maps connection types to terminal models, fingerprint formats and type ids, and reads
 * per-terminal flags from a passed table or from the database. It opens access and deny relays,
 * and records time zones, InBio events, alerts and licence counts. Building AllDevices also
 * reloads the cached DtDevices, so both come from one query. The static lookups go through
 * FindDevice on whatever table the caller passes, and each lookup has its own default for a
 * missing terminal.
 */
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
        /// <summary>
        /// Injected at construction. Every query in the class goes through it.
        /// </summary>
        private DataLayerAccess _dataLayer;
        /// <summary>
        /// Cache behind AllDevices. It stays null until first read or until set, and
        /// CleanPushServer checks it directly.
        /// </summary>
        private Hashtable _allDevices;
        /// <summary>
        /// Cache behind DtDevices. BuildAllDevices overwrites it.
        /// </summary>
        private DataTable _dtDevices;

        /// <summary>
        /// The members take implicit values from their position. Inserting a member renumbers every
        /// member after it for any code that uses the numeric value.
        /// </summary>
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
            /// <summary>
            /// Fallback returned for an unknown terminal and for any connection type GetDeviceType
            /// does not map.
            /// </summary>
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
                // Assigning null through the setter forces a rebuild from the database on the next
                // read.
                if (_allDevices == null)
                {
                    // The build also replaces _dtDevices, so reading AllDevices for the first time
                    // refreshes DtDevices too.
                    _allDevices = BuildAllDevices();
                }
                return _allDevices;
            }
            // The setter assigns the value given, so a caller can inject its own table and bypass
            // the database.
            set { _allDevices = value; }
        }

        public DataTable DtDevices
        {
            get
            {
                // Loaded once and then reused. Changes made in the database are not seen until
                // null is assigned.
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

        /// <summary>
        /// Nothing is queried here. Tables load on first use of the properties.
        /// </summary>
        public Devices(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        #region Device types

        /// <summary>
        /// O nome do terminal na tabela de terminais; vazio se não está lá.
        /// </summary>
        public static string GetDeviceName(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            // A missing terminal gives an empty string rather than null.
            return row == null ? string.Empty : row["name"].ToString();
        }

        /// <summary>
        /// O modelo do terminal na tabela de terminais, pelo tipo de ligação (devicesType) da sua linha.
        /// </summary>
        public static Devices.DeviceType GetDeviceType(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            // An id not in the table is reported as NoDevices instead of throwing.
            if (row == null)
            {
                return DeviceType.NoDevices;
            }
            // Enum.Parse throws if the devicesType text is not a DevicesType name.
            return GetDeviceType((DeviceConnection.DevicesType)Enum.Parse(typeof(DeviceConnection.DevicesType), row["devicesType"].ToString()));
        }

        /// <summary>
        /// O modelo de terminal de um tipo de ligação; os tipos de ligação sem modelo próprio são NoDevices (terminal genérico).
        /// </summary>
        public static Devices.DeviceType GetDeviceType(DeviceConnection.DevicesType devicesType)
        {
            // Many connection types collapse onto one model. For example, W_SERIES and WIEGAND
            // both return Inbio160, and XPASS returns SUPREMA.
            switch (devicesType)
            {
                case DeviceConnection.DevicesType.SERIES_500:
                case DeviceConnection.DevicesType.SERIES_500_95:
                    return DeviceType.Barrier;
                case DeviceConnection.DevicesType.KIMALDI:
                case DeviceConnection.DevicesType.ControlCardKimaldi:
                    return DeviceType.ControlCardKimaldi;
                case DeviceConnection.DevicesType.KIMALDI_KEYBOARD_T9:
                case DeviceConnection.DevicesType.KimaldiKeyboard:
                    return DeviceType.KimaldiKeyboard;
                case DeviceConnection.DevicesType.OC_SERIES:
                case DeviceConnection.DevicesType.W_SERIES:
                case DeviceConnection.DevicesType.J_SERIES:
                case DeviceConnection.DevicesType.SERIES_800C:
                case DeviceConnection.DevicesType.WIEGAND:
                case DeviceConnection.DevicesType.W100B:
                case DeviceConnection.DevicesType.Inbio160:
                    return DeviceType.Inbio160;
                case DeviceConnection.DevicesType.Inbio460:
                    return DeviceType.Inbio460;
                case DeviceConnection.DevicesType.Inbio5:
                    return DeviceType.Inbio5;
                case DeviceConnection.DevicesType.C3:
                case DeviceConnection.DevicesType.inBioC3:
                case DeviceConnection.DevicesType.inBioC3T:
                case DeviceConnection.DevicesType.Inbio260:
                    return DeviceType.Inbio260;
                case DeviceConnection.DevicesType.Inbio:
                case DeviceConnection.DevicesType.inBio:
                case DeviceConnection.DevicesType.inBioEth:
                case DeviceConnection.DevicesType.inBioLock:
                case DeviceConnection.DevicesType.InBioCard:
                case DeviceConnection.DevicesType.InBioWithCard:
                    return DeviceType.ProATouch;
                case DeviceConnection.DevicesType.INNER_BIO260_PLAFORM:
                case DeviceConnection.DevicesType.Inbio260Pro:
                    return DeviceType.Inbio260Pro;
                case DeviceConnection.DevicesType.INNER_UF:
                    return DeviceType.Inbio460Pro;
                case DeviceConnection.DevicesType.RONVIEW:
                case DeviceConnection.DevicesType.UHFREADER200:
                case DeviceConnection.DevicesType.UHFREADER292:
                case DeviceConnection.DevicesType.UHFREADER300:
                case DeviceConnection.DevicesType.UHFREADERONLY:
                case DeviceConnection.DevicesType.UHFREADERONLY2:
                    return DeviceType.Rfid7000;
                case DeviceConnection.DevicesType.SUPREMA:
                case DeviceConnection.DevicesType.Suprema:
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
                    return DeviceType.SUPREMA;
                case DeviceConnection.DevicesType.HorusFMicro:
                    return DeviceType.HorusFMicro;
                case DeviceConnection.DevicesType.HorusFMicroPlus:
                    return DeviceType.HorusFMicroPlus;
                case DeviceConnection.DevicesType.HorusFMini:
                    return DeviceType.HorusFMini;
                case DeviceConnection.DevicesType.HorusFMiniPlus:
                    return DeviceType.HorusFMiniPlus;
                case DeviceConnection.DevicesType.TopazD:
                    return DeviceType.TopazD;
                case DeviceConnection.DevicesType.TopazR:
                    return DeviceType.TopazR;
                case DeviceConnection.DevicesType.TopazT:
                    return DeviceType.TopazT;
                case DeviceConnection.DevicesType.AnvizA350Duo:
                    return DeviceType.AnvizA350Duo;
                case DeviceConnection.DevicesType.AnvizA350DuoSL:
                    return DeviceType.AnvizA350DuoSL;
                case DeviceConnection.DevicesType.AnvizA535TD:
                    return DeviceType.AnvizA535TD;
                case DeviceConnection.DevicesType.X938:
                    return DeviceType.UrmetIn;
                case DeviceConnection.DevicesType.ANVIZ_M2:
                    return DeviceType.AnvizA500;
                case DeviceConnection.DevicesType.VIRDI:
                case DeviceConnection.DevicesType.Virdi:
                    return DeviceType.VirdiSmartLight;
                case DeviceConnection.DevicesType.LPR:
                case DeviceConnection.DevicesType.ANVIZ_CX2_PRO:
                case DeviceConnection.DevicesType.ANVIZ_FACIAL_SQ1:
                    return DeviceType.LprHikVision;
                case DeviceConnection.DevicesType.LPR2:
                    return DeviceType.LprDahua;
                case DeviceConnection.DevicesType.PCBOX_TV:
                    return DeviceType.Sti_DH_T5;
                // Any connection type not listed, including types added to DevicesType later,
                // falls here.
                default:
                    return DeviceType.NoDevices;
            }
        }

        /// <summary>
        /// O id (Oid) do modelo do terminal de um tipo de ligação: o valor da coluna type dos terminais desse modelo
        /// e o tipo dos cartões lidos nele; "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2" para um modelo desconhecido.
        /// Só os modelos que GetDeviceType devolve.
        /// </summary>
        public static string GetDeviceTypeOids(DeviceConnection.DevicesType devicesType)
        {
            // Goes through GetDeviceType first, so BIOLITE maps to SUPREMA and gets the SUPREMA
            // id. Every other model, NoDevices included, takes the default string.
            switch (GetDeviceType(devicesType))
            {
                case DeviceType.SUPREMA: return "424325e1-33d0-4f6c-b9fb-830f97f8743a";
                case DeviceType.Inbio260: return "304014cd-fdd7-4996-ad41-fdcd0e1455f0";
                case DeviceType.ProATouch: return "57da021f-b2a9-4104-93c2-f4a38d73524b";
                default: return "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2";
            }
        }

        /// <summary>
        /// O formato das impressões digitais do modelo: Suprema nos terminais Suprema e nos do servidor de eventos Suprema,
        /// Biokey (ZKTeco) nos restantes (GetDeviceType não devolve os leitores ML, de formato Identix).
        /// </summary>
        public static FingerPrints.FPrintType GetFingerPrintType(Devices.DeviceType deviceType)
        {
            // Only the Suprema, Horus, Topaz and three Anviz models listed use the Suprema format.
            // NoDevices and every other model return Biokey.
            switch (deviceType)
            {
                case DeviceType.SUPREMA:
                case DeviceType.HorusFMicro:
                case DeviceType.HorusFMicroPlus:
                case DeviceType.HorusFMini:
                case DeviceType.HorusFMiniPlus:
                case DeviceType.TopazD:
                case DeviceType.TopazR:
                case DeviceType.TopazT:
                case DeviceType.AnvizA350Duo:
                case DeviceType.AnvizA350DuoSL:
                case DeviceType.AnvizA535TD:
                    return FingerPrints.FPrintType.Suprema;
                default:
                    return FingerPrints.FPrintType.Biokey;
            }
        }

        #endregion

        #region Device settings

        public static bool IsParkingLotControler(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            // A missing terminal counts as not a parking-lot controller. A NULL column makes
            // Convert.ToBoolean throw InvalidCastException.
            return row != null && Convert.ToBoolean(row["isParkingLotControler"]);
        }

        /// <summary>
        /// Indica se é a aplicação que decide o acesso e abre a porta nos movimentos do terminal (e não o próprio terminal).
        /// </summary>
        public static bool MustDeviceProcessMoviments(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            // Unlike the other flags, a missing terminal counts as true, so the application
            // processes its movements.
            return row == null || Convert.ToBoolean(row["mustProcessMoviments"]);
        }

        /// <summary>
        /// Instance method, but it uses only the table passed in. A missing row gives false.
        /// </summary>
        public bool IsGetFacesSet(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            return row != null && Convert.ToBoolean(row["getFaces"]);
        }

        /// <summary>
        /// Same pattern as IsGetFacesSet, for the getFingerPrints column.
        /// </summary>
        public bool IsGetFingerPrintsSet(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            return row != null && Convert.ToBoolean(row["getFingerPrints"]);
        }

        /// <summary>
        /// Same pattern, for the getPalm column.
        /// </summary>
        public bool IsGetPalmSet(DataTable dtDevices, string idDevice)
        {
            DataRow row = FindDevice(dtDevices, idDevice);
            return row != null && Convert.ToBoolean(row["getPalm"]);
        }

        /// <summary>
        /// Indica se o terminal guarda horários (time zones) para os utilizadores.
        /// </summary>
        public bool IsTimeZoneDevice(DeviceConnection device)
        {
            if (device == null)
            {
                // A null connection is treated as a terminal without time zones.
                return false;
            }
            // Queries the database on every call instead of using DtDevices, so it sees the
            // current value of the column.
            DataTable dt = GetDevicesById(device.IdDevice);
            return dt != null && dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["isTimeZoneDevice"]);
        }

        /// <summary>
        /// A forma de identificação no teclado Kimaldi do terminal.
        /// </summary>
        public KeyboardManager.AutenticationType GetAutenticationType(string idDevice)
        {
            // aRFIDCard is kept when the row is missing or the stored text cannot be parsed.
            KeyboardManager.AutenticationType autenticationType = KeyboardManager.AutenticationType.aRFIDCard;
            try
            {
                object value = _dataLayer.ExecuteScalar("SELECT autenticationType FROM Devices WHERE idDevices = @p0", idDevice);
                // A DBNull result becomes an empty string, which Enum.Parse rejects. The catch
                // then keeps the default.
                if (value != null)
                {
                    autenticationType = (KeyboardManager.AutenticationType)Enum.Parse(typeof(KeyboardManager.AutenticationType), value.ToString());
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetAutenticationType " + idDevice, ex);
            }
            return autenticationType;
        }

        #endregion

        #region Device rows

        private Hashtable BuildAllDevices()
        {
            Hashtable devices = new Hashtable();
            // Refreshing _dtDevices here keeps DtDevices and the connection map in step.
            _dtDevices = GetAllDevices();
            foreach (DataRow row in _dtDevices.Rows)
            {
                // An unknown devicesType makes Enum.Parse throw, which aborts the whole build. A
                // NULL timeTrackDevicesType becomes None.
                DeviceConnection device = new DeviceConnection(row["idDevices"].ToString(), row["name"].ToString(), row["ip"].ToString(), Convert.ToInt32(row["port"]),
                    (DeviceConnection.DevicesType)Enum.Parse(typeof(DeviceConnection.DevicesType), row["devicesType"].ToString()),
                    row["timeTrackDevicesType"] == DBNull.Value ? DeviceConnection.TimeTrackDevicesType.None : (DeviceConnection.TimeTrackDevicesType)Enum.Parse(typeof(DeviceConnection.TimeTrackDevicesType), row["timeTrackDevicesType"].ToString()),
                    Convert.ToBoolean(row["isAdms"]));
                device.Enable = Convert.ToBoolean(row["enable"]);
                device.MachineNumber = Convert.ToInt32(row["machineNumber"]);
                device.DeviceTimeZone = row["deviceTimeZone"].ToString();
                device.CommunicationLogin = row["communicationLogin"].ToString();
                device.CommunicationPassword = row["communicationPassword"].ToString();
                device.DeleteMovimentsAfterImport = Convert.ToBoolean(row["deleteMovimentsAfterImport"]);
                device.IsIntegrated = Convert.ToBoolean(row["isIntegrated"]);
                device.NeedCardConversion = Convert.ToBoolean(row["needCardConversion"]);
                device.NeedSentTwoCards = Convert.ToBoolean(row["needSentTwoCards"]);
                device.NumberToAddTwoCards = Convert.ToInt32(row["numberToAddTwoCards"]);
                device.SupremaMode = Convert.ToInt32(row["supremaMode"]);
                device.UseGroups = Convert.ToBoolean(row["useGroups"]);
                device.IsTimeDevice = Convert.ToBoolean(row["isTimeDevice"]);
                // Hashtable.Add throws if the same idDevices appears twice.
                devices.Add(device.IdDevice, device);
            }
            return devices;
        }

        public DataTable GetAllDevices()
        {
            // ip is also returned as ipAddress, so readers using either name find it.
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices ORDER BY name");
        }

        public DataTable GetAllEnableDevices()
        {
            // Only rows whose enable column equals 1.
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices WHERE enable = 1 ORDER BY name");
        }

        public DataTable GetDevicesById(string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// O terminal Anviz pelo id que o seu evento traz (o idDevices do terminal).
        /// </summary>
        public DataTable GetDevicesByIdAnviz(string idDevice)
        {
            // Anviz events carry the idDevices itself, so this is a plain lookup by id.
            return GetDevicesById(idDevice);
        }

        public DataTable GetDevicesByIp(string ip)
        {
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices WHERE ip = @p0 ORDER BY name", ip);
        }

        /// <summary>
        /// O terminal pelo seu número (machineNumber, o TerminalID dos eventos Virdi).
        /// </summary>
        public DataTable GetDevicesByNumber(string number)
        {
            // The string is bound as is and compared with machineNumber by the database.
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices WHERE machineNumber = @p0 ORDER BY name", number);
        }

        public DataTable GetDevicesBySerialNumber(string serialNumber)
        {
            return _dataLayer.GetDataTable("SELECT *, ip AS ipAddress FROM Devices WHERE serialNumber = @p0 ORDER BY name", serialNumber);
        }

        public string getDeviceName(string idDevice)
        {
            object name = _dataLayer.ExecuteScalar("SELECT name FROM Devices WHERE idDevices = @p0", idDevice);
            // A missing row gives an empty string.
            return name == null ? string.Empty : name.ToString();
        }

        public void UpdateDevicesLastCommunication(string idDevice)
        {
            try
            {
                // NOW() uses the database server clock, not the application's clock.
                _dataLayer.ExecuteNonQuery("UPDATE Devices SET lastCommunication = NOW() WHERE idDevices = @p0", idDevice);
            }
            catch (Exception ex)
            {
                // A failed timestamp update is only logged. The caller continues.
                global::AccessUtils.AccessUtils.Log.Error("UpdateDevicesLastCommunication " + idDevice, ex);
            }
        }

        private static DataRow FindDevice(DataTable dtDevices, string idDevice)
        {
            // Single quotes are doubled so an apostrophe in the id stays inside the
            // DataTable.Select literal. A null id is treated as an empty string instead of
            // throwing.
            DataRow[] rows = dtDevices.Select("idDevices = '" + (idDevice ?? string.Empty).Replace("'", "''") + "'");
            // If several rows match, the first one is used.
            return rows.Length > 0 ? rows[0] : null;
        }

        #endregion

        #region Relays

        /// <summary>
        /// Abre o relé do terminal durante openTime segundos (-1: o tempo de abertura do terminal, releaseTime).
        /// </summary>
        public bool GrantAccess(string idDevice, DeviceConnection device, int relayNumber, int openTime)
        {
            try
            {
                if (device == null)
                {
                    global::AccessUtils.AccessUtils.Log.Warn("GrantAccess: device " + idDevice + " is not in the devices list");
                    // A terminal missing from the connection map is logged as a warning and
                    // reported as not opened.
                    return false;
                }
                // A positive openTime is used as given. Zero or -1 falls back to the terminal's
                // releaseTime. For example, openTime 5 opens for 5, while -1 with releaseTime 3
                // opens for 3.
                bool opened = device.UnlockDoor(openTime > 0 ? openTime : GetReleaseTime(idDevice), relayNumber);
                global::AccessUtils.AccessUtils.Log.Debug("GrantAccess " + device.Name + " relay " + relayNumber + ": " + opened);
                return opened;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GrantAccess " + idDevice, ex);
            }
            // Reached only when an exception was caught. The caller sees false, the same as a
            // failed unlock.
            return false;
        }

        /// <summary>
        /// Sinaliza o acesso negado no relé de negação do terminal, se a porta o tem.
        /// </summary>
        public void DenyAccess(string idDevice, DeviceConnection device, int relayDenyNumber)
        {
            try
            {
                // A relayDenyNumber of 0 or less means the door has no deny relay, and nothing is
                // switched.
                if (device != null && relayDenyNumber > 0)
                {
                    // The deny relay stays on for the terminal's releaseTime. The result of
                    // UnlockDoor is ignored.
                    device.UnlockDoor(GetReleaseTime(idDevice), relayDenyNumber);
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("DenyAccess " + idDevice, ex);
            }
        }

        private int GetReleaseTime(string idDevice)
        {
            object releaseTime = _dataLayer.ExecuteScalar("SELECT releaseTime FROM Devices WHERE idDevices = @p0", idDevice);
            // A missing row gives 0. A NULL column makes Convert.ToInt32 throw, which GrantAccess
            // and DenyAccess catch and log.
            return releaseTime == null ? 0 : Convert.ToInt32(releaseTime);
        }

        #endregion

        #region Time zones, InBio, alerts, tickets

        /// <summary>
        /// Regista que o horário foi enviado ao terminal.
        /// </summary>
        public void AssociateDeviceTimeZone(string idDevice, string idTimeZones)
        {
            try
            {
                // REPLACE INTO first deletes any row that collides on a primary or unique key,
                // then inserts the new row.
                _dataLayer.ExecuteNonQuery("REPLACE INTO DevicesTimeZones (idDevices, idTimeZones) VALUES (@p0, @p1)", idDevice, idTimeZones);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AssociateDeviceTimeZone " + idDevice, ex);
            }
        }

        /// <summary>
        /// As portas do controlador InBio, por número de porta: o nome, se marcam ponto/acesso e que relé abrir nas entradas e saídas.
        /// </summary>
        public DataTable getDevicesInbioConfigurations(string idDevice)
        {
            // Rows are ordered by doorNumber, so callers can walk the doors in numbering order.
            return _dataLayer.GetDataTable("SELECT * FROM DevicesInbioConfigurations WHERE idDevices = @p0 ORDER BY doorNumber", idDevice);
        }

        public DataTable GetInbioDoorName(string idDevice, int doorID)
        {
            // Returns no rows if the door has no configuration.
            return _dataLayer.GetDataTable("SELECT doorName FROM DevicesInbioConfigurations WHERE idDevices = @p0 AND doorNumber = @p1", idDevice, doorID);
        }

        /// <summary>
        /// Guarda um evento do InBio que não dispara a abertura das outras portas da zona.
        /// </summary>
        public void AddDevicesInbioTriggerEvents(string idDevice, DateTime date, int doorId, int eventType, int inOutState, int verifyMode)
        {
            try
            {
                // Each event gets a new GUID key. The event date is the one the caller passes.
                _dataLayer.ExecuteNonQuery("INSERT INTO DevicesInbioTriggerEvents (idDevicesInbioTriggerEvents, idDevices, date, doorId, eventType, inOutState, verifyMode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    Guid.NewGuid().ToString(), idDevice, date, doorId, eventType, inOutState, verifyMode);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AddDevicesInbioTriggerEvents " + idDevice, ex);
            }
        }

        public void InsertDeviceAlert(string idDevice, string message, DateTime date)
        {
            try
            {
                // Stores the date supplied by the caller, not the database clock.
                _dataLayer.ExecuteNonQuery("INSERT INTO DevicesAlerts (idDevicesAlerts, idDevices, message, date) VALUES (@p0, @p1, @p2, @p3)",
                    Guid.NewGuid().ToString(), idDevice, message, date);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("InsertDeviceAlert " + idDevice, ex);
            }
        }

        /// <summary>
        /// A impressora de talões do terminal: o driver, a impressora de cada botão e o modelo do talão.
        /// </summary>
        public DataTable getDevicesTickets(string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT * FROM DevicesTickets WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// As viaturas registadas na fábrica (cargas e descargas), que o painel PC Box TV mostra.
        /// </summary>
        public DataTable GetFactoryRegisterVehicles()
        {
            // Oldest arrival first.
            return _dataLayer.GetDataTable("SELECT * FROM FactoryRegisterVehicles ORDER BY arriveTime");
        }

        /// <summary>
        /// Pára os servidores push dos terminais ADMS carregados, libertando as suas portas.
        /// </summary>
        public void CleanPushServer()
        {
            try
            {
                // If AllDevices was never built, there are no push servers to stop, and the map is
                // not built here.
                if (_allDevices == null)
                {
                    return;
                }
                foreach (DeviceConnection device in _allDevices.Values)
                {
                    // Only ADMS connections that started a push server are stopped.
                    if (device.IsAdms && device._pushServer != null)
                    {
                        // The catch sits outside the loop, so an exception on one server leaves
                        // the remaining servers running.
                        device._pushServer.stopService();
                    }
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("CleanPushServer", ex);
            }
        }

        #endregion

        /// <summary>
        /// Guarda o número de utilizadores licenciados, que AccessTrack.HasReachedUsersLimit verifica.
        /// </summary>
        public void UpdatePushServerLicence(int numberUsers, int numberUsersCloud)
        {
            // The fixed key 1 keeps a single licence row, and each call overwrites both counts.
            _dataLayer.ExecuteNonQuery("REPLACE INTO PushServerLicence (idPushServerLicence, numberUsers, numberUsersCloud) VALUES (1, @p0, @p1)",
                numberUsers, numberUsersCloud);
        }

        #endregion
    }
}
