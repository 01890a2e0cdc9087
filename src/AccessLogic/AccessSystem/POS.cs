using System;
using DataLayer;

namespace AccessLogic.AccessSystem
{
    public class POS
    {
        #region Constructor

        public POS(DataLayerAccess dataLayer, string connectionString)
        {
        }

        #endregion

        #region Methods

        public void SyncUsers()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
