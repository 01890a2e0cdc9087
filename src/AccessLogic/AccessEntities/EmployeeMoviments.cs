/*
 * Records employee movements. A constructor captures one movement and AddMoveDB writes it as a
 * Moviments row, while AddMovimentsLogs writes the raw terminal read to MovimentsLogs. The query
 * methods read history back by interval, by day, as latest non-denied records, or as each
 * employee's last movement over a device list. IsDuplicatedMovimentLog checks the log table for a
 * repeated terminal event. Dates pass through the inherited ToSeconds both on write and in most
 * query bounds, so stored and searched values use the same conversion.
 */
using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class EmployeeMoviments : Moviments
    {
        /// <summary>
        /// Values held from the full constructor and written unchanged by AddMoveDB, except _date,
        /// which is stored already converted.
        /// </summary>
        private string _idEmployee;
        private DateTime _date;
        private string _idDevice;
        private string _observations;
        private bool _isManual;
        private string _movimentMotive;
        private Doors _door;
        private string _doorMovimentType;
        private int _doorID;
        private bool _isTimeDoor;
        private bool _isAccessDevice;
        private bool _isAccessMoviment;
        private int _eventType;
        private string _workCode;

        #region Constructor

        /// <summary>
        /// For calling the query and log methods only. Every movement field stays at its default.
        /// </summary>
        public EmployeeMoviments(DataLayerAccess dataLayer) : base(dataLayer)
        {
        }

        /// <summary>
        /// Delegates to the full constructor with isAccessMoviment fixed to true.
        /// </summary>
        public EmployeeMoviments(DataLayerAccess dataLayer, string idEmployee, int day, int month, int year, DateTime date, string movimentType, string idDevice, string observations, bool isManual, string movimentMotive, Doors door, string doorMovimentType, int doorID, bool isTimeDoor, bool isAccessDevice, int eventType, string workCode)
            : this(dataLayer, idEmployee, day, month, year, date, movimentType, idDevice, observations, isManual, movimentMotive, door, doorMovimentType, doorID, isTimeDoor, isAccessDevice, true, eventType, workCode)
        {
        }

        /// <summary>
        /// Um movimento do funcionário, pronto a gravar com AddMoveDB; doorMovimentType é o sentido (entrada/saída) do movimento.
        /// </summary>
        public EmployeeMoviments(DataLayerAccess dataLayer, string idEmployee, int day, int month, int year, DateTime date, string movimentType, string idDevice, string observations, bool isManual, string movimentMotive, Doors door, string doorMovimentType, int doorID, bool isTimeDoor, bool isAccessDevice, bool isAccessMoviment, int eventType, string workCode) : base(dataLayer)
        {
            _idEmployee = idEmployee;
            // Converted once here, so the stored date and the day, month and year columns in
            // AddMoveDB all come from the same value.
            _date = ToSeconds(date);
            MovimentType = movimentType;
            _idDevice = idDevice;
            _observations = observations;
            _isManual = isManual;
            _movimentMotive = movimentMotive;
            _door = door;
            _doorMovimentType = doorMovimentType;
            _doorID = doorID;
            _isTimeDoor = isTimeDoor;
            _isAccessDevice = isAccessDevice;
            _isAccessMoviment = isAccessMoviment;
            _eventType = eventType;
            _workCode = workCode;
        }

        #endregion

        #region Methods

        public void AddMoveDB()
        {
            try
            {
                // Parameter order must match the column list. @p11 gets the door's IdDoor, or null
                // when no door was given, and @p12 (idMovimentsDirection) gets doorMovimentType.
                _dataLayer.ExecuteNonQuery("INSERT INTO Moviments (idMoviments, idEmployees, day, month, year, date, movimentType, idDevices, observations, isManual, "
                    + "movimentMotive, idDoors, idMovimentsDirection, doorID, isTimeDoor, isAccessDevice, isAccessMoviment, eventType, workCode) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18)",
                    Guid.NewGuid().ToString(), _idEmployee, _date.Day, _date.Month, _date.Year, _date, MovimentType, _idDevice, _observations, _isManual,
                    _movimentMotive, _door != null ? _door.IdDoor : null, _doorMovimentType, _doorID, _isTimeDoor, _isAccessDevice, _isAccessMoviment, _eventType, _workCode);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets no indication that the
                // movement was not saved.
                global::AccessUtils.AccessUtils.Log.Error("EmployeeMoviments.AddMoveDB: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Regista a leitura feita no terminal, antes da decisão de acesso.
        /// </summary>
        public void AddMovimentsLogs(string idEmployee, DateTime date, int day, int month, int year, int verifyMethod, string idDevice, string idDoor, string doorMovimentType)
        {
            try
            {
                // Here date is converted, but day, month and year are written as passed in. The
                // caller must keep them consistent with date.
                _dataLayer.ExecuteNonQuery("INSERT INTO MovimentsLogs (idMovimentsLogs, idEmployees, date, day, month, year, verifyMethod, idDevices, idDoors, idMovimentsDirection) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    Guid.NewGuid().ToString(), idEmployee, ToSeconds(date), day, month, year, verifyMethod, idDevice, idDoor, doorMovimentType);
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("EmployeeMoviments.AddMovimentsLogs: " + ex.Message, ex);
            }
        }

        public DataTable GetEmployeeALLMovimentsFromintervalTime(string idEmployee, DateTime start, DateTime end)
        {
            // Both bounds are inclusive and rows come oldest first. For example, with start 08:00
            // and end 12:00, a movement at exactly 12:00 is included.
            return _dataLayer.GetDataTable("SELECT * FROM Moviments WHERE idEmployees = @p0 AND date >= @p1 AND date <= @p2 ORDER BY date",
                idEmployee, ToSeconds(start), ToSeconds(end));
        }

        /// <summary>
        /// Os funcionários cujo último movimento com acesso nos terminais da lista (ids já entre plicas, separados por vírgulas) foi uma entrada.
        /// </summary>
        public DataTable GetEmployeesLastMoviment(string idDevicesList)
        {
            // The correlated subquery finds each employee's latest non-denied movement on the
            // listed devices. The outer filters keep that row only when its direction is one of
            // the two given ids. If two movements share that latest date, both rows come back.
            return _dataLayer.GetDataTable("SELECT e.idEmployees, e.number, m.date FROM Moviments m JOIN Employees e ON e.idEmployees = m.idEmployees "
                + "WHERE m.idDevices IN (" + idDevicesList + ") AND m.movimentType <> @p0 "
                + "AND m.idMovimentsDirection IN ('f7d54d48-65c3-4f13-8bb9-90cc9e27f57b', '9e2bd17b-a423-48be-b412-8d1b898cd3df') "
                + "AND m.date = (SELECT MAX(l.date) FROM Moviments l WHERE l.idEmployees = m.idEmployees AND l.idDevices IN (" + idDevicesList + ") AND l.movimentType <> @p0)",
                Shared.DeniedMoviment);
        }

        /// <summary>
        /// Os últimos count movimentos do funcionário no dia de date, do mais recente para o mais antigo.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsOfDate(string idEmployee, int count, DateTime date)
        {
            // The range is half-open over the calendar day: for a date at 14:35 it covers 00:00
            // that day up to, but not including, 00:00 the next. These bounds skip ToSeconds. Ties
            // on date fall back to createdAt, newest first.
            return _dataLayer.GetDataTable("SELECT * FROM Moviments WHERE idEmployees = @p0 AND date >= @p1 AND date < @p2 ORDER BY date DESC, createdAt DESC LIMIT @p3",
                idEmployee, date.Date, date.Date.AddDays(1), count);
        }

        /// <summary>
        /// Os últimos count movimentos com acesso do funcionário até date (os negados não contam), do mais recente para o mais antigo.
        /// </summary>
        public DataTable GetLastMovimentFromDateTime(int count, string idEmployee, DateTime date)
        {
            // date is inclusive, so a movement at exactly that time counts. count limits the rows
            // after ordering.
            return _dataLayer.GetDataTable("SELECT * FROM Moviments WHERE idEmployees = @p0 AND date <= @p1 AND movimentType <> @p2 ORDER BY date DESC, createdAt DESC LIMIT @p3",
                idEmployee, ToSeconds(date), Shared.DeniedMoviment, count);
        }

        /// <summary>
        /// Indica se a leitura do funcionário com este número, nesta data, já foi registada (o terminal repetiu o evento).
        /// </summary>
        public bool IsDuplicatedMovimentLog(int enrollNumber, DateTime movimentDate)
        {
            // The employee is matched by number through the join, not by id, and the log date must
            // equal the converted movimentDate exactly.
            object count = _dataLayer.ExecuteScalar("SELECT COUNT(*) FROM MovimentsLogs l JOIN Employees e ON e.idEmployees = l.idEmployees WHERE e.number = @p0 AND l.date = @p1",
                enrollNumber, ToSeconds(movimentDate));
            // Any match, one or several, makes the result true.
            return Convert.ToInt32(count) > 0;
        }

        #endregion
    }
}
