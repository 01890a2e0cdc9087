using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public partial class Zones
    {
        #region Methods

        /// <summary>
        /// A zona de acesso com o código.
        /// </summary>
        public DataTable getAccessZonesByCode(string code)
        {
            return _dataLayer.GetDataTable("SELECT idAccessZones, code FROM AccessZones WHERE code = @p0", code);
        }

        /// <summary>
        /// Os terminais da zona de acesso, com o seu tipo.
        /// </summary>
        public DataTable GetAllAccessZonesDevices(string idAccessZones)
        {
            return _dataLayer.GetDataTable(@"SELECT d.idDevices, d.name, d.type, d.devicesType FROM AccessZonesDevices azd
                JOIN Devices d ON d.idDevices = azd.idDevices WHERE azd.idAccessZones = @p0", idAccessZones);
        }

        #endregion
    }
}
