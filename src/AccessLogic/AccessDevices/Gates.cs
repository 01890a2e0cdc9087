/*
 * Reads and updates the Gates table. A device's gate details are looked up by device id, and a
 * gate's last open and last close times are stamped by gate id. The two update methods log and
 * swallow database errors, while the lookup lets them reach the caller.
 */
using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class Gates
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Gates(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A cancela lida pelo terminal: que terminal e relé abrem e fecham, o tempo aberta, as últimas aberturas e o horário de abertura de cada dia.
        /// </summary>
        public DataTable GetGatesDetailsByDevice(string idDevice)
        {
            // Returns every column of every gate bound to the device. An empty table means the
            // device drives no gate.
            return _dataLayer.GetDataTable("SELECT * FROM Gates WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// Stamps lastClose on the gate row. A failed update is logged with the gate id and
        /// swallowed, so the caller gets no signal and cannot rely on the write having happened.
        /// </summary>
        public void UpdateGatesLastClose(string idGates, DateTime date)
        {
            try
            {
                _dataLayer.ExecuteNonQuery("UPDATE Gates SET lastClose = @p1 WHERE idGates = @p0", idGates, date);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("UpdateGatesLastClose " + idGates, ex);
            }
        }

        public void UpdateGatesLastOpen(string idGates, DateTime date)
        {
            try
            {
                // Follows the same pattern as UpdateGatesLastClose, but for lastOpen. The gate id
                // binds to @p0 and the date to @p1.
                _dataLayer.ExecuteNonQuery("UPDATE Gates SET lastOpen = @p1 WHERE idGates = @p0", idGates, date);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("UpdateGatesLastOpen " + idGates, ex);
            }
        }

        #endregion
    }
}
