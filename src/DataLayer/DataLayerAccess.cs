/*
 * Loads the AccessTrack connection string and the service flags from App.config once, in the
 * constructor, and offers three query helpers built on one command builder. Each helper opens its
 * own MySQL connection, binds the given values by position, runs the statement and disposes the
 * connection before returning, so no connection or reader outlives a call. One instance can serve
 * many queries because it keeps only the settings.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace DataLayer
{
    /// <summary>
    /// Acesso à base de dados do cliente: a ligação da App.config, as definições do serviço e as consultas parametrizadas
    /// (@p0, @p1, ... pela ordem dos valores) que as classes do AccessLogic partilham.
    /// </summary>
    public class DataLayerAccess
    {
        #region Properties

        public string ClientId { get; set; }

        public string ConnectionString { get; set; }

        public bool FCP { get; set; }

        public bool InbioMultiCard { get; set; }

        public bool KimaldiUdpCommunication { get; set; }

        public bool OnlySendUserIfHaveSchedule { get; set; }

        public string PathToSaveScreenShot { get; set; }

        public string PosConnSQLServer { get; set; }

        public string RootFolder { get; set; }

        public int TimeRepeatTasks { get; set; }

        public bool VerifyQualeno { get; set; }

        #endregion

        #region Constructor

        public DataLayerAccess(string clientId)
        {
            ClientId = clientId;
            // If the AccessTrack entry is missing, the indexer gives null and reading
            // ConnectionString throws, so construction fails.
            ConnectionString = ConfigurationManager.ConnectionStrings["AccessTrack"].ConnectionString;
            VerifyQualeno = GetBoolSetting("VerifyQualeno");
            FCP = GetBoolSetting("FCP");
            // Falls back to 600 only when the key is absent; a value that is present but not
            // numeric makes Convert.ToInt32 throw FormatException.
            TimeRepeatTasks = Convert.ToInt32(ConfigurationManager.AppSettings["TimeRepeatTasks"] ?? "600");
            // These path and server settings stay null when their keys are absent.
            RootFolder = ConfigurationManager.AppSettings["RootFolder"];
            PosConnSQLServer = ConfigurationManager.AppSettings["PosConnSQLServer"];
            PathToSaveScreenShot = ConfigurationManager.AppSettings["PathToSaveScreenShot"];
            OnlySendUserIfHaveSchedule = GetBoolSetting("OnlySendUserIfHaveSchedule");
            KimaldiUdpCommunication = GetBoolSetting("KimaldiUdpCommunication");
            InbioMultiCard = GetBoolSetting("InbioMultiCard");
        }

        #endregion

        #region Methods

        private static bool GetBoolSetting(string key)
        {
            // Only the text true, in any letter case, gives true: a missing key (null), "1" or
            // "yes" all give false.
            return "true".Equals(ConfigurationManager.AppSettings[key], StringComparison.OrdinalIgnoreCase);
        }

        private MySqlCommand BuildCommand(MySqlConnection connection, string sql, object[] values)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Value i becomes parameter "@p" + i and null becomes DBNull, so values (5, null)
                // bind @p0 = 5 and @p1 = NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// Devolve as linhas da consulta.
        /// </summary>
        public DataTable GetDataTable(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                DataTable table = new DataTable();
                using (MySqlDataReader reader = BuildCommand(connection, sql, values).ExecuteReader())
                {
                    // Load reads every row before the reader and the connection are disposed, so
                    // the returned table stays usable afterwards.
                    table.Load(reader);
                }
                return table;
            }
        }

        /// <summary>
        /// Executa a instrução e devolve o número de linhas afectadas.
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                return BuildCommand(connection, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Devolve o primeiro valor da consulta, ou null.
        /// </summary>
        public object ExecuteScalar(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                object result = BuildCommand(connection, sql, values).ExecuteScalar();
                // DBNull is turned into null, so callers see null both for a SQL NULL and for a
                // query that returns no rows.
                return result == DBNull.Value ? null : result;
            }
        }

        #endregion
    }
}
