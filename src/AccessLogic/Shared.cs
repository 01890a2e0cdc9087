using System;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;

namespace AccessLogic
{
    public static partial class Shared
    {
        #region Methods

        public static void CheckEmployeeQRCode(string clientId, string idEmployee, DateTime movementDate, string qrCode, string idState, string idDevice, object arg6, object arg7, object arg8, object arg9, ref string idDeviceToOpen, ref int relayToOpen, int inOutStatus, object arg13)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
