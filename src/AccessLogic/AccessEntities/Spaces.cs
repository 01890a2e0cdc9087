using System;
using System.Data;

namespace AccessLogic.AccessEntities
{
    public class Spaces
    {
        #region Methods

        public DataTable GetReservesByDeviceAndDate(DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataTable GetReservesByVisitorAndDateAndDevice(string idVisitor, DateTime date, string idDevice)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
