using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public partial class Zones
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Zones(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void AddDevicesInbioAuthorizations(string idDevice, string strData)
        {
            throw new NotImplementedException();
        }

        public void DeleteDevicesInbioAuthorizations(string idDevicesInbioAuthorizations)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllAccessZonesEnabled()
        {
            throw new NotImplementedException();
        }

        public DataTable GetDevicesInbioAuthorizations(string idDevice)
        {
            throw new NotImplementedException();
        }

        public void UpdateAccessZoneLastOpenCloseStatus(string idAccessZones, int status)
        {
            throw new NotImplementedException();
        }

        public DataTable getAccessZonesByDevice(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable getAccessZonesById(string idAccessZones)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
