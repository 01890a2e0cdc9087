using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class CardRequisition
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string CardNumber { get; set; }

        public int VisitorNumber { get; set; }

        #endregion

        #region Constructor

        public CardRequisition(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public string AddVisitorRFIDcardRequisition(string cardNumber, DateTime date, string idVisitor, string idAccessCardType, string cardNumber2, int p6, DateTime expirationDate)
        {
            throw new NotImplementedException();
        }

        public bool ChargeVisitorCard(double credit, double debit, string idCardRequisition)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllVisitorsUnreturnedCard()
        {
            throw new NotImplementedException();
        }

        public DataTable GetUsersWithCardNumber(string cardNumber)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorCardRequisition(string idVisitorCardRequisition)
        {
            throw new NotImplementedException();
        }

        public void GetVisitorCardRequisition(string cardNumber, bool flag)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorRfidCardRequisiton(string idCardRequisition, string idVisitor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
