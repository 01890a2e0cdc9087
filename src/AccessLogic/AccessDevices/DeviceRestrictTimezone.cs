using System;

namespace AccessLogic.AccessDevices
{
    public class DeviceRestrictTimezone
    {
        #region Methods

        public string GetFirstDeviceRestrictTimezone(string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
