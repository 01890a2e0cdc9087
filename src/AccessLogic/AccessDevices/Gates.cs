using System;
using System.Data;

namespace AccessLogic.AccessDevices
{
    public class Gates
    {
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
