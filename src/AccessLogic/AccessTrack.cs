/*
 * Builds one instance of each access entity and device class on a single shared DataLayerAccess,
 * so callers reach them all through one object. The constructor fills every property and loads the
 * configuration parameters once, so Param holds the values read at construction. The methods check
 * the licensed user count, write audit rows and return display text unchanged.
 */
using System;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic
{
    /// <summary>
    /// Every property is set by the constructor, and none stays null unless a caller reassigns it.
    /// </summary>
    public class AccessTrack
    {
        #region Properties

        public AccessTimeZone AccessTimeZone { get; set; }

        public Acounts Acounts { get; set; }

        public CardRequisition CardRequisition { get; set; }

        public Cards Cards { get; set; }

        /// <summary>
        /// The object handed to every member. HasReachedUsersLimit and addSystemAudit also query
        /// through it directly.
        /// </summary>
        public DataLayerAccess DataLayer { get; set; }

        public DeviceRestrictTimezone DeviceRestrictTimezone { get; set; }

        public DevicesSchedules DevicesSchedules { get; set; }

        public Devices Devs { get; set; }

        public Doors Doors { get; set; }

        public EmployeeMoviments EmployeeMoviments { get; set; }

        public Employees Employees { get; set; }

        public Faces Faces { get; set; }

        public FingerPrints FingerPrints { get; set; }

        public Gates Gates { get; set; }

        public Groups Groups { get; set; }

        public Holidays Holidays { get; set; }

        public Moviments Moviments { get; set; }

        public Parameters Param { get; set; }

        public ParkingLotSensors ParkingLotSensors { get; set; }

        public ParkingLots ParkingLots { get; set; }

        public ParkingLotsPanels ParkingLotsPanels { get; set; }

        public Schedules Schedules { get; set; }

        public Spaces Spaces { get; set; }

        public Users Users { get; set; }

        public VisitorMoviments VisitorMoviments { get; set; }

        public Visitors Visitors { get; set; }

        public Zones Zones { get; set; }

        #endregion

        #region Constructor

        public AccessTrack(DataLayerAccess dataLayer)
        {
            DataLayer = dataLayer;
            AccessTimeZone = new AccessTimeZone(dataLayer);
            Acounts = new Acounts(dataLayer);
            CardRequisition = new CardRequisition(dataLayer);
            Cards = new Cards(dataLayer);
            DeviceRestrictTimezone = new DeviceRestrictTimezone(dataLayer);
            DevicesSchedules = new DevicesSchedules(dataLayer);
            Devs = new Devices(dataLayer);
            Doors = new Doors(dataLayer);
            EmployeeMoviments = new EmployeeMoviments(dataLayer);
            Employees = new Employees(dataLayer);
            Faces = new Faces(dataLayer);
            FingerPrints = new FingerPrints(dataLayer);
            Gates = new Gates(dataLayer);
            Groups = new Groups(dataLayer);
            Holidays = new Holidays(dataLayer);
            Moviments = new Moviments(dataLayer);
            Param = new Parameters(dataLayer);
            // Loaded only here, so later changes to the configuration in the database are not seen
            // until Param is reloaded or replaced.
            Param.LoadAccessConfigurationParameters();
            ParkingLotSensors = new ParkingLotSensors(dataLayer);
            ParkingLots = new ParkingLots(dataLayer);
            ParkingLotsPanels = new ParkingLotsPanels(dataLayer);
            Schedules = new Schedules(dataLayer);
            Spaces = new Spaces(dataLayer);
            Users = new Users(dataLayer);
            VisitorMoviments = new VisitorMoviments(dataLayer);
            Visitors = new Visitors(dataLayer);
            Zones = new Zones(dataLayer);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Verificação da licença: os funcionários (userType 0) ou visitantes na base de dados contra o número licenciado
        /// guardado por Devices.UpdatePushServerLicence. Sem licença guardada, o limite está atingido.
        /// </summary>
        public bool HasReachedUsersLimit(int userType)
        {
            // Only the licence row with id 1 is read.
            object licensedUsers = DataLayer.ExecuteScalar("SELECT numberUsers FROM PushServerLicence WHERE idPushServerLicence = 1");
            if (licensedUsers == null)
            {
                // Without a stored licence, the user count is never queried and the limit counts
                // as reached.
                return true;
            }
            // userType 0 counts employees, and any other value counts visitors. This method has no
            // try block, so a query error reaches the caller.
            object users = DataLayer.ExecuteScalar(userType == 0 ? "SELECT COUNT(*) FROM Employees" : "SELECT COUNT(*) FROM Visitors");
            // The limit is reached when the count equals the licence. With a licence of 50, 50
            // users gives true and 49 gives false.
            return Convert.ToInt32(users) >= Convert.ToInt32(licensedUsers);
        }

        /// <summary>
        /// Texto traduzido: não há recursos de tradução, devolve o próprio texto.
        /// </summary>
        public string Rm_GetString(string text, string className)
        {
            // Returns the text unchanged whatever className is passed.
            return text;
        }

        public void addSystemAudit(string idAuditType, string description, string idUser, string detail)
        {
            try
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the audit row
                // was written.
                DataLayer.ExecuteNonQuery("INSERT INTO SystemAudit (idAuditType, description, idUser, detail) VALUES (@p0, @p1, @p2, @p3)",
                    idAuditType, description, idUser, detail);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("addSystemAudit " + ex);
            }
        }

        #endregion
    }
}
