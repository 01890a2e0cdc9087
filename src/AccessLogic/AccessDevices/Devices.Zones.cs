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

        public void AddCountPeople(string idDevice, int numberEntries, int numberExits, int type)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCountPeople(string idDevice, DateTime start, DateTime end, string p4)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCountPeopleType(string idDevice, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public void UpdateCountPeopleCount(string idCountPeople, int numberEntries, int numberExits)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastCountPeopleRegisterByDevices(string idDevicesList)
        {
            throw new NotImplementedException();
        }

        public void AddAccessZonesCapacityLog(string idAccessZones, int isOpen, int registerCapacity, int maxCapacity)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesLedPanelMessages(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllDevicesOpenTimeZones()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
