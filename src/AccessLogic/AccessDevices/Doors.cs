using System;
using System.Collections;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class Doors
    {
        private DataLayerAccess _dataLayer;

        public enum DoorMovType
        {
            NotDef
        }

        #region Properties

        public string DoorMovimentType { get; set; }

        public string DoorName { get; set; }

        public string DoorTypeName { get; set; }

        public string IdDoor { get; set; }

        public string MovimentType { get; set; }

        public int RelayDenyNumber { get; set; }

        public int RelayNumber { get; set; }

        #endregion

        #region Constructor

        public Doors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public Hashtable GetDeviceDoors(Hashtable deviceDoors, string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
