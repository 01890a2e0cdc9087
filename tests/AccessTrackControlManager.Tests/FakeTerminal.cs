/*
 * Stands in for a network terminal that the program under test connects to over TCP on the
 * loopback address. The constructor binds port 0 so the OS picks a free port. A background Accept
 * thread then takes each incoming connection, makes it the current link for Send, and starts a
 * Read thread that appends every received line to a shared list. One lock on _received guards that
 * list and also the current client and writer. Tests poll with WaitFor, push lines with Send, and
 * simulate a terminal switching off with DropLink. Dispose stops the listener and drops the link,
 * which ends both loops through their empty catches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Plays a terminal on 127.0.0.1: accepts the program's link, keeps the lines it writes and sends lines back.
    /// </summary>
    public class FakeTerminal : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<string> _received = new List<string>();
        /// <summary>
        /// Null until the program connects and again after DropLink; Send waits on it.
        /// </summary>
        private StreamWriter _writer;
        private TcpClient _client;

        public int Port { get; private set; }

        public FakeTerminal()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_received)
                    {
                        // A new connection replaces the previous one as the Send target, while the
                        // older reader thread keeps adding whatever its link still delivers.
                        _client = client;
                        // UTF8Encoding(false) writes no byte-order mark, so the program's first
                        // line does not start with one.
                        _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                    }
                    // Each link gets its own reader, so lines from a reconnect land in the same
                    // history as before.
                    Thread reader = new Thread(() => Read(client));
                    reader.IsBackground = true;
                    reader.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Read(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_received)
                    {
                        _received.Add(line);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public List<string> Received
        {
            get
            {
                lock (_received)
                {
                    return new List<string>(_received);
                }
            }
        }

        /// <summary>
        /// Waits until the program has written a line that starts with prefix; returns it, or null after timeoutMs.
        /// </summary>
        public string WaitFor(string prefix, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                // The whole history is searched, not only lines after the call, so a line received
                // earlier matches again; the first match is returned.
                string line = Received.Find(l => l.StartsWith(prefix));
                if (line != null)
                {
                    return line;
                }
                // Polls every 20 ms until the deadline; with the default 5000 ms, that is up to
                // about 250 checks.
                Thread.Sleep(20);
            }
            return null;
        }

        /// <summary>
        /// Sends a line as the terminal, once the program's link is open.
        /// </summary>
        public void Send(string line)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                // The write happens under the lock so DropLink cannot close the client between the
                // null check and the flush.
                lock (_received)
                {
                    if (_writer != null)
                    {
                        // Lines end with a bare "\n" on every platform.
                        _writer.Write(line + "\n");
                        _writer.Flush();
                        return;
                    }
                }
                Thread.Sleep(20);
            }
            // Reached only if no connection arrived within 5 s.
            throw new InvalidOperationException("The program never connected to the terminal");
        }

        /// <summary>
        /// Drops the program's link, as a terminal that goes off.
        /// </summary>
        public void DropLink()
        {
            lock (_received)
            {
                if (_client != null)
                {
                    _client.Close();
                    _client = null;
                    // Clearing the writer makes later Send calls wait for the program to
                    // reconnect.
                    _writer = null;
                }
            }
        }

        public void Dispose()
        {
            // The listener is stopped first, so no new link is accepted after the drop.
            _listener.Stop();
            DropLink();
        }
    }
}
