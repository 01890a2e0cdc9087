using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Employees
    {
        #region Properties

        public EmployeeMoviments EmpMoviments { get; set; }

        public bool HasAccess { get; set; }

        public string IdEmployees { get; set; }

        #endregion

        #region Methods

        public bool HasEmployeeAccess(int enrollNumber, string idDevice, DateTime movimentDate, int verifyMethod, Doors accessDoor, bool allowAccessOnHolidays, bool allowAccessOnVacations, bool allowAccessOnAbsences, bool accessDoneByDoor, int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, bool checkParkingLotsAccess, int doorID, int tnaEvent, int eventType, int attState, string workCode, bool verifyQualeno, bool flag)
        {
            throw new NotImplementedException();
        }

        public bool LoadEmployeeData(int number)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
