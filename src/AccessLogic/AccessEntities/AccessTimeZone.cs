using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    /// <summary>
    /// Um horário de acesso (time zone): o seu número nos terminais e os blocos horários de cada dia da semana e dos feriados.
    /// </summary>
    public class AccessTimeZone
    {
        // Dia dos blocos que valem nos feriados (chave 7 do ConvertSchedulesCollection).
        internal const int HolidaysDay = 7;

        private DataLayerAccess _dataLayer;
        private DataTable _dtSchedules = new DataTable();

        #region Properties

        public string IdTimeZones { get; set; }

        public int NumberTimeZones { get; set; }

        #endregion

        #region Constructor

        public AccessTimeZone(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Os blocos horários do horário carregado, um DayScheduleBlockCollection por dia: chaves DayOfWeek.Sunday a DayOfWeek.Saturday e 7 (int) para os feriados.
        /// </summary>
        public Hashtable ConvertSchedulesCollection()
        {
            Hashtable schedules = new Hashtable();
            for (int day = 0; day < HolidaysDay; day++)
            {
                schedules.Add((DayOfWeek)day, new DayScheduleBlockCollection());
            }
            schedules.Add(HolidaysDay, new DayScheduleBlockCollection());

            foreach (DataRow row in _dtSchedules.Rows)
            {
                int day = Convert.ToInt32(row["dayOfWeek"]);
                DayScheduleBlockCollection blocks = (DayScheduleBlockCollection)(day == HolidaysDay ? schedules[HolidaysDay] : schedules[(DayOfWeek)day]);
                DayScheduleBlock block = new DayScheduleBlock();
                block.StartHour = DateTime.MinValue.Add((TimeSpan)row["startHour"]);
                block.StopHour = DateTime.MinValue.Add((TimeSpan)row["stopHour"]);
                blocks.Add(block);
            }
            return schedules;
        }

        /// <summary>
        /// Carrega o horário: o seu número e os seus blocos horários. Sem horário, NumberTimeZones fica 0 e não há blocos.
        /// </summary>
        public void LoadAccessTimeZone(string idTimeZones)
        {
            IdTimeZones = idTimeZones;
            NumberTimeZones = 0;
            _dtSchedules = new DataTable();
            try
            {
                DataTable dt = _dataLayer.GetDataTable("SELECT number FROM TimeZones WHERE idTimeZones = @p0", idTimeZones);
                if (dt != null && dt.Rows.Count > 0)
                {
                    NumberTimeZones = Convert.ToInt32(dt.Rows[0]["number"]);
                    _dtSchedules = _dataLayer.GetDataTable("SELECT dayOfWeek, startHour, stopHour FROM TimeZonesSchedules WHERE idTimeZones = @p0 ORDER BY dayOfWeek, startHour", idTimeZones);
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("LoadAccessTimeZone " + idTimeZones, ex);
            }
        }

        #endregion
    }
}
