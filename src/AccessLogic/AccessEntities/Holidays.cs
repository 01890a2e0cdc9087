using System;
using System.Collections;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Holidays
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public Hashtable AllHolidays { get; set; }

        #endregion

        #region Constructor

        public Holidays(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void LoadAllHolidays()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
