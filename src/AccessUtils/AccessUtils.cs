using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public enum CheckDevice
        {
            Verify
        }

        #region Properties

        public static log4net.ILog Log { get; set; } = log4net.LogManager.GetLogger("AccessTrack");

        public static log4net.ILog LogPush { get; set; } = log4net.LogManager.GetLogger("AccessTrackPush");

        #endregion

        #region Methods

        public static int GetInt(object value, int defaultValue)
        {
            throw new NotImplementedException();
        }

        public static string ConvertHexaToDecimal(string hexa)
        {
            throw new NotImplementedException();
        }

        public static bool HasEmployeeActiveCard(DataTable cards)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
