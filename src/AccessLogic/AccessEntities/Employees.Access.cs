using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Employees
    {
        // Funcionário dos movimentos de números que não existem.
        private const string NotIdentifiedEmployee = "2f890c23-f934-4b95-ad6d-8a7cbda52b22";

        private EmployeeMoviments _empMoviments;

        #region Properties

        /// <summary>
        /// O último movimento do funcionário (o gravado por HasEmployeeAccess); antes dele, um movimento vazio com MovimentType "-1".
        /// </summary>
        public EmployeeMoviments EmpMoviments
        {
            get
            {
                if (_empMoviments == null)
                {
                    _empMoviments = new EmployeeMoviments(_dataLayer);
                }
                return _empMoviments;
            }
            set { _empMoviments = value; }
        }

        public bool HasAccess { get; set; }

        public string IdEmployees { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Decide se o funcionário com o número pode passar no terminal e grava a leitura e o movimento (permitido ou negado, com o motivo).
        /// Recusa, por esta ordem: funcionário inexistente, inactivo ou sem acesso; parque sem lugar (checkParkingLotsAccess falso);
        /// cartões todos inactivos; feriado, férias ou ausência se os parâmetros não os permitirem; sem horário em vigor no terminal
        /// (do funcionário ou do seu grupo) ou fora dele (ou do restrito do terminal, que o substitui), com as tolerâncias de entrada
        /// e saída (mustCheckAccessSchedules);
        /// anti-passback (parâmetro AntiPassbackEmployees), no sentido da porta ou, sem ele, no do estado attState (0 entrada, 1 saída).
        /// O movimento não é gravado se já houver outro do funcionário a menos de timeBetweenMovs minutos.
        /// </summary>
        public bool HasEmployeeAccess(int enrollNumber, string idDevice, DateTime movimentDate, int verifyMethod, Doors accessDoor, bool allowAccessOnHolidays, bool allowAccessOnVacations, bool allowAccessOnAbsences, bool accessDoneByDoor, int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, bool checkParkingLotsAccess, int doorID, int tnaEvent, int eventType, int attState, string workCode, bool verifyQualeno, bool flag)
        {
            try
            {
                if (accessDoor == null)
                {
                    accessDoor = new Doors(_dataLayer);
                }
                string direction = Shared.GetMovimentDirection(accessDoor, attState);

                if (!LoadEmployeeData(enrollNumber))
                {
                    global::AccessUtils.AccessUtils.Log.Warn("HasEmployeeAccess : Employee nr " + enrollNumber + " is not identify : " + idDevice);
                    EmpMoviments = new EmployeeMoviments(_dataLayer, NotIdentifiedEmployee, movimentDate.Day, movimentDate.Month, movimentDate.Year, movimentDate,
                        Shared.DeniedMoviment, idDevice, string.Empty, false, Moviments.GetMovInfoString(Moviments.MovInfoString.AccessDeniedNotIdentify),
                        accessDoor, direction, doorID, false, true, eventType, workCode);
                    EmpMoviments.AddMoveDB();
                    return false;
                }

                EmpMoviments.AddMovimentsLogs(IdEmployees, movimentDate, movimentDate.Day, movimentDate.Month, movimentDate.Year, verifyMethod, idDevice, accessDoor.IdDoor, direction);

                Parameters param = new Parameters(_dataLayer);
                param.LoadAccessConfigurationParameters();

                Moviments.MovInfoString? denial = GetAccessDenial(idDevice, movimentDate, direction, allowAccessOnHolidays, allowAccessOnVacations, allowAccessOnAbsences,
                    toleranceEntry, toleranceOut, mustCheckAccessSchedules, checkParkingLotsAccess, param.AntiPassbackEmployees);
                bool granted = denial == null;

                EmpMoviments = new EmployeeMoviments(_dataLayer, IdEmployees, movimentDate.Day, movimentDate.Month, movimentDate.Year, movimentDate,
                    granted ? Shared.GrantedMoviment : Shared.DeniedMoviment, idDevice, string.Empty, false,
                    Moviments.GetMovInfoString(granted ? Moviments.MovInfoString.AccessGrantedMove : denial.Value),
                    accessDoor, direction, doorID, false, true, eventType, workCode);

                DataTable nearMoviments = EmpMoviments.GetEmployeeALLMovimentsFromintervalTime(IdEmployees,
                    movimentDate.AddMinutes(-param.timeBetweenMovs), movimentDate.AddMinutes(param.timeBetweenMovs));
                if (nearMoviments.Rows.Count == 0)
                {
                    EmpMoviments.AddMoveDB();
                }
                else
                {
                    global::AccessUtils.AccessUtils.Log.Info("HasEmployeeAccess : Employee nr " + enrollNumber + " moviment not saved, another one within " + param.timeBetweenMovs + " minutes");
                }

                global::AccessUtils.AccessUtils.Log.Info("HasEmployeeAccess : Employee nr " + enrollNumber + " idDev " + idDevice + ": "
                    + (granted ? "granted" : "denied, " + denial.Value));
                return granted;
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("HasEmployeeAccess: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Carrega o funcionário com o número: IdEmployees e HasAccess (activo e com acesso); devolve false se não existir.
        /// </summary>
        public bool LoadEmployeeData(int number)
        {
            IdEmployees = "-1";
            HasAccess = false;
            try
            {
                DataTable dtEmployee = GetEmployeeFromNumber(number, false, false);
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    IdEmployees = dtEmployee.Rows[0]["idEmployees"].ToString();
                    HasAccess = Convert.ToBoolean(dtEmployee.Rows[0]["enable"]) && Convert.ToBoolean(dtEmployee.Rows[0]["hasAccess"]);
                    return true;
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("LoadEmployeeData: " + ex.Message, ex);
            }
            return false;
        }

        // O motivo por que o funcionário carregado não pode passar, ou null.
        private Moviments.MovInfoString? GetAccessDenial(string idDevice, DateTime date, string direction, bool allowAccessOnHolidays, bool allowAccessOnVacations,
            bool allowAccessOnAbsences, int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, bool checkParkingLotsAccess, bool isAntiPassback)
        {
            if (!HasAccess)
            {
                return Moviments.MovInfoString.AccessDeniedIsInactive;
            }
            if (!checkParkingLotsAccess)
            {
                return Moviments.MovInfoString.AccessDeniedParkingLot;
            }

            DataTable cards = new Cards(_dataLayer).GetEmployeeRFID_Card(IdEmployees, true);
            if (cards.Rows.Count > 0 && !global::AccessUtils.AccessUtils.HasEmployeeActiveCard(cards))
            {
                return Moviments.MovInfoString.AccessDeniedCardInactive;
            }

            bool isHoliday = Shared.IsHoliday(_dataLayer, date);
            if (isHoliday && !allowAccessOnHolidays)
            {
                return Moviments.MovInfoString.AccessDeniedHoliday;
            }
            if (!allowAccessOnVacations && Convert.ToInt32(_dataLayer.ExecuteScalar(
                "SELECT COUNT(*) FROM EmployeesVacations WHERE idEmployees = @p0 AND startDate <= @p1 AND endDate >= @p1", IdEmployees, date.Date)) > 0)
            {
                return Moviments.MovInfoString.AccessDeniedVacation;
            }
            if (!allowAccessOnAbsences && Convert.ToInt32(_dataLayer.ExecuteScalar(
                "SELECT COUNT(*) FROM EmployeesAbsences WHERE idEmployees = @p0 AND startDate <= @p1 AND endDate >= @p1", IdEmployees, date)) > 0)
            {
                return Moviments.MovInfoString.AccessDeniedAbsence;
            }

            if (mustCheckAccessSchedules && !Shared.IsInUserSchedule(_dataLayer, idDevice, date, direction, toleranceEntry, toleranceOut, isHoliday,
                new Schedules(_dataLayer).GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(IdEmployees, date, idDevice),
                new Groups(_dataLayer).GetAllGroupsFromOneEmployee(IdEmployees)))
            {
                return Moviments.MovInfoString.OutOfSchedule;
            }

            if (isAntiPassback)
            {
                return Shared.GetAntiPassbackDenial(EmpMoviments.GetLastMovimentFromDateTime(1, IdEmployees, date), direction);
            }
            return null;
        }

        #endregion
    }
}
