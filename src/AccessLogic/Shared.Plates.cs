using System;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic
{
    public static partial class Shared
    {
        #region Methods

        public static void ProccessPlate(string clientId, string idDevice, string fileName, string plate, Devices devs, Gates gates, object arg6, object arg7, Parameters param, object arg9, VisitorMoviments visitorMoviments, object arg11, out string idSentDevice, out int relayNumber, DataLayerAccess dataLayer)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
