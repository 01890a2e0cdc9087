using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessEntities;
using DataLayer;
using DeviceConnections;
using KimaldiKeyboardManager;

namespace AccessLogic.AccessDevices
{
    public partial class Devices
    {
        #region Methods

        /// <summary>
        /// Regista uma contagem de pessoas do equipamento. O tipo 1 é a contagem horária que o serviço calcula
        /// (contadores Dahua); os outros tipos são as contagens enviadas pelo contador.
        /// </summary>
        public void AddCountPeople(string idDevice, int numberEntries, int numberExits, int type)
        {
            _dataLayer.ExecuteNonQuery("INSERT INTO CountPeople (idCountPeople, idDevices, entryValue, exitValue, type, registerDate) VALUES (@p0, @p1, @p2, @p3, @p4, NOW(3))",
                Guid.NewGuid().ToString(), idDevice, numberEntries, numberExits, type);
        }

        /// <summary>
        /// Contagens enviadas pelo contador entre start e end, a mais recente primeiro. p4 chega sempre vazio e não é aplicado.
        /// </summary>
        public DataTable GetCountPeople(string idDevice, DateTime start, DateTime end, string p4)
        {
            return _dataLayer.GetDataTable("SELECT * FROM CountPeople WHERE idDevices = @p0 AND type <> 1 AND registerDate BETWEEN @p1 AND @p2 ORDER BY registerDate DESC",
                idDevice, start, end);
        }

        /// <summary>
        /// A contagem horária (tipo 1) do equipamento entre start e end.
        /// </summary>
        public DataTable GetCountPeopleType(string idDevice, DateTime start, DateTime end)
        {
            return _dataLayer.GetDataTable("SELECT * FROM CountPeople WHERE idDevices = @p0 AND type = 1 AND registerDate BETWEEN @p1 AND @p2 ORDER BY registerDate DESC",
                idDevice, start, end);
        }

        public void UpdateCountPeopleCount(string idCountPeople, int numberEntries, int numberExits)
        {
            _dataLayer.ExecuteNonQuery("UPDATE CountPeople SET entryValue = @p0, exitValue = @p1 WHERE idCountPeople = @p2",
                numberEntries, numberExits, idCountPeople);
        }

        /// <summary>
        /// A última contagem enviada por cada contador da lista (ids entre plicas separados por vírgulas).
        /// </summary>
        public DataTable GetLastCountPeopleRegisterByDevices(string idDevicesList)
        {
            return _dataLayer.GetDataTable(@"SELECT * FROM (SELECT c.*, ROW_NUMBER() OVER (PARTITION BY c.idDevices ORDER BY c.registerDate DESC) AS rowNumber
                FROM CountPeople c WHERE c.type <> 1 AND c.idDevices IN (" + idDevicesList + ")) t WHERE t.rowNumber = 1");
        }

        public void AddAccessZonesCapacityLog(string idAccessZones, int isOpen, int registerCapacity, int maxCapacity)
        {
            _dataLayer.ExecuteNonQuery("INSERT INTO AccessZonesCapacityLog (idAccessZonesCapacityLog, idAccessZones, isOpen, registerCapacity, maxCapacity, registerDate) VALUES (@p0, @p1, @p2, @p3, @p4, NOW())",
                Guid.NewGuid().ToString(), idAccessZones, isOpen, registerCapacity, maxCapacity);
        }

        /// <summary>
        /// As mensagens do painel LED: uma por tipo de mensagem (zona cheia / com lugares), de imagem (type 0) ou texto (type 1).
        /// </summary>
        public DataTable GetDevicesLedPanelMessages(string idDevice)
        {
            return _dataLayer.GetDataTable("SELECT * FROM DevicesLedPanelMessages WHERE idDevices = @p0", idDevice);
        }

        /// <summary>
        /// Os equipamentos que mantêm o relé aberto dentro de um horário.
        /// </summary>
        public DataTable GetAllDevicesOpenTimeZones()
        {
            return _dataLayer.GetDataTable("SELECT * FROM DevicesOpenTimeZones");
        }

        #endregion
    }
}
