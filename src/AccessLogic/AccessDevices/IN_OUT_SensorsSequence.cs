using System.Collections;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic.AccessDevices
{
    public class IN_OUT_SensorsSequence
    {
        #region Properties

        public Moviments.MovDirectionType MovimentType { get; set; }

        public ParkingLotSensors PLotSensors { get; set; }

        public ArrayList PerformedSequence { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// O sentido do movimento no parque dado pelos sensores; a sequência realizada começa vazia.
        /// </summary>
        public IN_OUT_SensorsSequence(DataLayerAccess dataLayer, Moviments.MovDirectionType movimentType, ParkingLotSensors sensors)
        {
            MovimentType = movimentType;
            PLotSensors = sensors;
            PerformedSequence = new ArrayList();
        }

        #endregion
    }
}
