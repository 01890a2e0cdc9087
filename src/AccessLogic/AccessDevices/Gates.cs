using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class Gates
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Gates(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public DataTable GetGatesDetailsByDevice(string idDevice)
        {
            throw new NotImplementedException();
        }

        public void UpdateGatesLastClose(string idGates, DateTime date)
        {
            throw new NotImplementedException();
        }

        public void UpdateGatesLastOpen(string idGates, DateTime date)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
