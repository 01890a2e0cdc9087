/*
 * Loads the holidays once into an in-memory table keyed by calendar date, so callers can test a
 * day with a single key lookup on AllHolidays.
 */
using System;
using System.Collections;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Holidays
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public Hashtable AllHolidays { get; set; }

        #endregion

        #region Constructor

        public Holidays(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Carrega os feriados em AllHolidays, pela data (sem horas), com a sua descrição.
        /// </summary>
        public void LoadAllHolidays()
        {
            Hashtable holidays = new Hashtable();
            try
            {
                foreach (DataRow row in _dataLayer.GetDataTable("SELECT date, description FROM Holidays").Rows)
                {
                    // .Date drops the time part, so a stored value that has a time still matches a
                    // key built from a day at midnight.
                    DateTime date = Convert.ToDateTime(row["date"]).Date;
                    // When two rows fall on the same day, the first one read keeps its
                    // description; without this check, Hashtable.Add would throw on the duplicate
                    // key.
                    if (!holidays.ContainsKey(date))
                    {
                        holidays.Add(date, row["description"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // After a read failure, the rows loaded so far are still published, and
                // AllHolidays is never left null by this call.
                global::AccessUtils.AccessUtils.Log.Error("LoadAllHolidays: " + ex.Message, ex);
            }
            AllHolidays = holidays;
        }

        #endregion
    }
}
