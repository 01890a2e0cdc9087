using System;
using System.Collections.Generic;
using AccessLogic;

namespace AccessLogic.AccessEntities
{
    public class ParkingLotsPanels
    {
        #region Properties

        public DisplayPanel DisplayPanel { get; set; }

        public string IdDevices { get; set; }

        public string IdParkingLots { get; set; }

        public string InfoDisplay { get; set; }

        public Relay Relay { get; set; }

        #endregion

        #region Methods

        public List<ParkingLotsPanels> DB_GetDistinctPanelDevices()
        {
            throw new NotImplementedException();
        }

        public ParkingLotsPanelsCollection GetAllParkingLotsPanelsColl()
        {
            throw new NotImplementedException();
        }

        public ParkingLotsPanelsCollection GetParkingLotsPanel(string idDevice, string idParkingLots, ParkingLotsStates.State state)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
