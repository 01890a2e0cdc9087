using System;
using System.Collections;
using System.Data;

namespace AccessLogic.AccessEntities
{
    public class Cards
    {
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
