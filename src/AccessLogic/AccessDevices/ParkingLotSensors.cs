using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class ParkingLotSensors
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string IdParkingLots { get; set; }

        public Moviments.MovDirectionType MovDirection { get; set; }

        #endregion

        #region Constructor

        public ParkingLotSensors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Procura, entre as entradas digitais ativas do equipamento, um sensor de parque; preenche em sensors o parque e o
        /// sentido (entrada ou saída) desse sensor. Falso se nenhum sensor está ativo.
        /// </summary>
        public bool GetSensorsSequence(Hashtable digitalInputs, string idDevice, ref ParkingLotSensors sensors)
        {
            DataTable dt = _dataLayer.GetDataTable("SELECT * FROM ParkingLotSensors WHERE idDevices = @p0 ORDER BY digitalInput", idDevice);
            foreach (DataRow row in dt.Rows)
            {
                int input = Convert.ToInt32(row["digitalInput"]);
                if (digitalInputs.ContainsKey(input) && Convert.ToBoolean(digitalInputs[input]))
                {
                    sensors.IdParkingLots = row["idParkingLots"].ToString();
                    sensors.MovDirection = (Moviments.MovDirectionType)Enum.Parse(typeof(Moviments.MovDirectionType), row["movDirection"].ToString());
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
