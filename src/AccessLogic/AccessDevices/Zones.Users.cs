using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public partial class Zones
    {
        #region Methods

        public DataTable getAccessZonesByCode(string code)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllAccessZonesDevices(string idAccessZones)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
