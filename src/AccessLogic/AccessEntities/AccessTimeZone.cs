using System;
using System.Collections;

namespace AccessLogic.AccessEntities
{
    public class AccessTimeZone
    {
        #region Properties

        public string IdTimeZones { get; set; }

        public int NumberTimeZones { get; set; }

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
