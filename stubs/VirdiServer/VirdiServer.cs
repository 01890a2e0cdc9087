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

    /// <summary>
    /// The event server of a Virdi terminal: it raises OnLogEvent for the terminal's VERIFY lines.
    /// </summary>
    public class VirdiServer
    {
        #region Properties

        public event LogEventHandler OnLogEvent;

        #endregion

        #region Methods

        internal void RaiseLogEvent(LogEventArgs e)
        {
            LogEventHandler handler = OnLogEvent;
            if (handler != null)
            {
                handler(this, e);
            }
            else
            {
                AccessUtils.AccessUtils.Log.Warn("VirdiServer: no handler for the log of terminal " + e.TerminalID + ", user " + e.UserID);
            }
        }

        #endregion
    }
}
