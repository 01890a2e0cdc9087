// Stand-in for the PanelDeviceConnection library: the LED parking panels (README).

using System;
using System.Net;

namespace PanelDeviceConnection
{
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

        #endregion

        #region Constructor

        public PanelConnection(string ipPanel, int port)
        {
        }

        #endregion

        #region Methods

        public void ConnectPanel()
        {
            throw new NotImplementedException();
        }

        public bool Ping()
        {
            throw new NotImplementedException();
        }

        public void SendTextTodisplay(string text, TextColor color, bool p3)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public enum TextColor
    {
        Green,
        Red
    }
}
