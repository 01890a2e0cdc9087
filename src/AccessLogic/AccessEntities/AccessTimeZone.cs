using System;
using System.Collections;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class AccessTimeZone
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string IdTimeZones { get; set; }

        public int NumberTimeZones { get; set; }

        #endregion

        #region Constructor

        public AccessTimeZone(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public Hashtable ConvertSchedulesCollection()
        {
            throw new NotImplementedException();
        }

        public void LoadAccessTimeZone(string idTimeZones)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
