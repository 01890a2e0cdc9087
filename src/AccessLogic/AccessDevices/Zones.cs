/*
 * Data access for access zones and for the InBio authorizations held back while a zone is full.
 * Authorizations taken off a device are stored as text rows keyed by device, read back per device
 * to be restored, and deleted one at a time by their own row id. The zone's relay status is
 * recorded on the zone row.
 */
using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public partial class Zones
    {
        /// <summary>
        /// Shared with the Zones.Users partial, whose queries use the same data layer instance.
        /// </summary>
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Zones(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Guarda a autorização (linha userauthorize) retirada ao InBio quando a zona atingiu a capacidade, para a repor depois.
        /// </summary>
        public void AddDevicesInbioAuthorizations(string idDevice, string strData)
        {
            // Each stored authorization gets a fresh GUID key, so storing the same strData twice
            // yields two separate rows.
            _dataLayer.ExecuteNonQuery("INSERT INTO DevicesInbioAuthorizations (idDevicesInbioAuthorizations, idDevices, strData) VALUES (@p0, @p1, @p2)",
                Guid.NewGuid().ToString(), idDevice, strData);
        }

        public void DeleteDevicesInbioAuthorizations(string idDevicesInbioAuthorizations)
        {
            // Removes a single stored authorization by its own key, not by device.
            _dataLayer.ExecuteNonQuery("DELETE FROM DevicesInbioAuthorizations WHERE idDevicesInbioAuthorizations = @p0", idDevicesInbioAuthorizations);
        }

        public DataTable GetAllAccessZonesEnabled()
        {
            // Only zones with enable = 1 are returned; disabled zones are left out.
            return _dataLayer.GetDataTable("SELECT * FROM AccessZones WHERE enable = 1");
        }

        public DataTable GetDevicesInbioAuthorizations(string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT * FROM DevicesInbioAuthorizations WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// Último estado do relé da zona: 1 aberto (capacidade atingida), 0 fechado.
        /// </summary>
        public void UpdateAccessZoneLastOpenCloseStatus(string idAccessZones, int status)
        {
            // The parameter order is reversed here: status binds to @p0 and the zone id to @p1.
            _dataLayer.ExecuteNonQuery("UPDATE AccessZones SET lastOpenCloseStatus = @p0 WHERE idAccessZones = @p1", status, idAccessZones);
        }

        /// <summary>
        /// A zona de acesso ativa a que o equipamento pertence.
        /// </summary>
        public DataTable getAccessZonesByDevice(string idDevice)
        {
            // A device in several enabled zones yields one row per zone. A device in no zone, or
            // only in disabled zones, yields an empty table.
            return _dataLayer.GetDataTable("SELECT z.* FROM AccessZones z JOIN AccessZonesDevices zd ON zd.idAccessZones = z.idAccessZones WHERE zd.idDevices = @p0 AND z.enable = 1",
                idDevice);
        }

        public DataTable getAccessZonesById(string idAccessZones)
        {
            // Unlike getAccessZonesByDevice, this lookup does not filter on enable.
            return _dataLayer.GetDataTable("SELECT * FROM AccessZones WHERE idAccessZones = @p0", idAccessZones);
        }

        #endregion
    }
}
