// Stand-in for the VirdiServer library: the Virdi terminals' event server (README).

using System;

namespace VirdiServer
{
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    public class LogEventArgs : EventArgs
    {
        #region Properties

        public string MovementDate { get; set; }

        public int TerminalID { get; set; }

        public int UserID { get; set; }

        #endregion
    }

    public class VirdiServer
    {
        #region Properties

        public event LogEventHandler OnLogEvent;

        #endregion
    }
}
