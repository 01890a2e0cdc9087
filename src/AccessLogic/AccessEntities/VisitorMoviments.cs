using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class VisitorMoviments : Moviments
    {
        private string _idVisitor;
        private DateTime _date;
        private string _idDevice;
        private string _observations;
        private bool _isManual;
        private string _movimentMotive;
        private Doors _door;
        private string _doorMovimentType;
        private string _cardNumber;
        private int _doorID;

        #region Constructor

        public VisitorMoviments(DataLayerAccess dataLayer) : base(dataLayer)
        {
        }

        /// <summary>
        /// Um movimento do visitante, pronto a gravar com AddMoveDB; doorMovimentType é o sentido (entrada/saída) do movimento.
        /// </summary>
        public VisitorMoviments(DataLayerAccess dataLayer, string idVisitor, int day, int month, int year, DateTime date, string movimentType, string idDevice, string observations, bool isManual, string movimentMotive, Doors door, string doorMovimentType, string cardNumber, int doorID) : base(dataLayer)
        {
            _idVisitor = idVisitor;
            _date = ToSeconds(date);
            MovimentType = movimentType;
            _idDevice = idDevice;
            _observations = observations;
            _isManual = isManual;
            _movimentMotive = movimentMotive;
            _door = door;
            _doorMovimentType = doorMovimentType;
            _cardNumber = cardNumber;
            _doorID = doorID;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Grava o movimento; o de uma matrícula (isPlateMoviment) guarda também a matrícula lida.
        /// </summary>
        public void AddMoveDB(bool isPlateMoviment, string plate = "")
        {
            try
            {
                _dataLayer.ExecuteNonQuery("INSERT INTO VisitorsMoviments (idVisitorsMoviments, idVisitors, day, month, year, date, movimentType, idDevices, observations, isManual, "
                    + "movimentMotive, idDoors, idMovimentsDirection, cardNumber, doorID, plate) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)",
                    Guid.NewGuid().ToString(), _idVisitor, _date.Day, _date.Month, _date.Year, _date, MovimentType, _idDevice, _observations, _isManual,
                    _movimentMotive, _door != null ? _door.IdDoor : null, _doorMovimentType, _cardNumber, _doorID, isPlateMoviment ? plate : null);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("VisitorMoviments.AddMoveDB: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Regista a leitura feita no terminal, antes da decisão de acesso.
        /// </summary>
        public void AddMovimentsVisitorLogs(string idVisitor, DateTime date, int day, int month, int year, int verifyMethod, string idDevice, string idDoor, string doorMovimentType, string cardNumber)
        {
            try
            {
                _dataLayer.ExecuteNonQuery("INSERT INTO VisitorsMovimentsLogs (idVisitorsMovimentsLogs, idVisitors, date, day, month, year, verifyMethod, idDevices, idDoors, idMovimentsDirection, cardNumber) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                    Guid.NewGuid().ToString(), idVisitor, ToSeconds(date), day, month, year, verifyMethod, idDevice, idDoor, doorMovimentType, cardNumber);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("VisitorMoviments.AddMovimentsVisitorLogs: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Os últimos count movimentos com acesso do visitante até date (os negados não contam), do mais recente para o mais antigo.
        /// </summary>
        public DataTable GetLastMovimentVisitors(int count, string idVisitor, DateTime date)
        {
            return _dataLayer.GetDataTable("SELECT * FROM VisitorsMoviments WHERE idVisitors = @p0 AND date <= @p1 AND movimentType <> @p2 ORDER BY date DESC, createdAt DESC LIMIT @p3",
                idVisitor, ToSeconds(date), Shared.DeniedMoviment, count);
        }

        /// <summary>
        /// Os visitantes cujo último movimento com acesso nos terminais da lista (ids já entre plicas, separados por vírgulas) foi uma entrada.
        /// </summary>
        public DataTable GetVisitorsLastMoviment(string idDevicesList)
        {
            return _dataLayer.GetDataTable("SELECT v.idVisitors, v.visitorNumber AS number, m.date FROM VisitorsMoviments m JOIN Visitors v ON v.idVisitors = m.idVisitors "
                + "WHERE m.idDevices IN (" + idDevicesList + ") AND m.movimentType <> @p0 "
                + "AND m.idMovimentsDirection IN ('f7d54d48-65c3-4f13-8bb9-90cc9e27f57b', '9e2bd17b-a423-48be-b412-8d1b898cd3df') "
                + "AND m.date = (SELECT MAX(l.date) FROM VisitorsMoviments l WHERE l.idVisitors = m.idVisitors AND l.idDevices IN (" + idDevicesList + ") AND l.movimentType <> @p0)",
                Shared.DeniedMoviment);
        }

        /// <summary>
        /// Indica se a leitura do visitante com este número, nesta data, já foi registada (o terminal repetiu o evento).
        /// </summary>
        public bool IsDuplicatedMovementLog(int enrollNumber, DateTime movimentDate)
        {
            object count = _dataLayer.ExecuteScalar("SELECT COUNT(*) FROM VisitorsMovimentsLogs l JOIN Visitors v ON v.idVisitors = l.idVisitors WHERE v.visitorNumber = @p0 AND l.date = @p1",
                enrollNumber, ToSeconds(movimentDate));
            return Convert.ToInt32(count) > 0;
        }

        #endregion
    }
}
