/*
 * Reads group membership through the shared data layer: the members of one group, with the device
 * privilege and inBio doors kept on each membership, and the reverse lookups of the groups that
 * one employee or one visitor belongs to. Each method passes its id as the single parameter @p0
 * and returns the resulting DataTable as is.
 */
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

        /// <summary>
        /// Os funcionários do grupo, com o privilégio e as portas inBio com que vão para os terminais.
        /// </summary>
        public DataTable GetAllGroupsEmployees(string idGroups)
        {
            // Privilege and doors come from the GroupsEmployees link row, not from the employee,
            // so one employee can carry different values in each group; rows are sorted by
            // employee number.
            return _dataLayer.GetDataTable(@"SELECT e.idEmployees, e.number, e.name, e.enable, e.identityTicketDate, ge.devicePrivilege, ge.doorsInBio
                FROM GroupsEmployees ge JOIN Employees e ON e.idEmployees = ge.idEmployees WHERE ge.idGroups = @p0 ORDER BY e.number", idGroups);
        }

        public DataTable GetAllGroupsFromOneEmployee(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT g.idGroups, g.number, g.name FROM Groups g JOIN GroupsEmployees ge ON ge.idGroups = g.idGroups WHERE ge.idEmployees = @p0 ORDER BY g.number",
                idEmployee);
        }

        public DataTable GetAllGroupsFromOneVisitor(string idVisitor)
        {
            return _dataLayer.GetDataTable("SELECT g.idGroups, g.number, g.name FROM Groups g JOIN GroupsVisitors gv ON gv.idGroups = g.idGroups WHERE gv.idVisitors = @p0 ORDER BY g.number",
                idVisitor);
        }

        #endregion
    }
}
