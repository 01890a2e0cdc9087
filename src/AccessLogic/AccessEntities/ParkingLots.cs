/*
 * Keeps one parking lot's capacity and occupancy in memory, loaded either by lot id or through a
 * device linked by ParkingLotSensors. Increment and Decrement change only the in-memory count, so
 * UpdateActualOcupation must be called afterwards to store it. FreeCount is recomputed as
 * MaxCapacity minus ActualOcupation on every load and every change.
 */
using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class ParkingLots
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public int ActualOcupation { get; set; }

        public int FreeCount { get; set; }

        public string IdParkingLots { get; set; }

        public int MaxCapacity { get; set; }

        public string Name { get; set; }

        #endregion

        #region Constructor

        public ParkingLots(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void DecrementActualOcupation()
        {
            // FreeCount follows at once; for example, capacity 50 with occupancy 10 becomes
            // occupancy 9 with 41 free.
            ActualOcupation--;
            FreeCount = MaxCapacity - ActualOcupation;
        }

        public void IncrementActualOcupation()
        {
            ActualOcupation++;
            FreeCount = MaxCapacity - ActualOcupation;
        }

        /// <summary>
        /// Carrega o parque; falso se não existe, e nenhum parque fica carregado.
        /// </summary>
        public bool LoadParkingLotsData(string idParkingLots)
        {
            DataTable dt = _dataLayer.GetDataTable("SELECT * FROM ParkingLots WHERE idParkingLots = @p0", idParkingLots);
            // For a missing lot, IdParkingLots is cleared so that a following
            // UpdateActualOcupation matches no row; the other fields keep their previous values.
            if (dt == null || dt.Rows.Count == 0)
            {
                IdParkingLots = null;
                return false;
            }
            Load(dt.Rows[0]);
            return true;
        }

        /// <summary>
        /// Carrega o parque cujos sensores estão ligados ao equipamento.
        /// </summary>
        public void LoadParkingLotsDataByDevice(string idDevice)
        {
            // LIMIT 1 picks a single lot when the device has sensors in several; if none match,
            // the object keeps whatever it held before.
            DataTable dt = _dataLayer.GetDataTable("SELECT p.* FROM ParkingLots p JOIN ParkingLotSensors s ON s.idParkingLots = p.idParkingLots WHERE s.idDevices = @p0 LIMIT 1", idDevice);
            if (dt != null && dt.Rows.Count > 0)
            {
                Load(dt.Rows[0]);
            }
        }

        /// <summary>
        /// Grava a ocupação atual do parque.
        /// </summary>
        public void UpdateActualOcupation()
        {
            _dataLayer.ExecuteNonQuery("UPDATE ParkingLots SET actualOcupation = @p0 WHERE idParkingLots = @p1", ActualOcupation, IdParkingLots);
        }

        private void Load(DataRow row)
        {
            IdParkingLots = row["idParkingLots"].ToString();
            Name = row["name"].ToString();
            MaxCapacity = Convert.ToInt32(row["maxCapacity"]);
            ActualOcupation = Convert.ToInt32(row["actualOcupation"]);
            FreeCount = MaxCapacity - ActualOcupation;
        }

        #endregion
    }
}
