using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Visitors
    {
        #region Properties

        public bool AllowAcess { get; set; }

        public CardRequisition CardReq { get; set; }

        public VisitorMoviments VisitorMovs { get; set; }

        #endregion

        #region Methods

        public int HasVisitorAccess(int number, string idDevice, DateTime movimentDate, int verifyMethod, Doors accessDoor, bool allowAccessOnHolidays, bool accessDoneByDoor, bool flag, int toleranceEntry, int toleranceOut, bool mustCheckAccessSchedules, string cardNumber, bool isAntiPassback, int doorID, bool verifyQualeno, string deviceTypeOid, bool flag2, bool flag3)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
