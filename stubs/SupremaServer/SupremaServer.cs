// Stand-in for the SupremaServer library: the Suprema terminals' event server (README).

using System;

namespace SupremaServer
{
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    public class LogEventArgs : EventArgs
    {
        #region Properties

        public int EnrollNumber { get; set; }

        public string IP { get; set; }

        public DateTime MovementDate { get; set; }

        public int SerialNumber { get; set; }

        public int TnaEvent { get; set; }

        public int VerifyMethod { get; set; }

        #endregion
    }

    public class SupremaServer
    {
        #region Properties

        public event LogEventHandler OnLogEvent;

        #endregion

        #region Methods

        public bool checkConnect(string ip)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
