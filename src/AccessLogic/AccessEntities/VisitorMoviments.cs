using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class VisitorMoviments : Moviments
    {
        #region Constructor

        public VisitorMoviments(DataLayerAccess dataLayer) : base(dataLayer)
        {
        }

        public VisitorMoviments(DataLayerAccess dataLayer, string idVisitor, int day, int month, int year, DateTime date, string movimentType, string idDevice, string p9, bool p10, string movimentMotive, Doors door, string doorMovimentType, string cardNumber, int doorID) : base(dataLayer)
        {
        }

        #endregion

        #region Methods

        public void AddMoveDB(bool p1, string p2 = "")
        {
            throw new NotImplementedException();
        }

        public void AddMovimentsVisitorLogs(string idVisitor, DateTime date, int day, int month, int year, int verifyMethod, string idDevice, string idDoor, string doorMovimentType, string cardNumber)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastMovimentVisitors(int count, string idVisitor, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsLastMoviment(string idDevicesList)
        {
            throw new NotImplementedException();
        }

        public bool IsDuplicatedMovementLog(int enrollNumber, DateTime movimentDate)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
