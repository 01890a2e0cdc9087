/*
 * Reads a terminal's doors from the Doors table into Doors objects, keyed by door type, and stores
 * them per terminal in a Hashtable the caller passes in. Each door created shares the loading
 * instance's data layer.
 */
using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class Doors
    {
        private DataLayerAccess _dataLayer;

        public enum DoorMovType
        {
            NotDef
        }

        #region Properties

        /// <summary>
        /// Starts as an empty string, unlike the other string properties, which stay null until
        /// loaded.
        /// </summary>
        public string DoorMovimentType { get; set; } = string.Empty;

        public string DoorName { get; set; }

        public string DoorTypeName { get; set; }

        public string IdDoor { get; set; }

        public string MovimentType { get; set; }

        public int RelayDenyNumber { get; set; }

        public int RelayNumber { get; set; }

        #endregion

        #region Constructor

        public Doors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Põe em deviceDoors[idDevice] as portas do terminal, um Hashtable de Doors pela chave doorType (o tipo de porta que o leitor indica; -1 a porta única).
        /// </summary>
        public Hashtable GetDeviceDoors(Hashtable deviceDoors, string idDevice)
        {
            Hashtable doors = new Hashtable();
            try
            {
                DataTable dt = _dataLayer.GetDataTable("SELECT * FROM Doors WHERE idDevices = @p0 ORDER BY doorType", idDevice);
                foreach (DataRow row in dt.Rows)
                {
                    Doors door = new Doors(_dataLayer);
                    door.IdDoor = row["idDoors"].ToString();
                    door.DoorName = row["name"].ToString();
                    door.DoorTypeName = row["doorTypeName"].ToString();
                    door.DoorMovimentType = row["doorMovimentType"].ToString();
                    door.RelayNumber = Convert.ToInt32(row["relayNumber"]);
                    door.RelayDenyNumber = Convert.ToInt32(row["relayDenyNumber"]);
                    // The key is a boxed int, so lookups must use int; a repeated doorType
                    // overwrites, leaving the last row read.
                    doors[Convert.ToInt32(row["doorType"])] = door;
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("GetDeviceDoors " + idDevice, ex);
            }
            // Runs even after a caught query error, replacing any earlier entry for the terminal
            // with whatever doors were read before the failure, possibly none.
            deviceDoors[idDevice] = doors;
            return deviceDoors;
        }

        #endregion
    }
}
