using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic
{
    public static partial class Shared
    {
        internal const string EntryDoor = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";
        internal const string ExitDoor = "0f123128-449c-4c6a-b401-43aa66ba91ae";
        internal const string EntryMoviment = "9e2bd17b-a423-48be-b412-8d1b898cd3df";
        internal const string ExitMoviment = "d4a7affe-5bb3-421f-a164-9165291a737f";
        internal const string GrantedMoviment = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
        internal const string DeniedMoviment = "1915450a-6903-4e24-9bfc-ef107adb1c11";

        #region Methods

        /// <summary>
        /// O QR code (ou PIN) de um funcionário lido num terminal ADMS: se o funcionário está no estado idState e tem acesso ao terminal
        /// (Employees.HasEmployeeAccess, que grava o movimento), devolve o terminal e o relé a abrir da configuração do terminal para a
        /// entrada ou a saída (inOutStatus); senão relayToOpen fica -1.
        /// </summary>
        public static void CheckEmployeeQRCode(string clientId, string idEmployee, DateTime movementDate, string qrCode, string idState, string idDevice, object arg6, object arg7, object arg8, object arg9, ref string idDeviceToOpen, ref int relayToOpen, int inOutStatus, object arg13)
        {
            relayToOpen = -1;
            try
            {
                DataLayerAccess dataLayer = new DataLayerAccess(clientId);
                DataTable dtEmployee = dataLayer.GetDataTable("SELECT number FROM Employees WHERE idEmployees = @p0 AND idState = @p1", idEmployee, idState);
                if (dtEmployee.Rows.Count == 0)
                {
                    global::AccessUtils.AccessUtils.Log.Warn("CheckEmployeeQRCode: employee " + idEmployee + " not found in state " + idState);
                    return;
                }

                Doors door = new Doors(dataLayer);
                if (inOutStatus == (int)AccessUtils.InOutMovement.Entry)
                {
                    door.DoorMovimentType = EntryDoor;
                }
                else if (inOutStatus == (int)AccessUtils.InOutMovement.Exit)
                {
                    door.DoorMovimentType = ExitDoor;
                }

                Parameters param = new Parameters(dataLayer);
                param.LoadAccessConfigurationParameters();

                Employees employees = new Employees(dataLayer);
                if (!employees.HasEmployeeAccess(Convert.ToInt32(dtEmployee.Rows[0]["number"]), idDevice, movementDate, 1, door,
                    param.AllowAccessOnHolidays, param.AllowAccessOnVacations, param.AllowAccessOnAbsences, false,
                    param.ToleranceEntry, param.ToleranceOut, true, true, -1, inOutStatus, -1, inOutStatus, "-1", dataLayer.VerifyQualeno, false))
                {
                    global::AccessUtils.AccessUtils.Log.Info("CheckEmployeeQRCode: employee " + idEmployee + " has no access on device " + idDevice);
                    return;
                }

                DataTable dtConfigs = new Devices(dataLayer).getDevicesInbioConfigurations(idDevice);
                if (dtConfigs == null || dtConfigs.Rows.Count == 0)
                {
                    global::AccessUtils.AccessUtils.Log.Warn("CheckEmployeeQRCode: no relay configured for device " + idDevice);
                    return;
                }
                DataRow config = dtConfigs.Rows[0];
                if (inOutStatus == (int)AccessUtils.InOutMovement.Exit)
                {
                    idDeviceToOpen = config["idDevicesExit"].ToString();
                    relayToOpen = Convert.ToInt32(config["relayDevicesExit"]);
                }
                else
                {
                    idDeviceToOpen = config["idDevicesEntry"].ToString();
                    relayToOpen = Convert.ToInt32(config["relayDevicesEntry"]);
                }
            }
            catch (Exception ex)
            {
                relayToOpen = -1;
                global::AccessUtils.AccessUtils.Log.Error("CheckEmployeeQRCode: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// O sentido do movimento: o da porta, ou, numa porta sem sentido, o estado de entrada (0) ou saída (1) dado pelo terminal.
        /// </summary>
        internal static string GetMovimentDirection(Doors door, int attState)
        {
            if (door != null && !string.IsNullOrEmpty(door.DoorMovimentType) && door.DoorMovimentType != "-1")
            {
                return door.DoorMovimentType;
            }
            if (attState == 0)
            {
                return EntryDoor;
            }
            if (attState == 1)
            {
                return ExitDoor;
            }
            return null;
        }

        internal static bool IsEntry(string direction)
        {
            return direction == EntryDoor || direction == EntryMoviment;
        }

        internal static bool IsExit(string direction)
        {
            return direction == ExitDoor || direction == ExitMoviment;
        }

        internal static bool IsHoliday(DataLayerAccess dataLayer, DateTime date)
        {
            Holidays holidays = new Holidays(dataLayer);
            holidays.LoadAllHolidays();
            return holidays.AllHolidays.ContainsKey(date.Date);
        }

        /// <summary>
        /// O horário de acesso do utilizador no terminal: o das primeiras linhas de horários em vigor (idTimeZones), trocado pelo
        /// horário restrito do terminal se este tiver um; "-1" sem horários em vigor.
        /// </summary>
        internal static string GetAccessTimeZone(DataLayerAccess dataLayer, string idDevice, params DataTable[] schedules)
        {
            foreach (DataTable dt in schedules)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    string idRestrict = new DeviceRestrictTimezone(dataLayer).GetFirstDeviceRestrictTimezone(idDevice);
                    if (idRestrict != "-1")
                    {
                        return idRestrict;
                    }
                    return dt.Rows[0]["idTimeZones"].ToString();
                }
            }
            return "-1";
        }

        /// <summary>
        /// Indica se a data cabe no horário do utilizador no terminal: os seus horários em vigor (schedules) ou, sem eles, os do
        /// primeiro dos seus grupos (groups) que tenha um; o restrito do terminal substitui-os (GetAccessTimeZone).
        /// </summary>
        internal static bool IsInUserSchedule(DataLayerAccess dataLayer, string idDevice, DateTime date, string direction, int toleranceEntry, int toleranceOut, bool isHoliday,
            DataTable schedules, DataTable groups)
        {
            DataTable groupSchedules = null;
            if (schedules.Rows.Count == 0)
            {
                foreach (DataRow group in groups.Rows)
                {
                    groupSchedules = new Schedules(dataLayer).GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(group["idGroups"].ToString(), date, idDevice);
                    if (groupSchedules.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }
            return IsInAccessTimeZone(dataLayer, GetAccessTimeZone(dataLayer, idDevice, schedules, groupSchedules), date, direction, toleranceEntry, toleranceOut, isHoliday);
        }

        /// <summary>
        /// Indica se a data está num bloco do horário: os do dia da semana, ou nos feriados os do dia 7. A entrada é aceite
        /// toleranceEntry minutos antes do início de um bloco e a saída toleranceOut minutos depois do fim; sem sentido, as duas.
        /// </summary>
        internal static bool IsInAccessTimeZone(DataLayerAccess dataLayer, string idTimeZones, DateTime date, string direction, int toleranceEntry, int toleranceOut, bool isHoliday)
        {
            if (idTimeZones == "-1")
            {
                return false;
            }
            AccessTimeZone timeZone = new AccessTimeZone(dataLayer);
            timeZone.LoadAccessTimeZone(idTimeZones);
            Hashtable days = timeZone.ConvertSchedulesCollection();
            DayScheduleBlockCollection blocks = (DayScheduleBlockCollection)(isHoliday ? days[AccessTimeZone.HolidaysDay] : days[date.DayOfWeek]);
            if (blocks == null)
            {
                return false;
            }
            TimeSpan time = date.TimeOfDay;
            for (int i = 0; i < blocks.Count; i++)
            {
                TimeSpan start = blocks[i].StartHour.TimeOfDay;
                TimeSpan stop = blocks[i].StopHour.TimeOfDay;
                if (!IsExit(direction))
                {
                    start = start.Subtract(TimeSpan.FromMinutes(toleranceEntry));
                }
                if (!IsEntry(direction))
                {
                    stop = stop.Add(TimeSpan.FromMinutes(toleranceOut));
                }
                if (time >= start && time <= stop)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Anti-passback: o motivo da recusa quando o último movimento com acesso (lastMoviments) foi no mesmo sentido; null se não.
        /// </summary>
        internal static Moviments.MovInfoString? GetAntiPassbackDenial(DataTable lastMoviments, string direction)
        {
            if (lastMoviments == null || lastMoviments.Rows.Count == 0)
            {
                return null;
            }
            string lastDirection = lastMoviments.Rows[0]["idMovimentsDirection"].ToString();
            if (IsEntry(direction) && IsEntry(lastDirection))
            {
                return Moviments.MovInfoString.DualEntry;
            }
            if (IsExit(direction) && IsExit(lastDirection))
            {
                return Moviments.MovInfoString.DualExit;
            }
            return null;
        }

        #endregion
    }
}
