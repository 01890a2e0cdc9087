using System;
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
            throw new NotImplementedException();
        }

        public void IncrementActualOcupation()
        {
            throw new NotImplementedException();
        }

        public bool LoadParkingLotsData(string idParkingLots)
        {
            throw new NotImplementedException();
        }

        public void LoadParkingLotsDataByDevice(string idDevice)
        {
            throw new NotImplementedException();
        }

        public void UpdateActualOcupation()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
