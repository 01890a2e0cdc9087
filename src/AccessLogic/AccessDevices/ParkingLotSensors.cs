using System;
using System.Collections;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class ParkingLotSensors
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string IdParkingLots { get; set; }

        public Moviments.MovDirectionType MovDirection { get; set; }

        #endregion

        #region Constructor

        public ParkingLotSensors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public bool GetSensorsSequence(Hashtable digitalInputs, string idDevice, ref ParkingLotSensors sensors)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
