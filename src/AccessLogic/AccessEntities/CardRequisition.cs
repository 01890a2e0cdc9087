/*
 * Tracks RFID cards lent to visitors in VisitorCardRequisition. A requisition row is created,
 * later charged with the visitor account's credit and debit, and can be moved to another visitor.
 * It counts as outstanding while returned is 0. Card lookups search both employee cards and
 * unreturned visitor requisitions. The CardNumber and VisitorNumber properties carry the result of
 * the card-number lookup.
 */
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

        /// <summary>
        /// Regista a requisição do cartão pelo visitante; devolve o idVisitorCardRequisition, ou "-1" em erro.
        /// </summary>
        public string AddVisitorRFIDcardRequisition(string cardNumber, DateTime date, string idVisitor, string idAccessCardType, string cardNumber2, int p6, DateTime expirationDate)
        {
            try
            {
                // The id is generated before the insert so it can be returned. That same id is
                // what ChargeVisitorCard later needs.
                string idCardRequisition = Guid.NewGuid().ToString();
                // Only the listed columns are written. returned, credit and debit are not set by
                // this insert.
                _dataLayer.ExecuteNonQuery("INSERT INTO VisitorCardRequisition (idVisitorCardRequisition, idVisitors, cardNumber, date, expirationDate, idAccessCardType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    idCardRequisition, idVisitor, cardNumber, date, expirationDate, idAccessCardType);
                return idCardRequisition;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("AddVisitorRFIDcardRequisition " + ex);
                // "-1" is the failure value, so callers must check for it before using the id.
                return "-1";
            }
        }

        /// <summary>
        /// Passa para a requisição o crédito e o débito da conta do visitante.
        /// </summary>
        public bool ChargeVisitorCard(double credit, double debit, string idCardRequisition)
        {
            try
            {
                // Returns true only if at least one row changed. An unknown requisition id yields
                // false without an exception.
                return _dataLayer.ExecuteNonQuery("UPDATE VisitorCardRequisition SET credit = @p1, debit = @p2 WHERE idVisitorCardRequisition = @p0",
                    idCardRequisition, credit, debit) > 0;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("ChargeVisitorCard " + ex);
                return false;
            }
        }

        public DataTable GetAllVisitorsUnreturnedCard()
        {
            // Returns every requisition still marked as not returned, across all visitors.
            return _dataLayer.GetDataTable("SELECT idVisitorCardRequisition, idVisitors, cardNumber FROM VisitorCardRequisition WHERE returned = 0");
        }

        /// <summary>
        /// Quem tem o cartão: funcionários (userType 0, id) e visitantes com o cartão por devolver (userType 1, number).
        /// </summary>
        public DataTable GetUsersWithCardNumber(string cardNumber)
        {
            // The card number binds once as @p0 and is used in both halves. UNION ALL keeps
            // duplicates, so a card held by an employee and also outstanding for a visitor yields
            // two rows. Employee cards match whether they are active or not.
            return _dataLayer.GetDataTable(@"SELECT 0 AS userType, e.idEmployees AS id, e.number FROM Employees e JOIN EmployeesRfidCards c ON c.idEmployees = e.idEmployees WHERE c.number = @p0
                UNION ALL
                SELECT 1 AS userType, v.idVisitors AS id, v.visitorNumber AS number FROM Visitors v JOIN VisitorCardRequisition r ON r.idVisitors = v.idVisitors WHERE r.cardNumber = @p0 AND r.returned = 0",
                cardNumber);
        }

        public DataTable GetVisitorCardRequisition(string idVisitorCardRequisition)
        {
            return _dataLayer.GetDataTable("SELECT idVisitorCardRequisition, idVisitors, cardNumber, date, expirationDate, returned, credit, debit FROM VisitorCardRequisition WHERE idVisitorCardRequisition = @p0",
                idVisitorCardRequisition);
        }

        /// <summary>
        /// Carrega o cartão (CardNumber) e o número do visitante que o tem por devolver (VisitorNumber, -1 se nenhum).
        /// </summary>
        public void GetVisitorCardRequisition(string cardNumber, bool flag)
        {
            CardNumber = cardNumber;
            // Preset to -1, so a card with no outstanding requisition, or a failed query, leaves
            // -1.
            VisitorNumber = -1;
            try
            {
                // ExecuteScalar takes the first row's value. If several unreturned requisitions
                // share the card, only that one is used, and no ordering is given.
                object number = _dataLayer.ExecuteScalar("SELECT v.visitorNumber FROM Visitors v JOIN VisitorCardRequisition r ON r.idVisitors = v.idVisitors WHERE r.cardNumber = @p0 AND r.returned = 0",
                    cardNumber);
                // No row gives null. A DBNull visitorNumber would make Convert.ToInt32 throw into
                // the catch, which leaves -1.
                if (number != null)
                {
                    VisitorNumber = Convert.ToInt32(number);
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetVisitorCardRequisition " + ex);
            }
        }

        public void UpdateVisitorRfidCardRequisiton(string idCardRequisition, string idVisitor)
        {
            // Only the owning visitor changes; the card, dates and returned flag stay as they are.
            _dataLayer.ExecuteNonQuery("UPDATE VisitorCardRequisition SET idVisitors = @p1 WHERE idVisitorCardRequisition = @p0", idCardRequisition, idVisitor);
        }

        #endregion
    }
}
