using System;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Parameters
    {
        #region Properties

        public static bool isProccessingCommands;

        public AuxTables AllAuxTab { get; set; }

        public bool AllowAccessOnAbsences { get; set; }

        public bool AllowAccessOnHolidays { get; set; }

        public bool AllowAccessOnVacations { get; set; }

        public bool AntiPassbackEmployees { get; set; }

        public bool IsAntiPassback { get; set; }

        public bool TasksAreExportedAsEmployees { get; set; }

        public int ToleranceEntry { get; set; }

        public int ToleranceOut { get; set; }

        public int timeBetweenMovs { get; set; }

        #endregion

        #region Constructor

        public Parameters(DataLayerAccess dataLayer)
        {
        }

        #endregion

        #region Methods

        public bool ConvertStringToBoolean(string value)
        {
            throw new NotImplementedException();
        }

        public void LoadAccessConfigurationParameters()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
