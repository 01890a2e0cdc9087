/*
 * Builds the access-control manager over a data layer for the configured client, then drives it
 * from two sides while its window runs. A thread-pool timer calls RunTasks every five seconds for
 * the periodic checks. A TCP port on the loopback address lets local processes call any public
 * instance method declared on the manager by name, with one request line per connection. The timer
 * callback and the request workers all share the same manager object, so its methods can be
 * entered from several threads at once. When the window closes, the timer is disposed and the
 * listener stopped, which also ends the accept thread.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AccessLogic;
using DataLayer;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Arranque do serviço: carrega os terminais, corre as tarefas periódicas e atende os pedidos directos na porta TCP.
    /// </summary>
    public static class Program
    {
        private const int TimerPeriod = 5000;
        /// <summary>
        /// Guard flag for RunTasks: 1 while a pass is running, 0 otherwise; it is changed only
        /// through Interlocked.
        /// </summary>
        private static int _isRunningTasks = 0;
        /// <summary>
        /// Starts at today, so the first daily visitor-ticket clean happens after the first change
        /// of date, not at start-up.
        /// </summary>
        private static DateTime _lastCleanDate = DateTime.Today;

        [STAThread]
        public static void Main()
        {
            // Loads the log4net settings from the application configuration before anything is
            // logged.
            log4net.Config.XmlConfigurator.Configure();
            AccessUtils.AccessUtils.Log.Info("AccessTrack Control Manager starting");

            AccessTrack acTrack = new AccessTrack(new DataLayerAccess(ConfigurationManager.AppSettings["ClientId"]));
            AccessControlManager manager = new AccessControlManager(acTrack);

            // The first tick comes after 5 s and then every 5 s on a pool thread; a tick does not
            // wait for the previous one to finish, which is why RunTasks has its own guard.
            System.Threading.Timer timer = new System.Threading.Timer(state => RunTasks(manager), null, TimerPeriod, TimerPeriod);
            TcpListener listener = StartCommandPort(manager, Properties.Settings.Default.portTCP);

            // Blocks until the manager's window closes; the shutdown steps below run only after
            // that.
            Application.Run(manager);

            timer.Dispose();
            // Stopping the listener makes the pending AcceptTcpClient throw, which ends the accept
            // loop.
            listener.Stop();
        }

        #region Tasks

        /// <summary>
        /// Uma passagem das tarefas periódicas; nunca corre duas ao mesmo tempo.
        /// </summary>
        public static void RunTasks(AccessControlManager manager)
        {
            // Sets the flag to 1 only if it was 0; a tick that arrives while a pass is still
            // running sees 1 and skips this round.
            if (Interlocked.CompareExchange(ref _isRunningTasks, 1, 0) == 1)
            {
                return;
            }
            try
            {
                manager.CheckGrant();
                manager.CheckCommands();
                manager.DeleteUsersFromDevices();
                manager.CheckAccessZoneCapacity();
                manager.CheckDevicesOpenTimeZones();
                manager.ProcessReserves();
                manager.CheckDevices();
                // Compared on each pass, so the clean runs once per date change, on the first pass
                // after midnight.
                if (_lastCleanDate != DateTime.Today)
                {
                    _lastCleanDate = DateTime.Today;
                    manager.CleanDailyVisitorsTickets();
                }
            }
            catch (Exception ex)
            {
                // An exception stops the rest of this pass but is logged and not rethrown, so the
                // timer keeps ticking and the flag below is still cleared.
                AccessUtils.AccessUtils.Log.Error("RunTasks " + ex);
            }
            Interlocked.Exchange(ref _isRunningTasks, 0);
        }

        #endregion

        #region Command port

        /// <summary>
        /// Abre a porta de pedidos directos em 127.0.0.1: cada ligação envia uma linha "Metodo|arg1|arg2" e recebe o resultado numa linha.
        /// </summary>
        public static TcpListener StartCommandPort(AccessControlManager manager, int port)
        {
            // Bound to loopback only, so only processes on this machine can connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each client is answered on a pool thread, so a slow request does not hold up
                    // the accept loop.
                    ThreadPool.QueueUserWorkItem(state => AnswerClient(manager, client));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            AccessUtils.AccessUtils.Log.Info("Command port listening on 127.0.0.1:" + port);
            return listener;
        }

        private static void AnswerClient(AccessControlManager manager, TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                    // Only one line is read per connection. A client that closes without sending
                    // gives null, which ExecuteRequest answers with "ERROR empty request".
                    string line = reader.ReadLine();
                    writer.Write(ExecuteRequest(manager, line) + "\n");
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Command port " + ex);
            }
        }

        /// <summary>
        /// Executa um pedido "Metodo|arg1|arg2" sobre os métodos públicos do AccessControlManager.
        /// </summary>
        public static string ExecuteRequest(AccessControlManager manager, string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return "ERROR empty request";
            }
            string[] parts = line.Trim().Split('|');
            MethodInfo method = null;
            foreach (MethodInfo candidate in typeof(AccessControlManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // O último argumento leva o resto da linha, '|' incluído.
                int count = candidate.GetParameters().Length;
                // A method matches on its name and either an exact argument count or fewer
                // parameters than arguments. Example: "SetX|a|b|c" has 3 arguments and matches a
                // 2-parameter SetX. When several overloads match, the last one the loop sees is
                // kept.
                if (candidate.Name == parts[0] && (count == parts.Length - 1 || (count > 0 && count < parts.Length - 1)))
                {
                    method = candidate;
                }
            }
            // O número de utilizadores licenciados só é guardado pelo servidor de licenças, nunca por esta porta.
            if (method == null || method.Name == "UpdatePushServerLicence")
            {
                return "ERROR unknown method " + parts[0] + " with " + (parts.Length - 1) + " arguments";
            }
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Re-splits with a limit so the surplus goes into the last argument. In the
                // example, a limit of 3 gives "SetX", "a" and "b|c".
                parts = line.Trim().Split(new[] { '|' }, parameters.Length + 1);
                object[] args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    // A value that cannot be converted to the parameter type throws; the generic
                    // catch below returns that exception's message.
                    args[i] = Convert.ChangeType(parts[i + 1], parameters[i].ParameterType);
                }
                object result = method.Invoke(manager, args);
                if (method.ReturnType == typeof(void))
                {
                    return "OK";
                }
                if (result is byte[])
                {
                    // Byte arrays are returned in base64 so the answer stays on one line.
                    return Convert.ToBase64String((byte[])result);
                }
                return result == null ? "" : result.ToString();
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps the method's own exception; its inner exception is logged and
                // returned, not the wrapper's message.
                AccessUtils.AccessUtils.Log.Error("Command " + line + " " + ex.InnerException);
                return "ERROR " + ex.InnerException.Message;
            }
            catch (Exception ex)
            {
                return "ERROR " + ex.Message;
            }
        }

        #endregion
    }
}
