/*
 * Lot states whose names select which panels are shown: full, or with free places.
 */
namespace AccessLogic.AccessEntities
{
    public class ParkingLotsStates
    {
        public enum State
        {
            FULL,
            OK
        }
    }
}
