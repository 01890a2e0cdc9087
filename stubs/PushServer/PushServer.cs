// Stand-in for the PushServer library: the HTTP push protocol of ADMS terminals (README).

using System;

namespace PushServer
{
    public delegate void PushEventHandler(object sender, PushEventArgs e);

    public class PushServer
    {
        #region Properties

        public event PushEventHandler OnPushEvent;

        #endregion

        #region Methods

        public void stopService()
        {
            throw new NotImplementedException();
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
