using System;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic
{
    public class AccessTrack
    {
        #region Properties

        public AccessTimeZone AccessTimeZone { get; set; }

        public Acounts Acounts { get; set; }

        public CardRequisition CardRequisition { get; set; }

        public Cards Cards { get; set; }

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
        }

        #endregion

        #region Methods

        public bool HasReachedUsersLimit(int userType)
        {
            throw new NotImplementedException();
        }

        public string Rm_GetString(string text, string className)
        {
            throw new NotImplementedException();
        }

        public void addSystemAudit(string idAuditType, string description, string idUser, string detail)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
