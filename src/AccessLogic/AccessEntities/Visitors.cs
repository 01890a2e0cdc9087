using System;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public partial class Visitors
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public Groups Groups { get; set; }

        public string IdVisitors { get; set; }

        #endregion

        #region Constructor

        public Visitors(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public string AddOrUpdateVisitor(int number, string name, string p3, string p4, string p5, string p6, string p7, string p8, bool p9, bool p10, string p11, bool p12, int p13, string p14, string p15, int p16, DateTime p17, string p18, string p19, string p20, string p21, string p22, string p23, string p24, string p25, string p26, string p27, DateTime p28, string p29, string p30, string p31, string p32, string p33, string p34, string p35, string p36, DateTime p37, DateTime p38, DateTime p39, string p40, bool p41, bool p42, bool p43)
        {
            throw new NotImplementedException();
        }

        public void AddVisitorsPrintTickets(string ticketNumber, string idDevice, string idVisitor, DateTime datePrint)
        {
            throw new NotImplementedException();
        }

        public void AddVisitorsPrintTicketsLastNumber(string ticketNumber)
        {
            throw new NotImplementedException();
        }

        public bool ConfirmVisitorPassword(int visitorNumber, string password)
        {
            throw new NotImplementedException();
        }

        public void DeleteVisitorsPrintTickets()
        {
            throw new NotImplementedException();
        }

        public string GetIdVisitor(int number)
        {
            throw new NotImplementedException();
        }

        public int GetNextVisitorNumber()
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitor(string idVisitor, bool flag)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorByRfidCardNumber(string cardNumber, bool flag)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorFromNumber(int number, bool flag)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitors(string p1, bool p2, string p3, bool p4, bool p5)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsAssociationsUnder(string idVisitor)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsPrintTicketsLastNumber()
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsTickets(string ticketNumber)
        {
            throw new NotImplementedException();
        }

        public bool IsVisitor(int number)
        {
            throw new NotImplementedException();
        }

        public void LoadVisGroupsSchedules(DateTime date)
        {
            throw new NotImplementedException();
        }

        public bool LoadVisitorData(int number)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitor(string idVisitor, string password)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorsPrintTicketsAlreadyEnter(string idVisitorsPrintTickets)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorsPrintTicketsAlreadyExit(string idVisitorsPrintTickets)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorsPrintTicketsLastNumber(string ticketNumber)
        {
            throw new NotImplementedException();
        }

        public string VisitorAlreadyHasCard(string idVisitor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
