using System;

namespace AccessLogic.AccessEntities
{
    public class DayScheduleBlockCollection
    {
        #region Properties

        public int Count { get; }

        public DayScheduleBlock this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
