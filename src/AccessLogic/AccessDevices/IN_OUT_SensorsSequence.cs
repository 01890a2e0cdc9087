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

        public IN_OUT_SensorsSequence(DataLayerAccess dataLayer, Moviments.MovDirectionType movimentType, ParkingLotSensors sensors)
        {
        }

        #endregion
    }
}
