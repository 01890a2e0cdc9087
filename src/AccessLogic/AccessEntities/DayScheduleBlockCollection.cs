using System.Collections.Generic;

namespace AccessLogic.AccessEntities
{
    /// <summary>
    /// Os blocos horários de um dia de um horário (time zone), por ordem de início.
    /// </summary>
    public class DayScheduleBlockCollection
    {
        private List<DayScheduleBlock> _blocks = new List<DayScheduleBlock>();

        #region Properties

        public int Count
        {
            get { return _blocks.Count; }
        }

        public DayScheduleBlock this[int index]
        {
            get { return _blocks[index]; }
        }

        #endregion

        #region Methods

        public void Add(DayScheduleBlock block)
        {
            _blocks.Add(block);
        }

        #endregion
    }
}
