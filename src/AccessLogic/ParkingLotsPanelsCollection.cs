using System;
using AccessLogic.AccessEntities;

namespace AccessLogic
{
    public class ParkingLotsPanelsCollection
    {
        #region Properties

        public int Count { get; }

        public ParkingLotsPanels this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region Constructor

        public ParkingLotsPanelsCollection()
        {
        }

        #endregion
    }
}
