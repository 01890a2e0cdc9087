using System;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class DeviceRestrictTimezone
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public DeviceRestrictTimezone(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public string GetFirstDeviceRestrictTimezone(string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
