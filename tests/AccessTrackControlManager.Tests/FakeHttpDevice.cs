/*
 * Stands in for a device driven over HTTP on the loopback address. The constructor picks a port,
 * starts an HttpListener and starts a background thread that serves requests one at a time. Each
 * request is recorded as its path plus the decoded body, and the reply is the current Answer text.
 * Tests read Requests, which returns a copy taken under the same lock the server thread writes
 * under. Dispose closes the listener, which makes the blocked GetContext throw and ends the
 * serving loop through the empty catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Plays a device driven over HTTP (relays.cgi, /updatehtmltemplate) on 127.0.0.1: keeps each request's path and body
    /// and answers with Answer.
    /// </summary>
    public class FakeHttpDevice : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        public int Port { get; private set; }

        public string Answer { get; set; }

        public FakeHttpDevice()
        {
            Port = TestDb.FreePort();
            // An empty Answer still produces a valid, empty response body.
            Answer = "";
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (_requests)
                    {
                        // The body is form-decoded by turning '+' into spaces before unescaping,
                        // so a posted "text=a+b" to /x is recorded as "/x text=a b".
                        _requests.Add(context.Request.Url.PathAndQuery + " " + Uri.UnescapeDataString(body.Replace('+', ' ')));
                    }
                    byte[] answer = System.Text.Encoding.UTF8.GetBytes(Answer);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public List<string> Requests
        {
            get
            {
                lock (_requests)
                {
                    // A copy is returned so callers can enumerate it while the server thread keeps
                    // appending.
                    return new List<string>(_requests);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
