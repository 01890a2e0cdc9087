/*
 * Base class for recorded access movements: it holds the shared data layer and the movement type,
 * maps each decision reason to the text stored with a movement, and offers raw reads of recorded
 * movements and of movements imported from devices. Subclasses such as VisitorMoviments pass dates
 * through ToSeconds before writing and querying, so stored values and lookups agree to the whole
 * second. MovimentType starts as "-1" until a caller or a subclass constructor sets it.
 */
using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Moviments
    {
        /// <summary>
        /// Protected so that subclasses run their own inserts and queries through the same data
        /// layer instance given to the constructor.
        /// </summary>
        protected DataLayerAccess _dataLayer;

        public enum MovDirectionType
        {
            Entry,
            Exit,
            NoDirectinControl
        }

        /// <summary>
        /// Reasons for a movement decision; GetMovInfoString turns each one into the text stored
        /// with the movement.
        /// </summary>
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
            VisitorOutOfSchedule,
            AccessDeniedCardInactive,
            AccessDeniedHoliday,
            AccessDeniedVacation,
            AccessDeniedAbsence,
            AccessDeniedParkingLot
        }

        #region Properties

        public string MovimentType { get; set; }

        #endregion

        #region Constructor

        public Moviments(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
            MovimentType = "-1";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Texto do motivo do movimento que fica gravado com ele.
        /// </summary>
        public static string GetMovInfoString(Moviments.MovInfoString info)
        {
            // Two grant reasons share one text; the default branch returns the enum member's name,
            // so a member without a case still yields non-empty text.
            switch (info)
            {
                case MovInfoString.AccessGrantedMove:
                case MovInfoString.GrantedAccess:
                    return "Acesso Permitido";
                case MovInfoString.AccessGrantedSchedule:
                    return "Acesso Permitido no horário ";
                case MovInfoString.AccessDeniedMove:
                    return "Acesso Negado";
                case MovInfoString.AccessDeniedIsInactive:
                    return "Acesso Negado: utilizador inativo ou sem acesso";
                case MovInfoString.AccessDeniedNotIdentify:
                    return "Acesso Negado: funcionário não identificado";
                case MovInfoString.AccessDeniedVisitorNotIdentify:
                    return "Acesso Negado: visitante não identificado";
                case MovInfoString.CardExpired:
                    return "Acesso Negado: cartão expirado";
                case MovInfoString.DeviceIsNotCorrectToProcessRequest:
                    return "Acesso Negado: o terminal não é o do pedido";
                case MovInfoString.DualEntry:
                    return "Acesso Negado: entrada repetida";
                case MovInfoString.DualExit:
                    return "Acesso Negado: saída repetida";
                case MovInfoString.InvalidAccessCardInDevice:
                    return "Acesso Negado: cartão inválido neste terminal";
                case MovInfoString.NoEntry:
                    return "Acesso Negado: saída sem entrada";
                case MovInfoString.OutOfSchedule:
                    return "Acesso Negado: fora do horário";
                case MovInfoString.VisitorNotInThisDeviceExit:
                    return "Acesso Negado: o visitante não pode sair neste terminal";
                case MovInfoString.VisitorOutOfSchedule:
                    return "Acesso Negado: visitante fora do horário";
                case MovInfoString.AccessDeniedCardInactive:
                    return "Acesso Negado: cartão inativo";
                case MovInfoString.AccessDeniedHoliday:
                    return "Acesso Negado: feriado";
                case MovInfoString.AccessDeniedVacation:
                    return "Acesso Negado: em férias";
                case MovInfoString.AccessDeniedAbsence:
                    return "Acesso Negado: ausência";
                case MovInfoString.AccessDeniedParkingLot:
                    return "Acesso Negado: parque lotado ou vazio";
                default:
                    return info.ToString();
            }
        }

        /// <summary>
        /// Executa um lote de instruções; devolve as linhas afectadas (0 para um lote vazio).
        /// </summary>
        public int ExecuteQueries(string query)
        {
            // A null, empty or whitespace-only batch returns 0 without reaching the data layer, so
            // callers can pass an accumulated batch that ended up empty.
            if (string.IsNullOrWhiteSpace(query))
            {
                return 0;
            }
            return _dataLayer.ExecuteNonQuery(query);
        }

        public DataTable GetMoviment(string idMoviment)
        {
            return _dataLayer.GetDataTable("SELECT * FROM Moviments WHERE idMoviments = @p0", idMoviment);
        }

        /// <summary>
        /// A data sem as fracções de segundo, como fica gravada.
        /// </summary>
        internal static DateTime ToSeconds(DateTime date)
        {
            // Ticks % TicksPerSecond is the part below one second; with 10,000,000 ticks per
            // second, a time 5.75 s into its minute has a remainder of 7,500,000 ticks, and
            // removing them leaves exactly 5 s. AddTicks keeps the DateTime Kind.
            return date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Movimentos importados do equipamento por ordem de data; filterByDate limita-os aos dias de startDate a endDate,
        /// onlyNotImported aos ainda não processados, descending inverte a ordem.
        /// </summary>
        public DataTable GetMovimentsFromDevice(string idDevice, bool filterByDate, bool onlyNotImported, DateTime startDate, DateTime endDate, bool descending)
        {
            // The date parameters are always passed, even when their clauses are left out, and are
            // then unused. The end bound is exclusive at the midnight after endDate: for endDate
            // on day D at 15:00, @p2 is D+1 at 00:00, so every time on D is included.
            return _dataLayer.GetDataTable("SELECT * FROM MovimentsFromDevice WHERE idDevices = @p0"
                + (filterByDate ? " AND dwDate >= @p1 AND dwDate < @p2" : "")
                + (onlyNotImported ? " AND imported = 0" : "")
                + " ORDER BY dwDate" + (descending ? " DESC" : ""),
                idDevice, startDate.Date, endDate.Date.AddDays(1));
        }

        #endregion
    }
}
