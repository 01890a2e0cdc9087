using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Employees
    {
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

        public string AddOrUpdateEmployee(int number, string name, int p3, DateTime p4, string p5, string p6, string p7, DateTime p8, string p9, string p10, string p11, DateTime p12, string p13, string p14, string p15, string p16, string p17, string p18, string p19, string p20, string p21, string p22, string p23, string p24, string p25, string p26, string p27, string p28, string p29, string p30, bool p31, string p32, string p33, bool p34, string p35, string p36, bool p37, DateTime p38, bool p39, bool p40, string p41, int p42, string p43, string p44, string p45, string p46, DateTime p47, DateTime p48, DateTime p49, DateTime p50, bool p51)
        {
            throw new NotImplementedException();
        }

        public DataTable DB_GetEmployeeTimeZone(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public void DelAllEmployeeRfidCards(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public void DeleteEmployeesToDelete(string number)
        {
            throw new NotImplementedException();
        }

        public void DeleteEmployeesToReactivate(string number)
        {
            throw new NotImplementedException();
        }

        public void DeleteUsersToProcess(string idUsersToProcess, string message)
        {
            throw new NotImplementedException();
        }

        public bool EmployeeExists(int number, string password)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllEmployees(string idState)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployee(string idEmployee, bool flag)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeByRfidCardNumber(string cardNumber, bool flag)
        {
            throw new NotImplementedException();
        }

        public int GetEmployeeEnrollEmployeeByRfidCard(string cardNumber)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeFromDeviceNumber(int number, bool flag1, bool flag2)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeFromNumber(int number, bool flag1, bool flag2)
        {
            throw new NotImplementedException();
        }

        public string GetEmployeeGroupFromNumber(int number)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeTag(string tagNumber)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeesDependencies(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeesToDelete()
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeesToReactivate()
        {
            throw new NotImplementedException();
        }

        public Hashtable GetExistentAccessUsers(bool flag)
        {
            throw new NotImplementedException();
        }

        public int GetIdEmployee(string cardNumber, string password)
        {
            throw new NotImplementedException();
        }

        public string GetIdEmployee(int number, bool flag)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTagOfEmployee(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public DataTable GetUsersToProcess()
        {
            throw new NotImplementedException();
        }

        public void UpdateEmployee(string idEmployee, bool hasAccess)
        {
            throw new NotImplementedException();
        }

        public void UpdateEmployeePassword(string idEmployee, string password)
        {
            throw new NotImplementedException();
        }

        public DataTable getAllAptitudeExamsEmployee(string idEmployee)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
