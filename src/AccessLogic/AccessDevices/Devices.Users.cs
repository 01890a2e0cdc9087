/*
 * Keeps the link tables that record which employees and visitors are stored on each terminal, and
 * under which user number. It also reads those sets back, looks up a task by its code and finds
 * the terminals that share an access zone. The two add methods treat a (terminal, number) pair as
 * a slot: they delete whatever row holds it, then insert the new one. Only those two methods catch
 * and log exceptions. Every other method lets data-layer exceptions reach the caller.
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
        #region Methods

        /// <summary>
        /// Regista que o funcionário (pelo número) está no terminal, e com que dados lá foi posto.
        /// </summary>
        public void AddUserToDevice(string idDevice, string idEmployee, int doorsInBio, int privilege, int hasPassword, int hasCard, int hasFingerPrint, int hasFace, int hasPalm, int hasAccess, int number)
        {
            // Exceptions from either statement are logged and swallowed, so the caller gets no
            // signal that the registration was not stored.
            try
            {
                // Deleting by terminal and number first turns the insert into an overwrite. If
                // slot 15 on terminal D held employee A and employee B is now sent with number 15,
                // A's row is removed and B's row is written.
                _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesDevices WHERE idDevices = @p0 AND number = @p1", idDevice, number);
                // The parameter list follows the column order, not the method's argument order:
                // number is the last argument but binds to @p2. The int flags are stored exactly
                // as given.
                _dataLayer.ExecuteNonQuery(@"INSERT INTO EmployeesDevices (idDevices, idEmployees, number, doorsInBio, privilege, hasPassword, hasCard, hasFingerPrint, hasFace, hasPalm, hasAccess)
                    VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    idDevice, idEmployee, number, doorsInBio, privilege, hasPassword, hasCard, hasFingerPrint, hasFace, hasPalm, hasAccess);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AddUserToDevice " + ex);
            }
        }

        /// <summary>
        /// Regista que o visitante (pelo número) está no terminal, e com que dados lá foi posto.
        /// </summary>
        public void AddVisitorToDevice(string idVisitor, string idDevice, int doorsInBio, int privilege, int hasPassword, int hasCard, int hasFingerPrint, int hasFace, int hasPalm, int hasAccess, int number)
        {
            try
            {
                // Same slot overwrite as for employees. Note that this method takes idVisitor
                // before idDevice, the reverse of AddUserToDevice.
                _dataLayer.ExecuteNonQuery("DELETE FROM VisitorsDevices WHERE idDevices = @p0 AND number = @p1", idDevice, number);
                _dataLayer.ExecuteNonQuery(@"INSERT INTO VisitorsDevices (idDevices, idVisitors, number, doorsInBio, privilege, hasPassword, hasCard, hasFingerPrint, hasFace, hasPalm, hasAccess)
                    VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    idDevice, idVisitor, number, doorsInBio, privilege, hasPassword, hasCard, hasFingerPrint, hasFace, hasPalm, hasAccess);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AddVisitorToDevice " + ex);
            }
        }

        /// <summary>
        /// Removes every row of this employee on the terminal, whatever number it was stored under.
        /// </summary>
        public void DelUserInDevice(string idDevice, string idEmployee)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesDevices WHERE idDevices = @p0 AND idEmployees = @p1", idDevice, idEmployee);
        }

        public void DelVisitorInDevice(string idVisitor, string idDevice)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM VisitorsDevices WHERE idDevices = @p0 AND idVisitors = @p1", idDevice, idVisitor);
        }

        /// <summary>
        /// Esquece todos os funcionários e visitantes registados no terminal.
        /// </summary>
        public void DeleteAllUsersInDevice(string idDevice)
        {
            // The two deletes run as separate statements. If the visitor delete throws, the
            // employee rows are already gone.
            _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesDevices WHERE idDevices = @p0", idDevice);
            _dataLayer.ExecuteNonQuery("DELETE FROM VisitorsDevices WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// Os funcionários registados no terminal.
        /// </summary>
        public DataTable GetUsersInDevice(string idDevice, int p2)
        {
            // The inner join drops link rows whose employee no longer exists in Employees. The id
            // is aliased Id_Employees for readers of the table.
            return _dataLayer.GetDataTable(@"SELECT e.idEmployees AS Id_Employees, e.number, e.name, e.enable, e.identityTicketDate, ed.doorsInBio, ed.privilege
                FROM EmployeesDevices ed JOIN Employees e ON e.idEmployees = ed.idEmployees WHERE ed.idDevices = @p0 ORDER BY e.number", idDevice);
        }

        /// <summary>
        /// Os visitantes registados no terminal.
        /// </summary>
        public DataTable GetVisitorsInDevice(string idDevice, int p2)
        {
            // visitorNumber is also exposed as number, so code written for the employee table can
            // read the same column name.
            return _dataLayer.GetDataTable(@"SELECT v.idVisitors, v.visitorNumber, v.visitorNumber AS number, v.name, v.active, v.allowAcess, vd.doorsInBio
                FROM VisitorsDevices vd JOIN Visitors v ON v.idVisitors = vd.idVisitors WHERE vd.idDevices = @p0 ORDER BY v.visitorNumber", idDevice);
        }

        /// <summary>
        /// A tarefa com o código (enviada aos terminais como utilizador com o seu nome e cartão).
        /// </summary>
        public DataTable GetTaskManagementByCode(string code)
        {
            // Exact match on code, which can return zero or several rows.
            return _dataLayer.GetDataTable("SELECT idTaskManagement, code, name, card FROM TaskManagement WHERE code = @p0", code);
        }

        /// <summary>
        /// Os terminais das zonas de acesso a que o terminal pertence.
        /// </summary>
        public DataTable getDevicesInSameAccessZone(string idDevice)
        {
            // The self-join returns every terminal that shares at least one zone with idDevice,
            // including idDevice itself. DISTINCT collapses terminals that share several zones.
            // The result is empty if the terminal is in no zone.
            return _dataLayer.GetDataTable(@"SELECT DISTINCT other.idDevices FROM AccessZonesDevices mine
                JOIN AccessZonesDevices other ON other.idAccessZones = mine.idAccessZones WHERE mine.idDevices = @p0", idDevice);
        }

        #endregion
    }
}
