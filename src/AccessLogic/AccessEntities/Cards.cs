/*
 * Manages the card rows tied to people. Employee RFID cards in EmployeesRfidCards are added by
 * employee number and listed per employee, and a visitor's lent card is marked returned on its
 * requisition row.
 */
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

        /// <summary>
        /// Associa o cartão RFID ao funcionário com o número.
        /// </summary>
        public void AddRFID_Card(int number, string cardNumber, bool active, string idAccessCardType, string cardNumber2, int p6, int customID, string numberIntegration)
        {
            // INSERT ... SELECT resolves the employee from its number. If no employee has that
            // number, nothing is inserted and no error is raised.
            _dataLayer.ExecuteNonQuery(@"INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number, active, idAccessCardType, customID, numberIntegration)
                SELECT @p0, idEmployees, @p2, @p3, @p4, @p5, @p6 FROM Employees WHERE number = @p1",
                Guid.NewGuid().ToString(), number, cardNumber, active, idAccessCardType, customID, numberIntegration);
        }

        /// <summary>
        /// Os cartões RFID do funcionário (activos ou não).
        /// </summary>
        public DataTable GetEmployeeRFID_Card(string idEmployee, bool allCards)
        {
            // When allCards is true, the OR holds for every row, so inactive cards are returned
            // too. When it is false, only active cards come back.
            return _dataLayer.GetDataTable("SELECT number, originalNumber, numberIntegration, customID, active FROM EmployeesRfidCards WHERE idEmployees = @p0 AND (active = 1 OR @p1 = 1)",
                idEmployee, allCards);
        }

        /// <summary>
        /// Dá por devolvido o cartão da requisição do visitante.
        /// </summary>
        public void ReturnCard(ArrayList list, string cardNumber, string idVisitor, string idVisitorCardRequisition)
        {
            // Both the requisition id and the visitor must match. A mismatched pair changes
            // nothing and raises no error.
            _dataLayer.ExecuteNonQuery("UPDATE VisitorCardRequisition SET returned = 1 WHERE idVisitorCardRequisition = @p0 AND idVisitors = @p1",
                idVisitorCardRequisition, idVisitor);
        }

        #endregion
    }
}
