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

        /// <summary>
        /// Os horários (idTimeZones, startDate, endDate, doorsInBio) do funcionário no terminal.
        /// </summary>
        public DataTable GetTimeZonesEmployeesSchedulesFromEmployeeAndDevice(string idEmployee, string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT idTimeZones, startDate, endDate, doorsInBio, devicePrivilege FROM EmployeesSchedules WHERE idEmployees = @p0 AND idDevices = @p1 ORDER BY startDate",
                idEmployee, idDevice);
        }

        /// <summary>
        /// Os horários do funcionário no terminal em vigor na data.
        /// </summary>
        public DataTable GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(string idEmployee, DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT idTimeZones, startDate, endDate, doorsInBio, devicePrivilege FROM EmployeesSchedules WHERE idEmployees = @p0 AND idDevices = @p1 AND startDate <= @p2 AND endDate >= @p2 ORDER BY startDate",
                idEmployee, idDevice, date);
        }

        /// <summary>
        /// Os funcionários com horário no terminal em vigor na data, para lhe serem enviados.
        /// </summary>
        public DataTable GetTimeZonesEmployeesSchedulesToSync(DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable(@"SELECT e.idEmployees, e.number, e.enable, e.identityTicketDate, s.idTimeZones, s.devicePrivilege, s.doorsInBio
                FROM EmployeesSchedules s JOIN Employees e ON e.idEmployees = s.idEmployees WHERE s.idDevices = @p0 AND s.startDate <= @p1 AND s.endDate >= @p1 ORDER BY e.number",
                idDevice, date);
        }

        /// <summary>
        /// Os horários do grupo no terminal em vigor na data.
        /// </summary>
        public DataTable GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(string idGroups, DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT idTimeZones, startDate, endDate, doorsInBio FROM GroupsSchedules WHERE idGroups = @p0 AND idDevices = @p1 AND startDate <= @p2 AND endDate >= @p2 ORDER BY startDate",
                idGroups, idDevice, date);
        }

        public DataTable GetTimeZonesGroupsSchedulesDate(string idGroups, string idDevice, DateTime date)
        {
            return GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(idGroups, date, idDevice);
        }

        /// <summary>
        /// Os grupos com horário no terminal em vigor na data.
        /// </summary>
        public DataTable GetTimeZonesGroupsSchedulesToSync(DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT DISTINCT idGroups FROM GroupsSchedules WHERE idDevices = @p0 AND startDate <= @p1 AND endDate >= @p1",
                idDevice, date);
        }

        /// <summary>
        /// Os horários do visitante no terminal em vigor na data.
        /// </summary>
        public DataTable GetTimeZonesVisitorsSchedulesDate(string idVisitor, string idDevice, DateTime date)
        {
            return _dataLayer.GetDataTable("SELECT idTimeZones, startDate, endDate, doorsInBio FROM VisitorsSchedules WHERE idVisitors = @p0 AND idDevices = @p1 AND startDate <= @p2 AND endDate >= @p2 ORDER BY startDate",
                idVisitor, idDevice, date);
        }

        /// <summary>
        /// Os visitantes com horário no terminal em vigor na data, para lhe serem enviados.
        /// </summary>
        public DataTable GetTimeZonesVisitorsSchedulesToSync(DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable(@"SELECT v.idVisitors, v.visitorNumber AS number, v.active, v.allowAcess, s.idTimeZones, s.doorsInBio
                FROM VisitorsSchedules s JOIN Visitors v ON v.idVisitors = s.idVisitors WHERE s.idDevices = @p0 AND s.startDate <= @p1 AND s.endDate >= @p1 ORDER BY v.visitorNumber",
                idDevice, date);
        }

        #endregion
    }
}
