// Stand-in for the PanelDeviceConnection library: the LED parking panels (README).

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PanelDeviceConnection
{
    /// <summary>
    /// A LED parking panel at IpPanel:port, driven over TCP one text line at a time.
    /// </summary>
    public class PanelConnection
    {
        public delegate void OnConnectDelegate(object Sender);

        public delegate void OnDisconnectDelegate(object Sender, IPEndPoint EndPoint);

        public delegate void OnErrorDelegate(object Sender, Exception ex);

        #region Properties

        public string IpPanel { get; set; }

        public event PanelConnection.OnConnectDelegate OnConnect;

        public event PanelConnection.OnDisconnectDelegate OnDisconnect;

        public event PanelConnection.OnErrorDelegate OnError;

        private const int ConnectTimeoutMs = 2000;

        private readonly int _port;
        private readonly object _lock = new object();
        private TcpClient _client;
        private StreamWriter _writer;

        #endregion

        #region Constructor

        public PanelConnection(string ipPanel, int port)
        {
            IpPanel = ipPanel;
            _port = port;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Whether something listens at the panel's address.
        /// </summary>
        public bool Ping()
        {
            try
            {
                using (TcpClient client = Open())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Debug("Panel " + IpPanel + ":" + _port + " does not answer: " + ex.Message);
                return false;
            }
        }

        public void ConnectPanel()
        {
            TcpClient client;
            try
            {
                client = Open();
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Cannot connect to panel " + IpPanel + ":" + _port, ex);
                OnErrorDelegate error = OnError;
                if (error != null)
                {
                    error(this, ex);
                }
                return;
            }

            lock (_lock)
            {
                if (_client != null)
                {
                    _client.Close();
                }
                _client = client;
                _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                _writer.AutoFlush = true;
            }

            Thread reader = new Thread(() => WatchLink(client));
            reader.IsBackground = true;
            reader.Name = "Panel " + IpPanel;
            reader.Start();

            OnConnectDelegate connect = OnConnect;
            if (connect != null)
            {
                connect(this);
            }
        }

        public void SendTextTodisplay(string text, TextColor color, bool p3)
        {
            string line = "SendTextTodisplay|" + (text ?? "").Replace("\r", "").Replace("\n", " ") + "|" + color + "|" + (p3 ? "1" : "0") + "\n";
            lock (_lock)
            {
                if (_writer == null)
                {
                    AccessUtils.AccessUtils.Log.Warn("Panel " + IpPanel + " not connected, text not sent: " + text);
                    return;
                }
                try
                {
                    _writer.Write(line);
                    return;
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("Panel " + IpPanel + ": error writing the text", ex);
                    OnErrorDelegate error = OnError;
                    if (error != null)
                    {
                        error(this, ex);
                    }
                }
            }
        }

        private TcpClient Open()
        {
            TcpClient client = new TcpClient();
            IAsyncResult ar = client.BeginConnect(IpPanel, _port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
            {
                client.Close();
                throw new TimeoutException("Timeout connecting to panel " + IpPanel + ":" + _port);
            }
            try
            {
                client.EndConnect(ar);
            }
            catch
            {
                client.Close();
                throw;
            }
            return client;
        }

        // The panel sends nothing; the read only ends when the link drops.
        private void WatchLink(TcpClient client)
        {
            IPEndPoint endPoint = null;
            try
            {
                endPoint = (IPEndPoint)client.Client.RemoteEndPoint;
                byte[] buffer = new byte[256];
                Stream stream = client.GetStream();
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Debug("Panel " + IpPanel + ": link closed: " + ex.Message);
            }

            lock (_lock)
            {
                if (_client != client)
                {
                    return;
                }
                client.Close();
                _client = null;
                _writer = null;
            }

            OnDisconnectDelegate disconnect = OnDisconnect;
            if (disconnect != null)
            {
                try
                {
                    disconnect(this, endPoint);
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("Panel " + IpPanel + ": error in OnDisconnect handler", ex);
                }
            }
        }

        #endregion
    }

    public enum TextColor
    {
        Green,
        Red
    }
}
