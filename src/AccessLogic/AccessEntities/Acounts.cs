using System;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Acounts
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public double Credit { get; set; }

        public double Debit { get; set; }

        #endregion

        #region Constructor

        public Acounts(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void AddAcount(string idVisitor, double credit, double debit, string description, DateTime date)
        {
            throw new NotImplementedException();
        }

        public bool CloseCurrentAcount(string idVisitor)
        {
            throw new NotImplementedException();
        }

        public void GetVisitorCurrentAcount(string idVisitor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
