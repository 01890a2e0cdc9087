// Stand-in for the PushServer library: the HTTP push protocol of ADMS terminals (README).

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PushServer
{
    public delegate void PushEventHandler(object sender, PushEventArgs e);

    /// <summary>
    /// The push server of the ADMS terminals of one port: an HTTP listener taking the terminals' /iclock requests
    /// and raising OnPushEvent for each movement (ATTLOG line) they push.
    /// </summary>
    public class PushServer
    {
        #region Properties

        public event PushEventHandler OnPushEvent;

        private static readonly Dictionary<int, PushServer> _servers = new Dictionary<int, PushServer>();

        private readonly int _port;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _attlogStamps = new Dictionary<string, string>();

        #endregion

        #region Constructor

        private PushServer(int port)
        {
            _port = port;
            _listener.Prefixes.Add("http://+:" + port + "/");
            _listener.Start();

            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Name = "PushServer " + port;
            thread.Start();
            AccessUtils.AccessUtils.LogPush.Info("PushServer listening on port " + port);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The one push server of the port, started when first asked for.
        /// </summary>
        internal static PushServer ForPort(int port)
        {
            lock (_servers)
            {
                PushServer server;
                if (!_servers.TryGetValue(port, out server))
                {
                    server = new PushServer(port);
                    _servers.Add(port, server);
                }
                return server;
            }
        }

        public void stopService()
        {
            lock (_servers)
            {
                if (_servers.ContainsKey(_port) && _servers[_port] == this)
                {
                    _servers.Remove(_port);
                }
            }
            try
            {
                _listener.Close();
                AccessUtils.AccessUtils.LogPush.Info("PushServer stopped on port " + _port);
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.LogPush.Error("PushServer: error stopping port " + _port, ex);
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.LogPush.Debug("PushServer " + _port + ": listener ended: " + ex.Message);
                    return;
                }

                try
                {
                    string answer = Handle(context.Request);
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.LogPush.Error("PushServer " + _port + ": error on " + context.Request.RawUrl, ex);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private string Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            string serialNumber = request.QueryString["SN"] ?? "";
            AccessUtils.AccessUtils.LogPush.Debug("PushServer " + _port + ": " + request.HttpMethod + " " + request.RawUrl);

            if (path == "/iclock/cdata" && request.HttpMethod == "GET")
            {
                string stamp;
                lock (_attlogStamps)
                {
                    if (!_attlogStamps.TryGetValue(serialNumber, out stamp))
                    {
                        stamp = "0";
                    }
                }
                TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                return "GET OPTION FROM: " + serialNumber + "\n" +
                       "ATTLOGStamp=" + stamp + "\n" +
                       "ErrorDelay=30\n" +
                       "Delay=10\n" +
                       "TransInterval=1\n" +
                       "TransFlag=1111000000\n" +
                       "TimeZone=" + offset.TotalHours.ToString(CultureInfo.InvariantCulture) + "\n" +
                       "Realtime=1\n" +
                       "Encrypt=0\n";
            }

            if (path == "/iclock/cdata" && request.HttpMethod == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string[] lines = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                if (string.Equals(request.QueryString["table"], "ATTLOG", StringComparison.OrdinalIgnoreCase))
                {
                    if (request.QueryString["Stamp"] != null)
                    {
                        lock (_attlogStamps)
                        {
                            _attlogStamps[serialNumber] = request.QueryString["Stamp"];
                        }
                    }
                    TakeAttLog(serialNumber, lines);
                }
                return "OK: " + lines.Length;
            }

            return "OK";
        }

        // One movement a line: PIN, time, status, verify, workcode, ... separated by tabs.
        private void TakeAttLog(string serialNumber, string[] lines)
        {
            DataLayer.DataLayerAccess dataLayer = null;
            string clientId = ConfigurationManager.AppSettings["ClientId"];
            string idDevice = "-1";
            try
            {
                dataLayer = new DataLayer.DataLayerAccess(clientId);
                clientId = dataLayer.ClientId;
                object id = dataLayer.ExecuteScalar("SELECT idDevices FROM Devices WHERE serialNumber = @p0", serialNumber);
                if (id != null)
                {
                    idDevice = id.ToString();
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.LogPush.Error("PushServer: cannot find the device of serial number " + serialNumber, ex);
            }

            foreach (string line in lines)
            {
                string[] f = line.Split('\t');
                if (f.Length < 2)
                {
                    AccessUtils.AccessUtils.LogPush.Warn("PushServer: ATTLOG line ignored: " + line);
                    continue;
                }

                string pin = f[0].Trim();
                DateTime date;
                if (!DateTime.TryParseExact(f[1].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    AccessUtils.AccessUtils.LogPush.Warn("PushServer: ATTLOG line with a bad time ignored: " + line);
                    continue;
                }
                int status = 0;
                if (f.Length > 2)
                {
                    int.TryParse(f[2].Trim(), out status);
                }

                string idEmployee = "-1";
                int number;
                if (dataLayer != null && int.TryParse(pin, out number))
                {
                    try
                    {
                        object id = dataLayer.ExecuteScalar("SELECT idEmployees FROM Employees WHERE number = @p0", number);
                        if (id != null)
                        {
                            idEmployee = id.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.LogPush.Error("PushServer: cannot find the user of PIN " + pin, ex);
                    }
                }

                PushEventArgs e = new PushEventArgs
                {
                    Cardno = pin, ClientId = clientId, IdDevice = idDevice, IdEmployees = idEmployee,
                    Inoutstatus = status, MovementDate = date, SerialNumber = serialNumber
                };
                PushEventHandler handler = OnPushEvent;
                if (handler == null)
                {
                    AccessUtils.AccessUtils.LogPush.Warn("PushServer " + _port + ": no handler for the movement of PIN " + pin);
                    continue;
                }
                try
                {
                    handler(this, e);
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.LogPush.Error("PushServer: error in OnPushEvent handler", ex);
                }
            }
        }

        #endregion
    }

    public class PushEventArgs : EventArgs
    {
        #region Properties

        public string Cardno { get; set; }

        public string ClientId { get; set; }

        public string IdDevice { get; set; }

        public string IdEmployees { get; set; }

        public int Inoutstatus { get; set; }

        public DateTime MovementDate { get; set; }

        public string SerialNumber { get; set; }

        #endregion
    }

    public class PushEventVisitorsArgs : EventArgs
    {
        #region Properties

        public string Cardno { get; set; }

        public string ClientId { get; set; }

        public string IdDevice { get; set; }

        public string IdVisitors { get; set; }

        public DateTime MovementDate { get; set; }

        public string SerialNumber { get; set; }

        #endregion
    }
}
