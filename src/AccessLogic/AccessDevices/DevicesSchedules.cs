using System;
using System.Data;
using System.Globalization;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    /// <summary>
    /// Os períodos do dia em que um terminal aceita movimentos (horários de entrada/saída do terminal).
    /// </summary>
    public class DevicesSchedules
    {
        private DataLayerAccess _dataLayer;
        private DateTime _startHour;
        private DateTime _stopHour;
        private bool _hasInterval;

        #region Constructor

        public DevicesSchedules(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lê os três períodos do comando "Repor acessos": "HH:mm-HH:mm,HH:mm-HH:mm,HH:mm-HH:mm"; os que faltam ficam como estão.
        /// </summary>
        public static void GetTimePeriods(string command, ref DateTime start1, ref DateTime end1, ref DateTime start2, ref DateTime end2, ref DateTime start3, ref DateTime end3)
        {
            string[] periods = (command ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (periods.Length > 0)
            {
                GetPeriod(periods[0], ref start1, ref end1);
            }
            if (periods.Length > 1)
            {
                GetPeriod(periods[1], ref start2, ref end2);
            }
            if (periods.Length > 2)
            {
                GetPeriod(periods[2], ref start3, ref end3);
            }
        }

        private static void GetPeriod(string period, ref DateTime start, ref DateTime end)
        {
            string[] hours = period.Split('-');
            start = DateTime.ParseExact(hours[0].Trim(), "HH:mm", CultureInfo.InvariantCulture);
            end = DateTime.ParseExact(hours[1].Trim(), "HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// O período em que o último movimento verificado entrou, para o motivo do movimento; vazio se não houve.
        /// </summary>
        public string GetStringHourInterval()
        {
            if (!_hasInterval)
            {
                return string.Empty;
            }
            return string.Format(" ({0:HH:mm} - {1:HH:mm})", _startHour, _stopHour);
        }

        public void InitializeThisClassVariables()
        {
            _startHour = DateTime.MinValue;
            _stopHour = DateTime.MinValue;
            _hasInterval = false;
        }

        /// <summary>
        /// Indica se a hora do movimento cabe num dos períodos do terminal; um terminal sem períodos aceita a qualquer hora.
        /// </summary>
        public bool IsMovementInSchedule(string idDevice, DateTime date, ref DevicesSchedules devicesSchedules)
        {
            try
            {
                DataTable dt = _dataLayer.GetDataTable("SELECT startHour, stopHour FROM DevicesSchedules WHERE idDevices = @p0 ORDER BY startHour", idDevice);
                if (dt.Rows.Count == 0)
                {
                    return true;
                }
                foreach (DataRow row in dt.Rows)
                {
                    TimeSpan start = (TimeSpan)row["startHour"];
                    TimeSpan stop = (TimeSpan)row["stopHour"];
                    if (date.TimeOfDay >= start && date.TimeOfDay <= stop)
                    {
                        devicesSchedules._startHour = DateTime.MinValue.Add(start);
                        devicesSchedules._stopHour = DateTime.MinValue.Add(stop);
                        devicesSchedules._hasInterval = true;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("IsMovementInSchedule " + idDevice, ex);
            }
            return false;
        }

        #endregion
    }
}
