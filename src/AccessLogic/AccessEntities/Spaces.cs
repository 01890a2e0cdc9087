using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Spaces
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Spaces(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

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
