/*
 * Takes the user id from the IdUser app setting once, at construction; a missing setting leaves
 * IdUser null.
 */
using System.Configuration;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Users
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string IdUser { get; set; }

        #endregion

        #region Constructor

        public Users(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
            IdUser = ConfigurationManager.AppSettings["IdUser"];
        }

        #endregion
    }
}
