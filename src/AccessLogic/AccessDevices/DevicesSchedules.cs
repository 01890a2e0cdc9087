using System;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class DevicesSchedules
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public DevicesSchedules(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public static void GetTimePeriods(string command, ref DateTime start1, ref DateTime end1, ref DateTime start2, ref DateTime end2, ref DateTime start3, ref DateTime end3)
        {
            throw new NotImplementedException();
        }

        public string GetStringHourInterval()
        {
            throw new NotImplementedException();
        }

        public void InitializeThisClassVariables()
        {
            throw new NotImplementedException();
        }

        public bool IsMovementInSchedule(string idDevice, DateTime date, ref DevicesSchedules devicesSchedules)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
