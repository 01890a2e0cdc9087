/*
 * Keeps the Employees table and its side tables in step with the terminals, using parameterised
 * SQL on the shared data layer. It looks employees up by number, terminal number, RFID card or
 * tag, and it inserts and updates employee rows. It also serves work queues of numbers to delete
 * or reactivate and of cards to process. Queue readers return the pending rows and the matching
 * Delete methods take them off, so a caller reads, acts on the terminals, then deletes. Scalar
 * lookups log and swallow exceptions and return "-1", -1 or an empty string, while DataTable
 * lookups let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Employees
    {
        /// <summary>
        /// Used by every query here and by the access checks of the same class, and set once by the
        /// constructor.
        /// </summary>
        private DataLayerAccess _dataLayer;

        #region Properties

        #endregion

        #region Constructor

        public Employees(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adiciona o funcionário com o número, ou actualiza o que já o tem; devolve o idEmployees, ou "-1" em erro.
        /// </summary>
        public string AddOrUpdateEmployee(int number, string name, int p3, DateTime p4, string p5, string p6, string p7, DateTime p8, string p9, string p10, string p11, DateTime p12, string p13, string p14, string p15, string p16, string p17, string p18, string p19, string p20, string p21, string p22, string p23, string password, string p25, string p26, string p27, string p28, string p29, string p30, bool enable, string p32, string p33, bool p34, string p35, string p36, bool p37, DateTime p38, bool p39, bool p40, string p41, int p42, string p43, string p44, string p45, string p46, DateTime p47, DateTime p48, DateTime p49, DateTime p50, bool p51)
        {
            try
            {
                // Matching is by employee number only, so a second call with the same number
                // updates that row instead of adding another; of all the arguments, only number,
                // name, password and enable reach the database.
                string idEmployee = GetIdEmployee(number, false);
                if (idEmployee == "-1")
                {
                    // A new employee gets a fresh GUID string as idEmployees, which is the value
                    // returned and the key the other queries here filter on.
                    idEmployee = Guid.NewGuid().ToString();
                    _dataLayer.ExecuteNonQuery("INSERT INTO Employees (idEmployees, number, name, password, enable) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        idEmployee, number, name, password, enable);
                }
                else
                {
                    // An existing row keeps its id and number; only name, password and enable are
                    // overwritten.
                    _dataLayer.ExecuteNonQuery("UPDATE Employees SET name = @p1, password = @p2, enable = @p3 WHERE idEmployees = @p0",
                        idEmployee, name, password, enable);
                }
                return idEmployee;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AddOrUpdateEmployee " + ex);
                // A failure in either statement is logged and reported as "-1", the same value
                // GetIdEmployee gives for no employee, so callers must treat "-1" as no id.
                return "-1";
            }
        }

        /// <summary>
        /// O horário (idTimezones) do funcionário em vigor hoje.
        /// </summary>
        public DataTable DB_GetEmployeeTimeZone(string idEmployee)
        {
            // NOW() comes from the database server's clock, and a schedule counts when it lies
            // between startDate and endDate inclusive; if several overlap, the earliest-starting
            // one comes first.
            return _dataLayer.GetDataTable("SELECT idTimeZones AS idTimezones FROM EmployeesSchedules WHERE idEmployees = @p0 AND NOW() BETWEEN startDate AND endDate ORDER BY startDate",
                idEmployee);
        }

        public void DelAllEmployeeRfidCards(string idEmployee)
        {
            // Removes every RFID card row of the employee, after which GetEmployeeByRfidCardNumber
            // and GetIdEmployee(card, password) find nothing for those cards.
            _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesRfidCards WHERE idEmployees = @p0", idEmployee);
        }

        /// <summary>
        /// Retira o número da fila de funcionários a apagar dos terminais.
        /// </summary>
        public void DeleteEmployeesToDelete(string number)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesToDelete WHERE number = @p0", number);
        }

        /// <summary>
        /// Retira o número da fila de funcionários a reactivar nos terminais.
        /// </summary>
        public void DeleteEmployeesToReactivate(string number)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM EmployeesToReactivate WHERE number = @p0", number);
        }

        /// <summary>
        /// Retira o cartão da fila de utilizadores a processar, guardando a mensagem do resultado.
        /// </summary>
        public void DeleteUsersToProcess(string idUsersToProcess, string message)
        {
            try
            {
                // The row is kept, marked deleted = 1 with the result message, and that is enough
                // for GetUsersToProcess, which filters on deleted = 0, to stop returning it.
                _dataLayer.ExecuteNonQuery("UPDATE UsersToProcess SET deleted = 1, message = @p1 WHERE idUsersToProcess = @p0",
                    idUsersToProcess, message);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("DeleteUsersToProcess " + ex);
            }
        }

        /// <summary>
        /// Diz se há um funcionário activo com o número e a password.
        /// </summary>
        public bool EmployeeExists(int number, string password)
        {
            try
            {
                // Only rows with enable = 1 count, so an inactive employee with the right password
                // gets false; a database error also gives false, the same as no match.
                object count = _dataLayer.ExecuteScalar("SELECT COUNT(*) FROM Employees WHERE number = @p0 AND password = @p1 AND enable = 1", number, password);
                return Convert.ToInt32(count) > 0;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("EmployeeExists " + ex);
                return false;
            }
        }

        public DataTable GetAllEmployees(string idState)
        {
            // idEmployees comes back twice, once aliased as id, with rows in employee-number
            // order.
            return _dataLayer.GetDataTable("SELECT idEmployees AS id, idEmployees, number, name FROM Employees WHERE idState = @p0 ORDER BY number", idState);
        }

        public DataTable GetEmployee(string idEmployee, bool flag)
        {
            // enable and hasAccess come back as separate columns; LoadEmployeeData requires both
            // to be true.
            return _dataLayer.GetDataTable("SELECT idEmployees, number, name, password, enable, hasAccess FROM Employees WHERE idEmployees = @p0", idEmployee);
        }

        /// <summary>
        /// O funcionário que tem o cartão RFID.
        /// </summary>
        public DataTable GetEmployeeByRfidCardNumber(string cardNumber, bool flag)
        {
            // An inner join, so a card with no matching employee gives no row; if the card number
            // is on several rows, each matching employee comes back.
            return _dataLayer.GetDataTable("SELECT e.idEmployees, e.number, e.name, e.enable FROM Employees e JOIN EmployeesRfidCards c ON c.idEmployees = e.idEmployees WHERE c.number = @p0",
                cardNumber);
        }

        /// <summary>
        /// O número do funcionário que tem o cartão RFID, ou -1.
        /// </summary>
        public int GetEmployeeEnrollEmployeeByRfidCard(string cardNumber)
        {
            try
            {
                DataTable dtEmployee = GetEmployeeByRfidCardNumber(cardNumber, false);
                // When the card matches more than one employee, only the first row is used.
                if (dtEmployee.Rows.Count > 0)
                {
                    // The employee number is returned, not idEmployees.
                    return Convert.ToInt32(dtEmployee.Rows[0]["number"]);
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetEmployeeEnrollEmployeeByRfidCard " + ex);
            }
            // -1 stands both for no matching card and for an error while reading.
            return -1;
        }

        /// <summary>
        /// O funcionário pelo número que usa nos terminais (deviceNumber); com onlyEnabled, só se estiver activo.
        /// </summary>
        public DataTable GetEmployeeFromDeviceNumber(int number, bool flag1, bool onlyEnabled)
        {
            // Same query as GetEmployeeFromNumber but matched on deviceNumber instead of number;
            // the name is also returned as devicename.
            return _dataLayer.GetDataTable("SELECT idEmployees, number, deviceNumber, name, name AS devicename, password, enable, hasAccess FROM Employees WHERE deviceNumber = @p0 AND (enable = 1 OR @p1 = 0)",
                number, onlyEnabled);
        }

        /// <summary>
        /// O funcionário pelo número; com onlyEnabled, só se estiver activo.
        /// </summary>
        public DataTable GetEmployeeFromNumber(int number, bool flag1, bool onlyEnabled)
        {
            // With onlyEnabled false, @p1 = 0 is true and the enable filter drops out; with true,
            // only enable = 1 rows match. LoadEmployeeData passes false, so an inactive employee
            // is still found and then denied as inactive rather than as not identified.
            return _dataLayer.GetDataTable("SELECT idEmployees, number, deviceNumber, name, name AS devicename, password, enable, hasAccess FROM Employees WHERE number = @p0 AND (enable = 1 OR @p1 = 0)",
                number, onlyEnabled);
        }

        /// <summary>
        /// O número do primeiro grupo do funcionário, ou vazio sem grupo (o chamador usa então o número do funcionário).
        /// </summary>
        public string GetEmployeeGroupFromNumber(int number)
        {
            try
            {
                // Groups are sorted by group number and LIMIT 1 keeps the lowest, so an employee
                // in groups 4 and 12 gets "4".
                object groupNumber = _dataLayer.ExecuteScalar("SELECT g.number FROM Groups g JOIN GroupsEmployees ge ON ge.idGroups = g.idGroups JOIN Employees e ON e.idEmployees = ge.idEmployees WHERE e.number = @p0 ORDER BY g.number LIMIT 1",
                    number);
                // An employee with no group gives a null scalar, returned as an empty string, and
                // an error gives the same empty string.
                return groupNumber == null ? string.Empty : groupNumber.ToString();
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetEmployeeGroupFromNumber " + ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// O funcionário da tag UHF.
        /// </summary>
        public DataTable GetEmployeeTag(string tagNumber)
        {
            return _dataLayer.GetDataTable("SELECT idEmployees, number FROM EmployeesTags WHERE number = @p0", tagNumber);
        }

        public DataTable GetEmployeesDependencies(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT indexNumber, number FROM EmployeesDependencies WHERE idEmployees = @p0 ORDER BY indexNumber", idEmployee);
        }

        public DataTable GetEmployeesToDelete()
        {
            // Every pending number is returned unfiltered; a number leaves this queue only through
            // DeleteEmployeesToDelete.
            return _dataLayer.GetDataTable("SELECT number FROM EmployeesToDelete");
        }

        public DataTable GetEmployeesToReactivate()
        {
            // Pending numbers stay here until DeleteEmployeesToReactivate removes them.
            return _dataLayer.GetDataTable("SELECT number FROM EmployeesToReactivate");
        }

        /// <summary>
        /// Os números dos funcionários (e, com withVisitors, dos visitantes) que já existem, com o seu id.
        /// </summary>
        public Hashtable GetExistentAccessUsers(bool withVisitors)
        {
            // Keys are int numbers and values are id strings.
            Hashtable users = new Hashtable();
            try
            {
                foreach (DataRow row in _dataLayer.GetDataTable("SELECT number, idEmployees FROM Employees").Rows)
                {
                    // Indexer assignment overwrites, so a repeated number keeps the id of the last
                    // row read.
                    users[Convert.ToInt32(row["number"])] = row["idEmployees"].ToString();
                }
                if (withVisitors)
                {
                    // Visitors are read after employees, so a visitor number equal to an employee
                    // number replaces that employee's id with the visitor's.
                    foreach (DataRow row in _dataLayer.GetDataTable("SELECT visitorNumber, idVisitors FROM Visitors").Rows)
                    {
                        users[Convert.ToInt32(row["visitorNumber"])] = row["idVisitors"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // On error, the table is returned as far as it was filled: empty, or with
                // employees but no visitors.
                global::AccessUtils.AccessUtils.Log.Error("GetExistentAccessUsers " + ex);
            }
            return users;
        }

        /// <summary>
        /// O número do funcionário com o cartão e a password, ou -1.
        /// </summary>
        public int GetIdEmployee(string cardNumber, string password)
        {
            try
            {
                // Card and password must match on the same employee; the result is the employee
                // number, or -1 when nothing matches or on error.
                object number = _dataLayer.ExecuteScalar("SELECT e.number FROM Employees e JOIN EmployeesRfidCards c ON c.idEmployees = e.idEmployees WHERE c.number = @p0 AND e.password = @p1",
                    cardNumber, password);
                return number == null ? -1 : Convert.ToInt32(number);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetIdEmployee " + ex);
                return -1;
            }
        }

        /// <summary>
        /// O idEmployees do funcionário com o número, ou "-1".
        /// </summary>
        public string GetIdEmployee(int number, bool flag)
        {
            try
            {
                // AddOrUpdateEmployee relies on the "-1" from this lookup to choose between insert
                // and update.
                object idEmployee = _dataLayer.ExecuteScalar("SELECT idEmployees FROM Employees WHERE number = @p0", number);
                return idEmployee == null ? "-1" : idEmployee.ToString();
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetIdEmployee " + ex);
                return "-1";
            }
        }

        public DataTable GetTagOfEmployee(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT number FROM EmployeesTags WHERE idEmployees = @p0", idEmployee);
        }

        /// <summary>
        /// Os cartões por processar: activar (activeOrDisable 0) ou desactivar nos terminais da zona de acesso do código.
        /// </summary>
        public DataTable GetUsersToProcess()
        {
            // Oldest first by createdAt, so cards are handled in the order they were queued.
            return _dataLayer.GetDataTable("SELECT idUsersToProcess, card, code, activeOrDisable FROM UsersToProcess WHERE deleted = 0 ORDER BY createdAt");
        }

        public void UpdateEmployee(string idEmployee, bool hasAccess)
        {
            // Sets only hasAccess; LoadEmployeeData also requires enable before an employee counts
            // as having access.
            _dataLayer.ExecuteNonQuery("UPDATE Employees SET hasAccess = @p1 WHERE idEmployees = @p0", idEmployee, hasAccess);
        }

        public void UpdateEmployeePassword(string idEmployee, string password)
        {
            _dataLayer.ExecuteNonQuery("UPDATE Employees SET password = @p1 WHERE idEmployees = @p0", idEmployee, password);
        }

        public DataTable getAllAptitudeExamsEmployee(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT exameDate, expirationDate FROM EmployeesAptitudeExams WHERE idEmployees = @p0", idEmployee);
        }

        #endregion
    }
}
