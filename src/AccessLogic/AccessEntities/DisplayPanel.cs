/*
 * Plain holder for a display panel's id, IP address and port, with no behaviour.
 */
namespace AccessLogic.AccessEntities
{
    public class DisplayPanel
    {
        #region Properties

        public string IdPanels { get; set; }

        public string IpAdress { get; set; }

        public int Port { get; set; }

        #endregion
    }
}
