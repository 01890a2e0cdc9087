using System;
using System.Data;

namespace AccessLogic.AccessEntities
{
    public class Moviments
    {
        public enum MovDirectionType
        {
            Entry,
            Exit,
            NoDirectinControl
        }

        public enum MovInfoString
        {
            AccessDeniedIsInactive,
            AccessDeniedMove,
            AccessDeniedNotIdentify,
            AccessDeniedVisitorNotIdentify,
            AccessGrantedMove,
            AccessGrantedSchedule,
            CardExpired,
            DeviceIsNotCorrectToProcessRequest,
            DualEntry,
            DualExit,
            GrantedAccess,
            InvalidAccessCardInDevice,
            NoEntry,
            OutOfSchedule,
            VisitorNotInThisDeviceExit,
            VisitorOutOfSchedule
        }

        #region Properties

        public string MovimentType { get; set; }

        #endregion

        #region Methods

        public static string GetMovInfoString(Moviments.MovInfoString info)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQueries(string query)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMoviment(string idMoviment)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMovimentsFromDevice(string idDevice, bool p2, bool p3, DateTime start, DateTime end, bool p6)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
