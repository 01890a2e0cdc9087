/*
 * Stores and reads visitor records, printed tickets and card requisitions through the one
 * DataLayerAccess given to the constructor. Lookups by visitor number or id report a missing row,
 * and a failed lookup, as the string "-1" instead of throwing. LoadVisitorData fills IdVisitors
 * and AllowAcess from the visitor's row, and later calls on the same instance depend on it, so it
 * has to run first. A requisition with returned = 0 counts as the card the visitor still holds,
 * and the card lookups filter on it.
 */
using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Visitors
    {
        /// <summary>
        /// Set once in the constructor and shared by every query in both parts of the class.
        /// </summary>
        private DataLayerAccess _dataLayer;

        #region Properties

        /// <summary>
        /// Stays null until LoadVisGroupsSchedules runs, which replaces it with a fresh object on
        /// each call.
        /// </summary>
        public Groups Groups { get; set; }

        /// <summary>
        /// Stays null until LoadVisitorData finds a row. LoadVisGroupsSchedules filters by it.
        /// </summary>
        public string IdVisitors { get; set; }

        #endregion

        #region Constructor

        public Visitors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adiciona o visitante com o número, ou actualiza o que já o tem; devolve o idVisitors, ou "-1" em erro.
        /// </summary>
        public string AddOrUpdateVisitor(int number, string name, string p3, string p4, string p5, string p6, string p7, string p8, bool active, bool allowAcess, string p11, bool p12, int p13, string p14, string p15, int p16, DateTime p17, string p18, string p19, string p20, string p21, string p22, string p23, string p24, string p25, string p26, string p27, DateTime p28, string p29, string p30, string p31, string p32, string p33, string p34, string p35, string p36, DateTime p37, DateTime p38, DateTime p39, string p40, bool p41, bool p42, bool p43)
        {
            try
            {
                // GetIdVisitor returns "-1" for an unknown number and also when its query throws,
                // so in both cases this method tries an insert.
                string idVisitor = GetIdVisitor(number);
                if (idVisitor == "-1")
                {
                    // A new visitor gets a fresh GUID as its id. The number stays the key used to
                    // find the visitor again.
                    idVisitor = Guid.NewGuid().ToString();
                    // Writes the id, number, name, active and allowAcess columns.
                    _dataLayer.ExecuteNonQuery("INSERT INTO Visitors (idVisitors, visitorNumber, name, active, allowAcess) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        idVisitor, number, name, active, allowAcess);
                }
                else
                {
                    // The id and number are kept. Only name, active and allowAcess are rewritten.
                    _dataLayer.ExecuteNonQuery("UPDATE Visitors SET name = @p1, active = @p2, allowAcess = @p3 WHERE idVisitors = @p0",
                        idVisitor, name, active, allowAcess);
                }
                return idVisitor;
            }
            catch (Exception ex)
            {
                // A failure in the lookup, the insert or the update ends here, and the caller gets
                // the same "-1" that GetIdVisitor uses for "not found".
                global::AccessUtils.AccessUtils.Log.Error("AddOrUpdateVisitor " + ex);
                return "-1";
            }
        }

        /// <summary>
        /// Regista o talão impresso para o visitante.
        /// </summary>
        public void AddVisitorsPrintTickets(string ticketNumber, string idDevice, string idVisitor, DateTime datePrint)
        {
            // Each call adds its own row with a new GUID, so one ticket number can appear in
            // several rows. GetVisitorsTickets returns all of them.
            _dataLayer.ExecuteNonQuery("INSERT INTO VisitorsPrintTickets (idVisitorsPrintTickets, ticketNumber, idDevices, idVisitors, datePrint) VALUES (@p0, @p1, @p2, @p3, @p4)",
                Guid.NewGuid().ToString(), ticketNumber, idDevice, idVisitor, datePrint);
        }

        public void AddVisitorsPrintTicketsLastNumber(string ticketNumber)
        {
            // Adds a row without checking for an existing one. GetVisitorsPrintTicketsLastNumber
            // returns every row.
            _dataLayer.ExecuteNonQuery("INSERT INTO VisitorsPrintTicketsLastNumber (ticketNumber) VALUES (@p0)", ticketNumber);
        }

        public bool ConfirmVisitorPassword(int visitorNumber, string password)
        {
            try
            {
                // True only when at least one row matches both the number and the password. A
                // query error gives false.
                object count = _dataLayer.ExecuteScalar("SELECT COUNT(*) FROM Visitors WHERE visitorNumber = @p0 AND password = @p1", visitorNumber, password);
                return Convert.ToInt32(count) > 0;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("ConfirmVisitorPassword " + ex);
                return false;
            }
        }

        /// <summary>
        /// Limpeza diária: apaga os talões impressos antes de hoje.
        /// </summary>
        public void DeleteVisitorsPrintTickets()
        {
            // CURDATE() is the database's current date at midnight, so tickets printed today stay.
            // Earlier ones are removed whatever their alreadyEnter and alreadyExit flags say.
            _dataLayer.ExecuteNonQuery("DELETE FROM VisitorsPrintTickets WHERE datePrint < CURDATE()");
        }

        /// <summary>
        /// O idVisitors do visitante com o número, ou "-1".
        /// </summary>
        public string GetIdVisitor(int number)
        {
            try
            {
                object idVisitor = _dataLayer.ExecuteScalar("SELECT idVisitors FROM Visitors WHERE visitorNumber = @p0", number);
                // ExecuteScalar gives null when no visitor has the number, and that becomes the
                // "-1" sentinel.
                return idVisitor == null ? "-1" : idVisitor.ToString();
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetIdVisitor " + ex);
                return "-1";
            }
        }

        public int GetNextVisitorNumber()
        {
            // The next number is the highest existing number plus one, so gaps are never reused.
            // With numbers 3 and 7 it returns 8, and on an empty table COALESCE makes it 1.
            return Convert.ToInt32(_dataLayer.ExecuteScalar("SELECT COALESCE(MAX(visitorNumber), 0) + 1 FROM Visitors"));
        }

        public DataTable GetVisitor(string idVisitor, bool flag)
        {
            // An unknown id gives an empty table, not an error. The number column is aliased
            // "number" as in the other lookups.
            return _dataLayer.GetDataTable("SELECT idVisitors, visitorNumber AS number, name, password, active, allowAcess, allowMasterAssociation FROM Visitors WHERE idVisitors = @p0",
                idVisitor);
        }

        /// <summary>
        /// O visitante que tem o cartão requisitado e não devolvido.
        /// </summary>
        public DataTable GetVisitorByRfidCardNumber(string cardNumber, bool flag)
        {
            // Only requisitions not yet returned join, so a returned card no longer finds its
            // visitor. Several unreturned rows for the same card give several rows.
            return _dataLayer.GetDataTable("SELECT v.idVisitors, v.visitorNumber AS number, v.name, v.active FROM Visitors v JOIN VisitorCardRequisition r ON r.idVisitors = v.idVisitors WHERE r.cardNumber = @p0 AND r.returned = 0",
                cardNumber);
        }

        /// <summary>
        /// O visitante pelo número, com a requisição do cartão que tem por devolver.
        /// </summary>
        public DataTable GetVisitorFromNumber(int number, bool flag)
        {
            // The subquery takes the most recent unreturned requisition by date. A visitor with
            // none still comes back, with idVisitorCardRequisition null.
            return _dataLayer.GetDataTable(@"SELECT v.idVisitors, v.visitorNumber AS number, v.name, v.password, v.active, v.allowAcess,
                (SELECT r.idVisitorCardRequisition FROM VisitorCardRequisition r WHERE r.idVisitors = v.idVisitors AND r.returned = 0 ORDER BY r.date DESC LIMIT 1) AS idVisitorCardRequisition
                FROM Visitors v WHERE v.visitorNumber = @p0", number);
        }

        public DataTable GetVisitors(string p1, bool p2, string p3, bool p4, bool p5)
        {
            // Returns every visitor, ordered by number.
            return _dataLayer.GetDataTable("SELECT idVisitors, visitorNumber AS number, name, active FROM Visitors ORDER BY visitorNumber");
        }

        public DataTable GetVisitorsAssociationsUnder(string idVisitor)
        {
            // One row per visitor associated under the given visitor.
            return _dataLayer.GetDataTable("SELECT idVisitorsUnder FROM VisitorsAssociations WHERE idVisitors = @p0", idVisitor);
        }

        public DataTable GetVisitorsPrintTicketsLastNumber()
        {
            return _dataLayer.GetDataTable("SELECT ticketNumber FROM VisitorsPrintTicketsLastNumber");
        }

        public DataTable GetVisitorsTickets(string ticketNumber)
        {
            // Returns every ticket row with this number, together with the alreadyEnter and
            // alreadyExit flags that the two Update methods below set.
            return _dataLayer.GetDataTable("SELECT idVisitorsPrintTickets, ticketNumber, idDevices, idVisitors, datePrint, alreadyEnter, alreadyExit FROM VisitorsPrintTickets WHERE ticketNumber = @p0",
                ticketNumber);
        }

        public bool IsVisitor(int number)
        {
            // Uses the "-1" sentinel, so a failed lookup also reads as "not a visitor".
            return GetIdVisitor(number) != "-1";
        }

        /// <summary>
        /// Carrega em Groups.ListVisitorsGroups os grupos do visitante carregado que têm horário na data.
        /// </summary>
        public void LoadVisGroupsSchedules(DateTime date)
        {
            // A new Groups object each call drops the previous list. The list starts empty, so a
            // visitor with no scheduled group gets an empty list, not null.
            Groups = new Groups(_dataLayer);
            Groups.ListVisitorsGroups = new ArrayList();
            // DISTINCT stops a group with several schedule periods covering the date from being
            // listed more than once. BETWEEN includes both startDate and endDate.
            DataTable dtGroups = _dataLayer.GetDataTable("SELECT DISTINCT gv.idGroups FROM GroupsVisitors gv JOIN GroupsSchedules gs ON gs.idGroups = gv.idGroups WHERE gv.idVisitors = @p0 AND @p1 BETWEEN gs.startDate AND gs.endDate",
                IdVisitors, date);
            foreach (DataRow row in dtGroups.Rows)
            {
                // Each entry is a new Groups object with only IdGroups filled in.
                Groups group = new Groups(_dataLayer);
                group.IdGroups = row["idGroups"].ToString();
                Groups.ListVisitorsGroups.Add(group);
            }
        }

        /// <summary>
        /// Carrega o visitante com o número; devolve false se não existir.
        /// </summary>
        public bool LoadVisitorData(int number)
        {
            try
            {
                // The same query that HasVisitorAccess runs for its visitor row.
                DataTable dtVisitor = GetVisitorFromNumber(number, false);
                if (dtVisitor.Rows.Count > 0)
                {
                    // Only the first row is read. When no row is found, the values loaded earlier
                    // stay as they were and the method returns false.
                    IdVisitors = dtVisitor.Rows[0]["idVisitors"].ToString();
                    // Convert.ToBoolean throws on a DBNull allowAcess. That exception is caught
                    // below, and the method then returns false.
                    AllowAcess = Convert.ToBoolean(dtVisitor.Rows[0]["allowAcess"]);
                    return true;
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("LoadVisitorData " + ex);
            }
            return false;
        }

        public void UpdateVisitor(string idVisitor, string password)
        {
            // If the id matches no row, nothing changes and no error is raised.
            _dataLayer.ExecuteNonQuery("UPDATE Visitors SET password = @p1 WHERE idVisitors = @p0", idVisitor, password);
        }

        public void UpdateVisitorsPrintTicketsAlreadyEnter(string idVisitorsPrintTickets)
        {
            // Nothing in this class sets the flag back to 0. The row only goes away through
            // DeleteVisitorsPrintTickets.
            _dataLayer.ExecuteNonQuery("UPDATE VisitorsPrintTickets SET alreadyEnter = 1 WHERE idVisitorsPrintTickets = @p0", idVisitorsPrintTickets);
        }

        public void UpdateVisitorsPrintTicketsAlreadyExit(string idVisitorsPrintTickets)
        {
            _dataLayer.ExecuteNonQuery("UPDATE VisitorsPrintTickets SET alreadyExit = 1 WHERE idVisitorsPrintTickets = @p0", idVisitorsPrintTickets);
        }

        public void UpdateVisitorsPrintTicketsLastNumber(string ticketNumber)
        {
            // There is no WHERE clause, so every row gets the number. On an empty table nothing is
            // stored, so AddVisitorsPrintTicketsLastNumber has to create the first row.
            _dataLayer.ExecuteNonQuery("UPDATE VisitorsPrintTicketsLastNumber SET ticketNumber = @p0", ticketNumber);
        }

        /// <summary>
        /// O número do cartão que o visitante tem por devolver, ou "-1".
        /// </summary>
        public string VisitorAlreadyHasCard(string idVisitor)
        {
            // If the visitor holds several unreturned cards, the one with the latest date wins.
            object cardNumber = _dataLayer.ExecuteScalar("SELECT cardNumber FROM VisitorCardRequisition WHERE idVisitors = @p0 AND returned = 0 ORDER BY date DESC LIMIT 1",
                idVisitor);
            return cardNumber == null ? "-1" : cardNumber.ToString();
        }

        #endregion
    }
}
