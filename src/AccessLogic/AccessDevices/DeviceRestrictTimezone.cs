using System;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    /// <summary>
    /// Reads the timezone restriction stored for a terminal.
    /// </summary>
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

        /// <summary>
        /// O primeiro horário a que o terminal está restrito (o que se envia a todos os utilizadores do terminal); "-1" sem restrição; um erro da consulta é relançado, para que não se envie o horário sem a restrição.
        /// </summary>
        public string GetFirstDeviceRestrictTimezone(string idDevice)
        {
            try
            {
                // ORDER BY createdAt with LIMIT 1 makes the oldest-created restriction win when a
                // device has several.
                object idTimeZones = _dataLayer.ExecuteScalar("SELECT idTimeZones FROM DevicesRestrictTimezones WHERE idDevices = @p0 ORDER BY createdAt LIMIT 1", idDevice);
                // No row gives null, which falls through to the "-1" no-restriction result.
                if (idTimeZones != null)
                {
                    return idTimeZones.ToString();
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetFirstDeviceRestrictTimezone " + idDevice, ex);
                throw;
            }
            return "-1";
        }

        #endregion
    }
}
