/*
 * Holds access-control settings read from the name/value Parameters table:
 * LoadAccessConfigurationParameters reads all rows into a lookup, then converts each known name
 * into a boolean flag or an integer. Until that call runs, the flags are false and the integers
 * are 0. The constructor also creates an AuxTables on the same data layer.
 */
using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Parameters
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        /// <summary>
        /// Static, so one value is shared by all Parameters instances; nothing in this class sets
        /// it.
        /// </summary>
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
            _dataLayer = dataLayer;
            AllAuxTab = new AuxTables(dataLayer);
        }

        #endregion

        #region Methods

        public bool ConvertStringToBoolean(string value)
        {
            // Null becomes empty, so a missing parameter maps to false; after trimming, only "1"
            // or "true" in any letter case count as true, so "yes" or "2" give false.
            value = (value ?? "").Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Carrega os parâmetros de acesso da tabela Parameters; um parâmetro que falta fica falso ou 0.
        /// </summary>
        public void LoadAccessConfigurationParameters()
        {
            Hashtable values = new Hashtable();
            foreach (DataRow row in _dataLayer.GetDataTable("SELECT name, value FROM Parameters").Rows)
            {
                // A later row with the same name overwrites an earlier one, so the last row read
                // wins.
                values[row["name"].ToString()] = row["value"].ToString();
            }
            // A name absent from the table yields null here, which ConvertStringToBoolean turns
            // into false.
            TasksAreExportedAsEmployees = ConvertStringToBoolean((string)values["TasksAreExportedAsEmployees"]);
            IsAntiPassback = ConvertStringToBoolean((string)values["IsAntiPassback"]);
            AntiPassbackEmployees = ConvertStringToBoolean((string)values["AntiPassbackEmployees"]);
            AllowAccessOnHolidays = ConvertStringToBoolean((string)values["AllowAccessOnHolidays"]);
            AllowAccessOnVacations = ConvertStringToBoolean((string)values["AllowAccessOnVacations"]);
            AllowAccessOnAbsences = ConvertStringToBoolean((string)values["AllowAccessOnAbsences"]);
            ToleranceEntry = global::AccessUtils.AccessUtils.GetInt(values["ToleranceEntry"], 0);
            ToleranceOut = global::AccessUtils.AccessUtils.GetInt(values["ToleranceOut"], 0);
            timeBetweenMovs = global::AccessUtils.AccessUtils.GetInt(values["timeBetweenMovs"], 0);
        }

        #endregion
    }
}
