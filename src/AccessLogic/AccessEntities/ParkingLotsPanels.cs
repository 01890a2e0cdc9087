using System;
using System.Collections.Generic;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class ParkingLotsPanels
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public DisplayPanel DisplayPanel { get; set; }

        public string IdDevices { get; set; }

        public string IdParkingLots { get; set; }

        public string InfoDisplay { get; set; }

        public Relay Relay { get; set; }

        #endregion

        #region Constructor

        public ParkingLotsPanels(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public List<ParkingLotsPanels> DB_GetDistinctPanelDevices()
        {
            throw new NotImplementedException();
        }

        private ParkingLotsPanelsCollection BuildCollection(DataTable rows)
        {
            ParkingLotsPanelsCollection collection = new ParkingLotsPanelsCollection();
            foreach (DataRow row in rows.Rows)
            {
                ParkingLotsPanels panel = new ParkingLotsPanels(_dataLayer);
                panel.IdDevices = row["idDevices"].ToString();
                panel.IdParkingLots = row["idParkingLots"].ToString();
                panel.InfoDisplay = row["infoDisplay"].ToString();
                panel.Relay = new Relay();
                panel.Relay.RelayNumber = Convert.ToInt32(row["relayNumber"]);
                panel.DisplayPanel = new DisplayPanel();
                panel.DisplayPanel.IdPanels = row["idPanels"].ToString();
                panel.DisplayPanel.IpAdress = row["ip"].ToString();
                panel.DisplayPanel.Port = Convert.ToInt32(row["port"]);
                collection.Add(panel);
            }
            return collection;
        }

        /// <summary>
        /// Todos os painéis dos parques, com o seu equipamento, relé e painel de texto.
        /// </summary>
        public ParkingLotsPanelsCollection GetAllParkingLotsPanelsColl()
        {
            return BuildCollection(_dataLayer.GetDataTable("SELECT p.*, d.ip, d.port FROM ParkingLotsPanels p JOIN Panels d ON d.idPanels = p.idPanels"));
        }

        public ParkingLotsPanelsCollection GetParkingLotsPanel(string idDevice, string idParkingLots, ParkingLotsStates.State state)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
