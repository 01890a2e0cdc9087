using System;
using System.Collections;

namespace AccessLogic.AccessEntities
{
    public class Holidays
    {
        #region Properties

        public Hashtable AllHolidays { get; set; }

        #endregion

        #region Methods

        public void LoadAllHolidays()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
