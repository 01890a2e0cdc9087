using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class EmployeeMoviments : Moviments
    {
        #region Constructor

        public EmployeeMoviments(DataLayerAccess dataLayer) : base(dataLayer)
        {
        }

        public EmployeeMoviments(DataLayerAccess dataLayer, string idEmployee, int day, int month, int year, DateTime date, string movimentType, string idDevice, string p9, bool p10, string movimentMotive, Doors door, string doorMovimentType, int doorID, bool isTimeDoor, bool isAccessDevice, int eventType, string workCode) : base(dataLayer)
        {
        }

        public EmployeeMoviments(DataLayerAccess dataLayer, string idEmployee, int day, int month, int year, DateTime date, string movimentType, string idDevice, string p9, bool p10, string movimentMotive, Doors door, string doorMovimentType, int doorID, bool isTimeDoor, bool isAccessDevice, bool p17, int eventType, string workCode) : base(dataLayer)
        {
        }

        #endregion

        #region Methods

        public void AddMoveDB()
        {
            throw new NotImplementedException();
        }

        public void AddMovimentsLogs(string idEmployee, DateTime date, int day, int month, int year, int verifyMethod, string idDevice, string idDoor, string doorMovimentType)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeALLMovimentsFromintervalTime(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeesLastMoviment(string idDevicesList)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastEmployeeMovimentsOfDate(string idEmployee, int count, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastMovimentFromDateTime(int count, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public bool IsDuplicatedMovimentLog(int enrollNumber, DateTime movimentDate)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
