using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Groups
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string IdGroups { get; set; }

        public ArrayList ListVisitorsGroups { get; set; }

        #endregion

        #region Constructor

        public Groups(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public DataTable GetAllGroupsEmployees(string idGroups)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllGroupsFromOneEmployee(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAllGroupsFromOneVisitor(string idVisitor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
