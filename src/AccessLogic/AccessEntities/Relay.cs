/*
 * Holds the relay number read for a parking lot panel entry.
 */
namespace AccessLogic.AccessEntities
{
    public class Relay
    {
        #region Properties

        public int RelayNumber { get; set; }

        #endregion
    }
}
