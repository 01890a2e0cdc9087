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

        public void AddUserToDevice(string idDevice, string idEmployee, int doorsInBio, int privilege, int hasPassword, int hasCard, int hasFingerPrint, int hasFace, int hasPalm, int hasAccess, int number)
        {
            throw new NotImplementedException();
        }

        public void AddVisitorToDevice(string idVisitor, string idDevice, int doorsInBio, int privilege, int hasPassword, int hasCard, int hasFingerPrint, int hasFace, int hasPalm, int hasAccess, int number)
        {
            throw new NotImplementedException();
        }

        public void DelUserInDevice(string idDevice, string idEmployee)
        {
            throw new NotImplementedException();
        }

        public void DelVisitorInDevice(string idVisitor, string idDevice)
        {
            throw new NotImplementedException();
        }

        public void DeleteAllUsersInDevice(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetUsersInDevice(string idDevice, int p2)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsInDevice(string idDevice, int p2)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTaskManagementByCode(string code)
        {
            throw new NotImplementedException();
        }

        public DataTable getDevicesInSameAccessZone(string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
