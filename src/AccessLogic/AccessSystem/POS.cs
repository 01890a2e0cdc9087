using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessSystem
{
    /// <summary>
    /// O sistema de ponto de venda: a sua base de dados (PosConnSQLServer) recebe os funcionários do AccessTrack.
    /// </summary>
    public class POS
    {
        private DataLayerAccess _dataLayer;
        private DataLayerAccess _posDataLayer;

        #region Constructor

        public POS(DataLayerAccess dataLayer, string connectionString)
        {
            _dataLayer = dataLayer;
            _posDataLayer = new DataLayerAccess(dataLayer.ClientId);
            _posDataLayer.ConnectionString = connectionString;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passa para o POS cada funcionário (número, nome, cartão activo, activo), acrescentando os novos e actualizando os que já lá estão.
        /// </summary>
        public void SyncUsers()
        {
            try
            {
                DataTable dtEmployees = _dataLayer.GetDataTable(@"SELECT e.number, e.name, e.enable,
                    (SELECT c.number FROM EmployeesRfidCards c WHERE c.idEmployees = e.idEmployees AND c.active = 1 LIMIT 1) AS card
                    FROM Employees e ORDER BY e.number");
                foreach (DataRow row in dtEmployees.Rows)
                {
                    _posDataLayer.ExecuteNonQuery(@"INSERT INTO Users (number, name, card, enable) VALUES (@p0, @p1, @p2, @p3)
                        ON DUPLICATE KEY UPDATE name = VALUES(name), card = VALUES(card), enable = VALUES(enable)",
                        row["number"], row["name"], row["card"], row["enable"]);
                }
                global::AccessUtils.AccessUtils.Log.Debug("SyncUsers: " + dtEmployees.Rows.Count + " users sent to POS");
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("SyncUsers " + ex);
            }
        }

        #endregion
    }
}
