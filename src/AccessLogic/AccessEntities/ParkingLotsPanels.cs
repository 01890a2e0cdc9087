/*
 * Reads the configuration that links a device and a parking lot to text panels and relays.
 * DB_GetDistinctPanelDevices returns only the device/lot pairs, while the two collection readers
 * share BuildCollection, which turns each joined row into an object carrying its display text,
 * relay number and the panel's network address. GetParkingLotsPanel narrows the rows to the panels
 * configured for one lot state, so a caller can pick the set for a full lot or the set for a lot
 * with free places.
 */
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

        /// <summary>
        /// Um elemento por cada par equipamento / parque dos painéis.
        /// </summary>
        public List<ParkingLotsPanels> DB_GetDistinctPanelDevices()
        {
            List<ParkingLotsPanels> list = new List<ParkingLotsPanels>();
            // Because of DISTINCT, a pair with several panels yields a single element; these
            // elements carry only the two ids, with no panel or relay.
            DataTable dt = _dataLayer.GetDataTable("SELECT DISTINCT idDevices, idParkingLots FROM ParkingLotsPanels");
            foreach (DataRow row in dt.Rows)
            {
                ParkingLotsPanels panel = new ParkingLotsPanels(_dataLayer);
                panel.IdDevices = row["idDevices"].ToString();
                panel.IdParkingLots = row["idParkingLots"].ToString();
                list.Add(panel);
            }
            return list;
        }

        /// <summary>
        /// Expects the ip and port columns from the Panels join next to the ParkingLotsPanels
        /// columns; Convert.ToInt32 throws on a database null in relayNumber or port.
        /// </summary>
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

        /// <summary>
        /// Os painéis do equipamento e do parque que se mostram no estado dado (parque cheio ou com lugares).
        /// </summary>
        public ParkingLotsPanelsCollection GetParkingLotsPanel(string idDevice, string idParkingLots, ParkingLotsStates.State state)
        {
            // The state is matched by its enum name, so the state column has to hold the names
            // FULL or OK.
            return BuildCollection(_dataLayer.GetDataTable("SELECT p.*, d.ip, d.port FROM ParkingLotsPanels p JOIN Panels d ON d.idPanels = p.idPanels WHERE p.idDevices = @p0 AND p.idParkingLots = @p1 AND p.state = @p2",
                idDevice, idParkingLots, state.ToString()));
        }

        #endregion
    }
}
