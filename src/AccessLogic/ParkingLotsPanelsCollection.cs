/*
 * Holds a list of parking lot panels that only grows. Add appends, and Count and the read-only
 * indexer read the panels back in insertion order, with no removal or replacement.
 */
using System.Collections.Generic;
using AccessLogic.AccessEntities;

namespace AccessLogic
{
    public class ParkingLotsPanelsCollection
    {
        private List<ParkingLotsPanels> _panels = new List<ParkingLotsPanels>();

        #region Properties

        public int Count
        {
            get { return _panels.Count; }
        }

        public ParkingLotsPanels this[int index]
        {
            // An index outside 0 to Count-1 makes the list throw ArgumentOutOfRangeException.
            get { return _panels[index]; }
        }

        #endregion

        #region Constructor

        public ParkingLotsPanelsCollection()
        {
        }

        #endregion

        #region Methods

        public void Add(ParkingLotsPanels panel)
        {
            _panels.Add(panel);
        }

        #endregion
    }
}
