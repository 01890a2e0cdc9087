/*
 * Turns a plate read by an LPR camera into a gate opening. The camera's gate and door are looked
 * up, then an employee with that plate, or else a visitor, is checked through the entity access
 * methods, which also record the movement. Only a granted check updates the gate's last-open time
 * and fills the two out values with the device and relay that open the gate. GetGateRelayNumber
 * turns the stored relay value into a relay number.
 */
using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;
using DeviceConnections;

namespace AccessLogic
{
    public static partial class Shared
    {
        #region Methods

        /// <summary>
        /// Matrícula lida pela câmara LPR idDevice: procura o funcionário, ou o visitante, com a matrícula e verifica o seu acesso
        /// no equipamento. Com acesso, devolve o equipamento e o relé que abrem a cancela da câmara (Gates); sem acesso, "-1" e -1.
        /// Os argumentos null não são usados.
        /// </summary>
        public static void ProccessPlate(string clientId, string idDevice, string fileName, string plate, Devices devs, Gates gates, object arg6, object arg7, Parameters param, object arg9, VisitorMoviments visitorMoviments, object arg11, out string idSentDevice, out int relayNumber, DataLayerAccess dataLayer)
        {
            // Both outputs are set first, so every early return and any caught exception leaves
            // them at "-1" and -1.
            idSentDevice = "-1";
            relayNumber = -1;

            try
            {
                DataTable dtGates = gates.GetGatesDetailsByDevice(idDevice);
                // A camera without a gate returns before any plate lookup, so no movement is
                // recorded.
                if (dtGates == null || dtGates.Rows.Count == 0)
                {
                    global::AccessUtils.AccessUtils.Log.Debug("ProccessPlate: device without gate " + idDevice);
                    return;
                }
                // Only the first gate row of the device is used.
                DataRow gate = dtGates.Rows[0];

                Hashtable deviceDoors = new Doors(dataLayer).GetDeviceDoors(new Hashtable(), idDevice);
                // The door stored for this device under key -1 is the one passed to the access
                // checks.
                Doors door = (Doors)((Hashtable)deviceDoors[idDevice])[-1];

                bool allowed = false;
                // Both queries always run. An employee match wins over a visitor, and only the
                // first row of each is used.
                DataTable dtEmployees = dataLayer.GetDataTable("SELECT number FROM Employees WHERE plate = @p0", plate);
                DataTable dtVisitors = dataLayer.GetDataTable("SELECT visitorNumber FROM Visitors WHERE plate = @p0", plate);
                if (dtEmployees.Rows.Count > 0)
                {
                    // The movement is checked and recorded at DateTime.Now, not at the time the
                    // camera read the plate.
                    allowed = new Employees(dataLayer).HasEmployeeAccess(Convert.ToInt32(dtEmployees.Rows[0]["number"]), idDevice, DateTime.Now, 1, door,
                        param.AllowAccessOnHolidays, param.AllowAccessOnVacations, param.AllowAccessOnAbsences, false,
                        param.ToleranceEntry, param.ToleranceOut, true, true, -1, -1, -1, -1, "-1", dataLayer.VerifyQualeno, false);
                }
                else if (dtVisitors.Rows.Count > 0)
                {
                    // HasVisitorAccess returns the visitor number or -1, so >= 0 means granted.
                    // The plate goes in the card-number argument, so it is what the recorded
                    // movement shows.
                    allowed = new Visitors(dataLayer).HasVisitorAccess(Convert.ToInt32(dtVisitors.Rows[0]["visitorNumber"]), idDevice, DateTime.Now, 1, door,
                        param.AllowAccessOnHolidays, false, false, param.ToleranceEntry, param.ToleranceOut, true, plate, param.IsAntiPassback, -1,
                        dataLayer.VerifyQualeno, Devices.GetDeviceTypeOids(((DeviceConnection)devs.AllDevices[idDevice]).DeviceType), false, false) >= 0;
                }
                else
                {
                    global::AccessUtils.AccessUtils.Log.Debug("ProccessPlate: plate not found " + plate);
                }

                if (allowed)
                {
                    // The last-open time is written before the outputs are filled.
                    gates.UpdateGatesLastOpen(gate["idGates"].ToString(), DateTime.Now);
                    idSentDevice = gate["idDeviceOpen"].ToString();
                    // The relay comes from the gate's relayOpen column, and idSentDevice comes
                    // from its idDeviceOpen column.
                    relayNumber = GetGateRelayNumber(gate["relayOpen"].ToString());
                }
            }
            catch (Exception ex)
            {
                global::AccessUtils.AccessUtils.Log.Error("Error ProccessPlate: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// O relé da cancela: os quatro relés guardados pelo seu id, ou o número.
        /// </summary>
        private static int GetGateRelayNumber(string relay)
        {
            // The value is lower-cased first, so the four ids match in any letter case.
            switch (relay.ToLower())
            {
                case "aac4f646-cdd6-443a-90b1-f71b2478bdf0":
                    return 1;
                case "7bb77d99-ad72-4984-829f-302519267a11":
                    return 2;
                case "d53a23f4-df46-4612-a5d7-1f12b476f1fc":
                    return 3;
                case "0912054b-3003-4eec-b7e3-999e64527190":
                    return 4;
                default:
                    // Any other value is read as a decimal number, so "2" gives 2. Non-numeric
                    // text throws FormatException, which ProccessPlate catches.
                    return Convert.ToInt32(relay);
            }
        }

        #endregion
    }
}
