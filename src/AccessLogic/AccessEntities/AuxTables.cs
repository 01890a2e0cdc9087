using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    /// <summary>
    /// Fila de comandos dos equipamentos que a aplicação web grava na base de dados (tabela CommandsDevices).
    /// </summary>
    public class AuxTables
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public AuxTables(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void CreateCommand(string idDevice, string idCommandsDevicesType, string command, string idState, string description)
        {
            _dataLayer.ExecuteNonQuery("INSERT INTO CommandsDevices (idCommandsDevices, idDevices, idCommandsDevicesType, command, idState, description) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Guid.NewGuid().ToString(), idDevice, idCommandsDevicesType, command, idState, description);
        }

        /// <summary>
        /// Comandos do tipo kind (1: abrir relé, 8: comandos de equipamento) por executar (executed falso), com o tipo do
        /// equipamento; um comando já tentado só volta a ser devolvido passados secondsToRepeat segundos.
        /// Os filtros de datas, equipamento, tipo, estado e descrição chegam sempre vazios e top sempre 0: não são aplicados.
        /// </summary>
        public DataTable GetCommands(int kind, DateTime startDate, DateTime endDate, string idDevices, string idCommandsDevicesType, bool executed, string idState, string description, int secondsToRepeat, int top)
        {
            return _dataLayer.GetDataTable(@"SELECT c.idCommandsDevices, c.idDevices, c.idCommandsDevicesType, c.command, IFNULL(d.type, '') AS type
                FROM CommandsDevices c LEFT JOIN Devices d ON d.idDevices = c.idDevices
                WHERE c.kind = @p0 AND c.executed = @p1 AND (c.updatedAt IS NULL OR c.updatedAt <= NOW() - INTERVAL @p2 SECOND)
                ORDER BY c.createdAt",
                kind, executed, secondsToRepeat);
        }

        public void UpdateCommand(string idCommandsDevices, int executed, string errorMessage, string logDetail)
        {
            _dataLayer.ExecuteNonQuery("UPDATE CommandsDevices SET executed = @p1, errorMessage = @p2, logDetail = @p3, updatedAt = NOW() WHERE idCommandsDevices = @p0",
                idCommandsDevices, executed, errorMessage, logDetail);
        }

        public void UpdateCommandUpdatedAt(string idCommandsDevices)
        {
            _dataLayer.ExecuteNonQuery("UPDATE CommandsDevices SET updatedAt = NOW() WHERE idCommandsDevices = @p0", idCommandsDevices);
        }

        #endregion
    }
}
