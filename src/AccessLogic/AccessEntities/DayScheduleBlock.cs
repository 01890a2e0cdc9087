/*
 * One time block of a day's schedule. Only the time of day in StartHour and StopHour carries
 * meaning, since the blocks are built on DateTime.MinValue.
 */
using System;

namespace AccessLogic.AccessEntities
{
    public class DayScheduleBlock
    {
        #region Properties

        public DateTime StartHour { get; set; }

        public DateTime StopHour { get; set; }

        #endregion

        #region Constructor

        public DayScheduleBlock()
        {
        }

        #endregion
    }
}
