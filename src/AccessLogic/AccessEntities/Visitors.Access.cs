using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Visitors
    {
        // Visitante dos movimentos de números que não existem.
        private const string NotIdentifiedVisitor = "1";

        private VisitorMoviments _visitorMovs;

        #region Properties

        public bool AllowAcess { get; set; }

        public CardRequisition CardReq { get; set; }

        /// <summary>
        /// O último movimento do visitante (o gravado por HasVisitorAccess); antes dele, um movimento vazio com MovimentType "-1".
        /// </summary>
        public VisitorMoviments VisitorMovs
        {
            get
            {
                if (_visitorMovs == null)
                {
                    _visitorMovs = new VisitorMoviments(_dataLayer);
                }
                return _visitorMovs;
            }
            set { _visitorMovs = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Decide se o visitante com o número pode passar no terminal e grava a leitura e o movimento (permitido ou negado, com o motivo).
        /// Recusa, por esta ordem: visitante inexistente, inactivo ou sem acesso; cartões por devolver todos expirados; feriado se não
        /// for permitido; fora do horário do visitante ou do seu grupo (o restrito do terminal em vez dele), ou sem horário, com as tolerâncias
        /// (mustCheckAccessSchedules); anti-passback (isAntiPassback) no sentido da porta.
        /// O movimento não é gravado se já houver outro do visitante a menos de timeBetweenMovs minutos.
        /// Devolve o número do visitante se pode passar, -1 se não.
        /// </summary>
        public int HasVisitorAccess(int number, string idDevice, DateTime movimentDate, int verifyMethod, Doors accessDoor, bool allowAccessOnHolidays, bool accessDoneByDoor, bool flag, int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, string cardNumber, bool isAntiPassback, int doorID, bool verifyQualeno, string deviceTypeOid, bool flag2, bool flag3)
        {
            try
            {
                if (accessDoor == null)
                {
                    accessDoor = new Doors(_dataLayer);
                }
                string direction = Shared.GetMovimentDirection(accessDoor, -1);

                DataTable dtVisitor = GetVisitorFromNumber(number, false);
                if (!LoadVisitorData(number) || dtVisitor.Rows.Count == 0)
                {
                    global::AccessUtils.AccessUtils.Log.Warn("HasVisitorAccess : Visitor nr " + number + " is not identify : " + idDevice);
                    VisitorMovs = new VisitorMoviments(_dataLayer, NotIdentifiedVisitor, movimentDate.Day, movimentDate.Month, movimentDate.Year, movimentDate,
                        Shared.DeniedMoviment, idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedVisitorNotIdentify),
                        accessDoor, direction, cardNumber, doorID);
                    VisitorMovs.AddMoveDB(false);
                    return -1;
                }

                VisitorMovs.AddMovimentsVisitorLogs(IdVisitors, movimentDate, movimentDate.Day, movimentDate.Month, movimentDate.Year, verifyMethod, idDevice, accessDoor.IdDoor, direction, cardNumber);

                Parameters param = new Parameters(_dataLayer);
                param.LoadAccessConfigurationParameters();

                Moviments.MovInfoString? denial = GetAccessDenial(Convert.ToBoolean(dtVisitor.Rows[0]["active"]), idDevice, movimentDate, direction, allowAccessOnHolidays,
                    toleranceEntry, toleranceOut, mustCheckAccessSchedules, isAntiPassback);
                bool granted = denial == null;

                VisitorMovs = new VisitorMoviments(_dataLayer, IdVisitors, movimentDate.Day, movimentDate.Month, movimentDate.Year, movimentDate,
                    granted ? Shared.GrantedMoviment : Shared.DeniedMoviment, idDevice, string.Empty, false,
                    Moviments.GetMovInfoString(granted ? Moviments.MovInfoString.AccessGrantedMove : denial.Value),
                    accessDoor, direction, cardNumber, doorID);

                object nearMoviments = _dataLayer.ExecuteScalar("SELECT COUNT(*) FROM VisitorsMoviments WHERE idVisitors = @p0 AND date >= @p1 AND date <= @p2",
                    IdVisitors, Moviments.ToSeconds(movimentDate.AddMinutes(-param.timeBetweenMovs)), Moviments.ToSeconds(movimentDate.AddMinutes(param.timeBetweenMovs)));
                if (Convert.ToInt32(nearMoviments) == 0)
                {
                    VisitorMovs.AddMoveDB(false);
                }
                else
                {
                    global::AccessUtils.AccessUtils.Log.Info("HasVisitorAccess : Visitor nr " + number + " moviment not saved, another one within " + param.timeBetweenMovs + " minutes");
                }

                global::AccessUtils.AccessUtils.Log.Info("HasVisitorAccess : Visitor nr " + number + " idDev " + idDevice + ": "
                    + (granted ? "granted" : "denied, " + denial.Value));
                return granted ? number : -1;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("HasVisitorAccess: " + ex.Message, ex);
                return -1;
            }
        }

        // O motivo por que o visitante carregado não pode passar, ou null.
        private Moviments.MovInfoString? GetAccessDenial(bool active, string idDevice, DateTime date, string direction, bool allowAccessOnHolidays,
            int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, bool isAntiPassback)
        {
            if (!active || !AllowAcess)
            {
                return Moviments.MovInfoString.AccessDeniedIsInactive;
            }

            DataTable cards = _dataLayer.GetDataTable("SELECT COUNT(*) AS total, COALESCE(SUM(expirationDate IS NULL OR expirationDate >= @p1), 0) AS valid "
                + "FROM VisitorCardRequisition WHERE idVisitors = @p0 AND returned = 0", IdVisitors, date);
            if (Convert.ToInt32(cards.Rows[0]["total"]) > 0 && Convert.ToInt32(cards.Rows[0]["valid"]) == 0)
            {
                return Moviments.MovInfoString.CardExpired;
            }

            bool isHoliday = Shared.IsHoliday(_dataLayer, date);
            if (isHoliday && !allowAccessOnHolidays)
            {
                return Moviments.MovInfoString.AccessDeniedHoliday;
            }

            if (mustCheckAccessSchedules && !Shared.IsInUserSchedule(_dataLayer, idDevice, date, direction, toleranceEntry, toleranceOut, isHoliday,
                new Schedules(_dataLayer).GetTimeZonesVisitorsSchedulesDate(IdVisitors, idDevice, date),
                new Groups(_dataLayer).GetAllGroupsFromOneVisitor(IdVisitors)))
            {
                return Moviments.MovInfoString.VisitorOutOfSchedule;
            }

            if (isAntiPassback)
            {
                return Shared.GetAntiPassbackDenial(VisitorMovs.GetLastMovimentVisitors(1, IdVisitors, date), direction);
            }
            return null;
        }

        #endregion
    }
}
