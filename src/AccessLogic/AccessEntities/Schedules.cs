using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Schedules
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Schedules(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public DataTable GetTimeZonesEmployeesSchedulesFromEmployeeAndDevice(string idEmployee, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(string idEmployee, DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesEmployeesSchedulesToSync(DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(string idGroups, DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesGroupsSchedulesDate(string idGroups, string idDevice, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesGroupsSchedulesToSync(DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesVisitorsSchedulesDate(string idVisitor, string idDevice, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTimeZonesVisitorsSchedulesToSync(DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
