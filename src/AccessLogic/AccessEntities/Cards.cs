using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Cards
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Cards(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void AddRFID_Card(int number, string cardNumber, bool active, string idAccessCardType, string cardNumber2, int p6, int customID, string numberIntegration)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeRFID_Card(string idEmployee, bool flag)
        {
            throw new NotImplementedException();
        }

        public void ReturnCard(ArrayList list, string cardNumber, string idVisitor, string idVisitorCardRequisition)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
