// Stand-in for the SupremaServer library: the Suprema terminals' event server (README).

using System;
using System.Collections.Generic;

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

    /// <summary>
    /// The one server that every Suprema terminal reports to: it raises OnLogEvent for the terminals' VERIFY lines
    /// and knows which terminals (by IP) are linked.
    /// </summary>
    public class SupremaServer
    {
        #region Properties

        public event LogEventHandler OnLogEvent;

        private readonly object _lock = new object();
        private readonly List<KeyValuePair<string, Func<bool>>> _terminals = new List<KeyValuePair<string, Func<bool>>>();

        #endregion

        #region Methods

        public bool checkConnect(string ip)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<string, Func<bool>> terminal in _terminals)
                {
                    if (terminal.Key == ip && terminal.Value())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal void AddTerminal(string ip, Func<bool> isConnected)
        {
            lock (_lock)
            {
                _terminals.Add(new KeyValuePair<string, Func<bool>>(ip, isConnected));
            }
        }

        internal void RaiseLogEvent(LogEventArgs e)
        {
            LogEventHandler handler = OnLogEvent;
            if (handler != null)
            {
                handler(this, e);
            }
            else
            {
                AccessUtils.AccessUtils.Log.Warn("SupremaServer: no handler for the log of " + e.IP + ", user " + e.EnrollNumber);
            }
        }

        #endregion
    }
}
