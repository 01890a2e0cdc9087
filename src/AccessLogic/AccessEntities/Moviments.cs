using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Moviments
    {
        protected DataLayerAccess _dataLayer;

        public enum MovDirectionType
        {
            Entry,
            Exit,
            NoDirectinControl
        }

        public enum MovInfoString
        {
            AccessDeniedIsInactive,
            AccessDeniedMove,
            AccessDeniedNotIdentify,
            AccessDeniedVisitorNotIdentify,
            AccessGrantedMove,
            AccessGrantedSchedule,
            CardExpired,
            DeviceIsNotCorrectToProcessRequest,
            DualEntry,
            DualExit,
            GrantedAccess,
            InvalidAccessCardInDevice,
            NoEntry,
            OutOfSchedule,
            VisitorNotInThisDeviceExit,
            VisitorOutOfSchedule
        }

        #region Properties

        public string MovimentType { get; set; }

        #endregion

        #region Constructor

        public Moviments(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public static string GetMovInfoString(Moviments.MovInfoString info)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executa um lote de instruções; devolve as linhas afectadas (0 para um lote vazio).
        /// </summary>
        public int ExecuteQueries(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return 0;
            }
            return _dataLayer.ExecuteNonQuery(query);
        }

        public DataTable GetMoviment(string idMoviment)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Movimentos importados do equipamento por ordem de data; filterByDate limita-os aos dias de startDate a endDate,
        /// onlyNotImported aos ainda não processados, descending inverte a ordem.
        /// </summary>
        public DataTable GetMovimentsFromDevice(string idDevice, bool filterByDate, bool onlyNotImported, DateTime startDate, DateTime endDate, bool descending)
        {
            return _dataLayer.GetDataTable("SELECT * FROM MovimentsFromDevice WHERE idDevices = @p0"
                + (filterByDate ? " AND dwDate >= @p1 AND dwDate < @p2" : "")
                + (onlyNotImported ? " AND imported = 0" : "")
                + " ORDER BY dwDate" + (descending ? " DESC" : ""),
                idDevice, startDate.Date, endDate.Date.AddDays(1));
        }

        #endregion
    }
}
