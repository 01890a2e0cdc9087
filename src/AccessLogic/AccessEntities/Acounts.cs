/*
 * Keeps visitor accounts in VisitorsAcounts. An account is opened as a new row holding credit and
 * debit. The newest still-open row is read into Credit and Debit, and closing marks the open rows
 * as closed. Credit and Debit only reflect what the last GetVisitorCurrentAcount call loaded.
 */
using System;
using System.Data;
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

        /// <summary>
        /// Abre uma conta do visitante com o crédito e o débito.
        /// </summary>
        public void AddAcount(string idVisitor, double credit, double debit, string description, DateTime date)
        {
            // Each call gets a new GUID key, so calling twice opens two accounts. The closed
            // column is not set in this insert.
            _dataLayer.ExecuteNonQuery("INSERT INTO VisitorsAcounts (idVisitorsAcounts, idVisitors, credit, debit, description, date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Guid.NewGuid().ToString(), idVisitor, credit, debit, description, date);
        }

        /// <summary>
        /// Fecha a conta aberta do visitante.
        /// </summary>
        public bool CloseCurrentAcount(string idVisitor)
        {
            try
            {
                // Closes every open row of the visitor, not only the newest one. If no row
                // matches, the method still returns true.
                _dataLayer.ExecuteNonQuery("UPDATE VisitorsAcounts SET closed = 1 WHERE idVisitors = @p0 AND closed = 0", idVisitor);
                return true;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("CloseCurrentAcount " + ex);
                return false;
            }
        }

        /// <summary>
        /// Carrega em Credit e Debit a conta aberta do visitante (zero se não tiver).
        /// </summary>
        public void GetVisitorCurrentAcount(string idVisitor)
        {
            // Reset first, so a visitor without an open account reads as 0 and 0 instead of
            // keeping the previous load's values.
            Credit = 0;
            Debit = 0;
            // When several rows are open, only the one with the latest date is used. Query errors
            // are not caught here and reach the caller.
            DataTable dtAcount = _dataLayer.GetDataTable("SELECT credit, debit FROM VisitorsAcounts WHERE idVisitors = @p0 AND closed = 0 ORDER BY date DESC LIMIT 1", idVisitor);
            if (dtAcount.Rows.Count > 0)
            {
                Credit = Convert.ToDouble(dtAcount.Rows[0]["credit"]);
                Debit = Convert.ToDouble(dtAcount.Rows[0]["debit"]);
            }
        }

        #endregion
    }
}
