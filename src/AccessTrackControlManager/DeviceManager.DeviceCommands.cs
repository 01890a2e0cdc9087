using System;
using System.Data;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using DeviceConnections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        /// <summary>
        /// Get the moviments from a Access Control Terminal (ADMS or NONE ADMS)
        /// </summary>
        /// <param name="deviceID">Device ID from the table TID_Devices (EmpresaTrack)</param>
        /// <returns>DataTable with the movements (MovementsFromDevice EmpresaTrack)</returns>
        public DataTable GetMovimentsOffLineDevice(string deviceID)
        {
            // An empty table is returned for an unknown, ADMS or disconnected device, so callers
            // can't tell these cases apart from an empty log.
            DataTable dtTemp = new DataTable();

            if (_deviceList.ContainsKey(deviceID))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                if (dev.IsAdms)
                {
                    return dtTemp;
                }
                else
                {
                    if (dev.Connected)
                    {
                        //Update last communication..
                        UpdateDeviceLastCommunication(deviceID);
                        // Real-time reads stay off while the log is pulled. The try/catch below
                        // makes sure StartRealTimeReads is reached even when the import throws.
                        dev.StopRealTimeReads();

                        #region Importa movimentos

                        #region Proposta para importar apenas movimentos nao registados

                        try
                        {
                            dtTemp = dev.GetGeneralLogData(false, DateTime.Now, DateTime.Now);

                            // Floor used when nothing is stored for today or the stored date can't
                            // be read. After the 5-day shift it becomes 1999-12-27, so in practice
                            // the whole device log is sent.
                            DateTime lastDT = new DateTime(2000, 1, 1);

                            // Only today's stored movements are read, and the last row is taken as
                            // the newest. This relies on the rows coming back in date order.
                            DataTable dtt = _acTrack.Moviments.GetMovimentsFromDevice(dev.IdDevice, false, false, DateTime.Now.Date, DateTime.Now.Date, false);
                            if (dtt != null && dtt.Rows.Count > 0)
                            {
                                try
                                {
                                    lastDT = Convert.ToDateTime(dtt.Rows[dtt.Rows.Count - 1]["dwDate"]);
                                }
                                catch (Exception ex)
                                {
                                    AccessUtils.AccessUtils.Log.Error("", ex);
                                }
                            }

                            // Clamps a stored date that lies in the future, so the 5-day window
                            // still starts before now.
                            if (lastDT > DateTime.Now)
                            {
                                lastDT = DateTime.Now;
                            }
                            // Moves the start back 5 days so late or out-of-order device records
                            // are picked up again. For example, if the newest stored row is today
                            // at 10:00, device rows after 10:00 five days ago are sent, and NOT
                            // EXISTS drops the ones already stored.
                            lastDT = lastDT.AddDays(-5);

                            DataRow[] drs = dtTemp.Select(string.Format("dwDate > '{0}'", lastDT.ToString("yyyy-MM-dd HH:mm:ss")));

                            string query = "";
                            int count = 0;
                            bool batchesStored = true;

                            foreach (DataRow x in drs)
                            {
                                if (Convert.ToDateTime(x["dwDate"]) > lastDT)
                                {
                                    AccessUtils.AccessUtils.Log.Debug(string.Format("dwEnrollNumber: {0}, dwVerifyMode: {1}, dwInOUTMode: {2}, dwWorkCode: {3}, dwDate: {4}, doorID: {5}, tnaEvent: {6}, eventType: {7} ",
                                        x["dwEnrollNumber"].ToString(),
                                        x["dwVerifyMode"].ToString(),
                                        x["dwInOUTMode"].ToString(),
                                        x["dwWorkCode"].ToString(),
                                        Convert.ToDateTime(x["dwDate"]).ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        x["doorID"].ToString(),
                                        x["tnaEvent"].ToString(),
                                        x["eventType"].ToString()));

                                    // Each row becomes an INSERT ... SELECT ... FROM DUAL WHERE
                                    // NOT EXISTS, so running the import again over the 5-day
                                    // overlap does not duplicate stored rows. The check compares
                                    // every field except imported and createdAt. dwDate is stored
                                    // to the second, so two otherwise equal punches in the same
                                    // second collapse into one row.
                                    query += string.Format(@"
                                INSERT INTO MovimentsFromDevice (idDevices, dwEnrollNumber, dwVerifyMode, dwInOUTMode, dwWorkCode, dwDate, doorID, tnaEvent, eventType, imported, createdAt) 
                                SELECT '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}' FROM DUAL
                                WHERE NOT EXISTS (select * from MovimentsFromDevice WHERE idDevices = '{0}' AND dwEnrollNumber = '{1}' AND dwVerifyMode = '{2}' AND dwInOUTMode = '{3}' AND dwWorkCode = '{4}' AND dwDate = '{5}' AND doorID = '{6}' AND tnaEvent = '{7}' AND eventType = '{8}');
                                ",
                                        EscapeSqlValue(dev.IdDevice),
                                        EscapeSqlValue(x["dwEnrollNumber"].ToString()),
                                        EscapeSqlValue(x["dwVerifyMode"].ToString()),
                                        EscapeSqlValue(x["dwInOUTMode"].ToString()),
                                        EscapeSqlValue(x["dwWorkCode"].ToString()),
                                        Convert.ToDateTime(x["dwDate"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                        EscapeSqlValue(x["doorID"].ToString()),
                                        EscapeSqlValue(x["tnaEvent"].ToString()),
                                        EscapeSqlValue(x["eventType"].ToString()),
                                        0,
                                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                    count++;

                                    if (count == 100)
                                    {
                                        // ExecuteQueries sits on the left of && so every full
                                        // batch is still written after an earlier batch failed.
                                        // batchesStored only records whether any batch failed.
                                        batchesStored = _acTrack.Moviments.ExecuteQueries(query) >= 0 && batchesStored;
                                        query = "";
                                        count = 0;
                                    }
                                }
                            }

                            // This flushes the rows left over after the last full batch. When the
                            // row count is zero or a multiple of 100, it passes an empty string,
                            // and clearing the device log then depends on what ExecuteQueries
                            // returns for that.
                            if (_acTrack.Moviments.ExecuteQueries(query) >= 0 && batchesStored)
                            {
                                //if eliminar após importar..
                                if (dev.DeleteMovimentsAfterImport)
                                {
                                    // Runs only when every batch succeeded, and clears the whole
                                    // device log, including rows that the lastDT filter skipped.
                                    dev.ClearLog(false, DateTime.Now, DateTime.Now);
                                }
                            }

                            // On success the caller gets today's stored movements from the
                            // database, not the raw device log. If an exception is thrown after
                            // the device read, dtTemp still holds the raw log from
                            // GetGeneralLogData.
                            dtTemp = _acTrack.Moviments.GetMovimentsFromDevice(dev.IdDevice, true, false, DateTime.Now.Date, DateTime.Now.Date, false);
                        }
                        catch (Exception ex)
                        {
                            AccessUtils.AccessUtils.Log.Error("", ex);
                        }

                        #endregion

                        #endregion

                        dev.StartRealTimeReads();
                    }
                }
            }

            return dtTemp;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal. For example, O'Neil
        /// becomes O''Neil. Null is returned as null, and string.Format writes it as an empty
        /// string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public DataTable GetUsersOnDevice(string deviceID, int doorsInBio, out bool import)
        {
            import = false;

            DataTable dtTemp = new DataTable();

            try
            {

                if (_deviceList.ContainsKey(deviceID))
                {
                    DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                    if (dev.IsAdms)
                    {
                        return dtTemp;
                    }
                    else
                    {
                        if (dev.Connected)
                        {
                            //Update last communication..
                            UpdateDeviceLastCommunication(deviceID);

                            import = true;
                            // import is already true here, so it reports that the device was
                            // reached even if reading the users fails later.
                            DataTable dtDevs = _acTrack.Devs.GetAllDevices();

                            bool getFingerPrints = false;
                            // Each flag is read in its own try, so a failure leaves only that flag
                            // false and the user read still goes ahead.
                            try
                            {
                                getFingerPrints = _acTrack.Devs.IsGetFingerPrintsSet(dtDevs, deviceID);
                            }
                            catch (Exception ex)
                            {
                                AccessUtils.AccessUtils.Log.Error("error getFingerPrints: ", ex);
                            }

                            bool getFace = false;
                            try
                            {
                                getFace = _acTrack.Devs.IsGetFacesSet(dtDevs, deviceID);
                            }
                            catch (Exception ex)
                            {
                                AccessUtils.AccessUtils.Log.Error("error getFace: ", ex);
                            }

                            bool getPalm = false;
                            try
                            {
                                getPalm = _acTrack.Devs.IsGetPalmSet(dtDevs, deviceID);
                            }
                            catch (Exception ex)
                            {
                                AccessUtils.AccessUtils.Log.Error("error getPalm: ", ex);
                            }

                            // The inBio types use the door-based read. getFace and getPalm are not
                            // passed there, and doorsInBio is used only on this path.
                            if (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.inBioC3_2 ||
                                dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.inBioIWEC3)
                            {
                                dtTemp = dev.GetAllUserInfoInbioDoors(getFingerPrints, doorsInBio);
                            }
                            else
                            {
                                AccessUtils.AccessUtils.Log.Debug("getFingerPrints: " + getFingerPrints.ToString() +
                                                "; getFace: " + getFace.ToString());
                                dtTemp = dev.GetAllUserInfo(getFingerPrints, getFace, getPalm);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("error GetUsersOnDevice: ", ex);
            }

            return dtTemp;
        }

        /// <summary>
        /// Muda o acesso de todos utilizadores no terminal.
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public bool ChangeDeviceTimezone(string deviceID, string timezone)
        {
            string tz = timezone;

            bool res = true;

            if (!_deviceList.ContainsKey(deviceID))
                return false;

            DeviceConnection dev = (DeviceConnection) _deviceList[deviceID];

            if (dev.IsAdms)
            {
                return false;
            }

            if (!dev.Connected)
            {
                return false;
            }

            //Update last communication..
            UpdateDeviceLastCommunication(deviceID);

            DataTable dtUsers = dev.GetAllUserInfo(false, false, false);

            if (dtUsers == null || dtUsers.Rows.Count < 1)
            {
                // A connected device with no users counts as success.
                return true;
            }

            foreach (DataRow r in dtUsers.Rows)
            {
                // Enrollment numbers must be numeric. Convert.ToInt32 throws otherwise, and
                // nothing in this method catches it.
                int userID = Convert.ToInt32(r["dwEnrollNumber"]);

                DataTable dtEmployee = _acTrack.Employees.GetEmployeeFromDeviceNumber(userID, false, true);

                // Falls back to the employee number only when the device-number lookup returned an
                // empty table. A null result skips the user.
                if (dtEmployee != null && dtEmployee.Rows.Count == 0)
                    dtEmployee = _acTrack.Employees.GetEmployeeFromNumber(userID, false, true);

                if (dtEmployee == null || dtEmployee.Rows.Count < 1)
                    continue;

                string idEmployee = dtEmployee.Rows[0]["idEmployees"].ToString();

                string userTz = tz;

                // "0" and "-1" ask for each employee's own timezone. If the employee has none
                // stored, the sentinel itself is sent.
                if (tz == "0" || tz == "-1")
                {
                    DataTable dtTMQ = _acTrack.Employees.DB_GetEmployeeTimeZone(idEmployee);

                    if (dtTMQ != null && dtTMQ.Rows.Count > 0)
                    {
                        if (dtTMQ.Rows[0]["idTimezones"] == null || dtTMQ.Rows[0][ "idTimezones"].ToString().Equals(""))
                        {
                            userTz = tz;
                        }
                        else
                        {
                            userTz = dtTMQ.Rows[0][ "idTimezones"].ToString();
                        }
                    }
                }

                // SetUserScheduleInDevice is called before the && so every user is still processed
                // after a failure. res reports whether all of them succeeded.
                res = SetUserScheduleInDevice(userTz, idEmployee, deviceID) && res; // Nova função SDK3
            }
            return res;
        }

        /// <summary>
        /// Altera os parâmetros do terminal inBio.
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ChangeInbioDeviceParameters(string deviceID, string value)
        {
            if (_deviceList.ContainsKey(deviceID))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                // Only inBioC3 and inBioC3T are accepted. There is no IsAdms check on this path.
                if (dev.DeviceType == DeviceConnection.DevicesType.inBioC3 ||
                    dev.DeviceType == DeviceConnection.DevicesType.inBioC3T)
                {
                    if (dev.Connected)
                    {
                        //Update last communication..
                        UpdateDeviceLastCommunication(deviceID);

                        return dev.setInbioParameters(value);
                    }
                }
            }
            return false;
        }

        public bool AddInbioData(string deviceID, int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            if (_deviceList.ContainsKey(deviceID))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                if (dev.DeviceType == DeviceConnection.DevicesType.inBioC3 ||
                    dev.DeviceType == DeviceConnection.DevicesType.inBioC3T)
                {
                    if (dev.Connected)
                    {
                        //Update last communication..
                        UpdateDeviceLastCommunication(deviceID);

                        return dev.InbioData(type, tableName, data, filter, options, ref strResult);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adiciona um novo evento dos inBio.s
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddInbioDeviceEvents(string deviceID, string value)
        {
            if (_deviceList.ContainsKey(deviceID))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                if (dev.DeviceType == DeviceConnection.DevicesType.inBioC3 ||
                    dev.DeviceType == DeviceConnection.DevicesType.inBioC3T)
                {
                    if (dev.Connected)
                    {
                        //Update last communication..
                        UpdateDeviceLastCommunication(deviceID);

                        return dev.setInbioEvents(value);
                    }
                }
            }
            return false;
        }

        public bool DeleteInbioDeviceEvents(string deviceID, string value, out string message)
        {
            bool res = false;
            message = "";
            if (!_deviceList.ContainsKey(deviceID))
            {
                message = "O terminal não foi encontrado na listagem";

                return res;
            }

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.DeviceType == DeviceConnection.DevicesType.inBioC3 ||
                dev.DeviceType == DeviceConnection.DevicesType.inBioC3T)
            {
                if (dev.Connected)
                {
                    //Update last communication..
                    UpdateDeviceLastCommunication(deviceID);

                    res = dev.deleteInbioEvents(value);
                    if (!res)
                        message = "Erro ao eliminar eventos";
                }
                else
                {
                    message = "O terminal não se encontra conectado";
                    res = false;
                }
            }
            else
            {
                // A non-inBio device returns true, so it is not reported as a failure, but the
                // message is still set.
                message = "O terminal não é do tipo inbio/c3";
                res = true;
            }
            return res;
        }

        public bool DeleteAdmin(string deviceID, out string message)
        {
            message = "";
            bool del = false;
            if (!_deviceList.ContainsKey(deviceID))
            {
                message = "O terminal não foi encontrado na listagem";

                return false;
            }

            DeviceConnection dev = (DeviceConnection) _deviceList[deviceID];

            if (dev.Connected)
            {
                //Update last communication..
                UpdateDeviceLastCommunication(deviceID);

                //Desliga o dispositivo para que a operação de limpar seja mais rápida
                dev.EnableDevice(false);

                #region Apaga administradores

                try
                {
                    // EnableDevice(false) comes before this call, and the catch keeps
                    // EnableDevice(true) reachable when it throws, so the device is not left
                    // disabled.
                    if (dev.ClearAdministrators())
                    {
                        //Todos os administradores foram apagados com sucesso!
                        del = true;
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error DeleteUsers: " + ex.Message, ex);
                }

                #endregion

                //Liga o dispositivo
                dev.EnableDevice(true);
            }
            else
            {
                message = "O terminal não se encontra conectado";
            }

            return del;
        }

        public bool DeleteUsers(string deviceID, int number, out string message)
        {
            message = "";
            if (!_deviceList.ContainsKey(deviceID))
            {
                message = "O terminal não foi encontrado na listagem";

                return false;
            }

            bool del = false;

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.Connected)
            {
                //Update last communication..
                UpdateDeviceLastCommunication(deviceID);

                //Desliga o dispositivo para que a operação de limpar seja mais rápida
                dev.EnableDevice(false);

                #region Apaga utilizadores

                try
                {
                    //Apaga os utilizadores
                    if (dev.DeleteEnrollData(number, 12))
                    {
                        //Todos os utilizadores foram apagados com sucesso!
                        del = true;

                        //Verifica se é visitante
                        bool isVis = _acTrack.Visitors.IsVisitor(number);

                        if (isVis)
                        {
                            string idVis = _acTrack.Visitors.GetIdVisitor(number);

                            // "-1" means no matching record, so there is no database link to
                            // remove.
                            if (idVis != "-1")
                            {
                                _acTrack.Devs.DelVisitorInDevice(idVis, dev.IdDevice);
                            }
                        }
                        else //Senao é um funcionario
                        {
                            string idEmployee = _acTrack.Employees.GetIdEmployee(number, true);

                            if (idEmployee != "-1")
                            {
                                _acTrack.Devs.DelUserInDevice(dev.IdDevice, idEmployee);
                            }
                        }

                        dev.RefreshData();
                    }
                    else
                    {
                        message = "Erro ao eliminar funcionário " + number;
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error DeleteUsers: " + ex.Message, ex);
                }

                #endregion

                //Liga o dispositivo
                dev.EnableDevice(true);
            }
            else
            {
                message = "O terminal não se encontra conectado";
            }

            return del;
        }

        public byte[] StartEnroll(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
                return null;

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.IsAdms)
            {
                return null;
            }
            else
            {
                try
                {
                    if (dev.Connected)
                    {
                        UpdateDeviceLastCommunication(deviceID);
                        return dev.StartEnrollWithReturn(-1, -1);
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error StartEnroll: " + ex.Message, ex);
                }

                return null;
            }
        }

        public string ReadCard(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
                return "";

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.IsAdms)
            {
                return "";
            }
            else
            {
                try
                {
                    if (dev.Connected)
                    {
                        UpdateDeviceLastCommunication(deviceID);

                        if (dev.DeviceType == DeviceConnection.DevicesType.iCLockProximity ||
                            dev.DeviceType == DeviceConnection.DevicesType.iCLock260 ||
                            dev.DeviceType == DeviceConnection.DevicesType.iCLock880 ||
                            dev.DeviceType == DeviceConnection.DevicesType.bioPOS ||
                            dev.DeviceType == DeviceConnection.DevicesType.TA100 ||
                            dev.DeviceType == DeviceConnection.DevicesType.SUPREMA ||
                            dev.DeviceType == DeviceConnection.DevicesType.iCLock680 ||
                            dev.DeviceType == DeviceConnection.DevicesType.READER
                        )
                        {
                            readedCard = "-99";
                            // readedCard is reset to "-99" before subscribing, so a value left
                            // over from an earlier read can't end the loop.
                            dev.OnVerifyRFIDCard += Dev_OnVerifyRFIDCard;

                            int i = 0;
                            // Polls the readedCard field, which the event handler sets. "-99"
                            // marks that no card has been read yet. The loop is at most 100
                            // one-second sleeps, so this call can block for about 100 s.
                            while(readedCard == "-99" && i < 100){
                                i++;
                                Thread.Sleep(1000);
                            }
                            // Removes the handler again for the timeout case. If the handler
                            // already removed itself, this removal does nothing.
                            dev.OnVerifyRFIDCard -= Dev_OnVerifyRFIDCard;

                            // A timeout is reported as an empty string, the same as a failed read.
                            if (readedCard == "-99") readedCard = "";

                            return readedCard;
                        }
                        else
                            return dev.ReadCardWithReturn();
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error StartEnroll: " + ex.Message, ex);
                }

                return "";
            }
        }

        void Dev_OnVerifyRFIDCard(object sender, RFIDCardVerifyEventArgs e)
        {
            try
            {
                ((DeviceConnection)sender).OnVerifyRFIDCard -= Dev_OnVerifyRFIDCard;

                if (e.CardNumber < 0)
                {
                    // A negative card number, or any exception below, sets "", which is not "-99",
                    // so the polling loop stops at once and returns an empty result.
                    readedCard = "";
                    return;
                }
                // The result format is "cardNumber;customID".
                readedCard = e.CardNumber.ToString() + ";" + e.CustomID.ToString();
                AccessUtils.AccessUtils.Log.Debug("E.CardNumber :" + e.CardNumber);
            }
            catch
            {
                readedCard = "";
            }
        }

        public string ReadSystemInfo(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
                return "";

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.IsAdms)
            {
                return "";
            }
            else
            {
                try
                {
                    if (dev.Connected)
                    {
                        UpdateDeviceLastCommunication(deviceID);
                        // Any failure, including not being connected, is returned as an empty
                        // string.
                        return dev.ReadSystemInfo();
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error StartEnroll: " + ex.Message, ex);
                }

                return "";
            }

        }

        public string ReadConfig(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
                return "";

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.IsAdms)
            {
                return "";
            }
            else
            {
                try
                {
                    if (dev.Connected)
                    {
                        UpdateDeviceLastCommunication(deviceID);
                        return dev.ReadConfig();
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error StartEnroll: " + ex.Message, ex);
                }

                return "";
            }

        }

        public bool SetSystemInfo(string deviceID, string parameters)
        {
            if (!_deviceList.ContainsKey(deviceID))
                return false;

            DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

            if (dev.Connected)
            {
                //Update last communication..
                UpdateDeviceLastCommunication(deviceID);

                try
                {
                    // At least 8 ';'-separated fields are needed, and extra ones are ignored. The
                    // first three must parse with Convert.ToBoolean ("True" or "False", any case).
                    // A parse failure, or null parameters, is logged and returns false.
                    string[] p = parameters.Split(';');

                    if (p.Length > 7)
                    {
                        bool bDeletePhoto = Convert.ToBoolean(p[0]);
                        bool bSaveLog = Convert.ToBoolean(p[1]);
                        bool bUseCompression = Convert.ToBoolean(p[2]);
                        string identifyScore = p[3];
                        string verifyScore = p[4];
                        string downloadMode = p[5];
                        string finger = p[6];
                        string locale = p[7];

                        return dev.SetConfigurations(bDeletePhoto, bSaveLog, bUseCompression,
                            identifyScore, verifyScore, downloadMode, finger, locale);
                    }
                }
                catch (Exception ex)
                {
                    AccessUtils.AccessUtils.Log.Error("error SetSystemInfo: " + ex.Message, ex);
                }

                return false;
            }
            return false;
        }

        public bool IsDeviceConnected(string deviceID)
        {
            bool res = false;

            if (_deviceList.ContainsKey(deviceID))
            {
                DeviceConnection dev = (DeviceConnection)_deviceList[deviceID];

                if(dev.IsAdms)
                {
                    return false;
                }
                else
                {
                    // In SupremaMode 1 the connection state comes from _supremaServer by IP
                    // instead of dev.Connected. If that server is null, the result is false.
                    if (dev.SupremaMode == 1)
                    {
                        if (dev._supremaServer != null)
                        {
                            res = dev._supremaServer.checkConnect(dev.Ip);
                        }
                    }
                    else
                    {
                        res = dev.Connected;
                    }
                }
            }
            else
                return true;

            AccessUtils.AccessUtils.Log.Debug(deviceID + " -> " + res.ToString());
            Console.WriteLine("{0} -> {1}", deviceID, res);
            return res;
        }

        public bool ResetAntiPassBack()
        {
            // dt is taken once, so every anti-passback reset movement gets the same timestamp, and
            // the "last movement" lookups all use the same cut-off.
            var dt = DateTime.Now;

            if (_acTrack.Param.AntiPassbackEmployees)
            {
                var dtEmployees = _acTrack.Employees.GetAllEmployees("4a4ba34f-3395-4544-843c-db227dd9c1fb"); // ACTIVOS

                var door = new AccessLogic.AccessDevices.Doors(_acTrack.DataLayer);
                door.DoorMovimentType = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                foreach (DataRow x in dtEmployees.Rows)
                {
                    var idEmployee = x["id"].ToString();
                    var dtM = _acTrack.EmployeeMoviments.GetLastMovimentFromDateTime(1, idEmployee, dt);
                    if (dtM != null && dtM.Rows.Count > 0)
                    {
                        // A reset movement is added only when the last movement has one of these
                        // two direction values.
                        if (dtM.Rows[0]["idMovimentsDirection"].ToString() ==
                            "9e2bd17b-a423-48be-b412-8d1b898cd3df" ||
                            dtM.Rows[0]["idMovimentsDirection"].ToString() ==
                            "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b")
                        {
                            var mov = new AccessLogic.AccessEntities.EmployeeMoviments(_acTrack.DataLayer,
                                idEmployee, dt.Day, dt.Month, dt.Year, dt,
                                "36fed3ea-aede-4fa4-b826-b2e647d372b4", "1b427d1e-48e0-43b4-b960-30020af78eaa",
                                string.Empty, false, "Movimento para reinciar anti-passback", door, "d4a7affe-5bb3-421f-a164-9165291a737f", -1, false, true, true, -1, "-1");
                            mov.AddMoveDB();
                        }
                    }
                }
            }

            if (_acTrack.Param.IsAntiPassback)
            {
                var door = new AccessLogic.AccessDevices.Doors(_acTrack.DataLayer);
                door.DoorMovimentType = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                var dtVisitors = _acTrack.Visitors.GetVisitors("-3", false, "-3", false, false);
                foreach (DataRow x in dtVisitors.Rows)
                {
                    var idVisitor = x["idVisitors"].ToString();
                    var dtM = _acTrack.VisitorMoviments.GetLastMovimentVisitors(1, idVisitor, dt);
                    if (dtM != null && dtM.Rows.Count > 0)
                    {
                        if (dtM.Rows[0]["idMovimentsDirection"].ToString() ==
                            "9e2bd17b-a423-48be-b412-8d1b898cd3df" ||
                            dtM.Rows[0]["idMovimentsDirection"].ToString() ==
                            "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b")
                        {
                            door.DoorMovimentType = "0f123128-449c-4c6a-b401-43aa66ba91ae";
                            var mov = new AccessLogic.AccessEntities.VisitorMoviments(_acTrack.DataLayer,
                                idVisitor, dt.Day, dt.Month, dt.Year, dt,
                                "36fed3ea-aede-4fa4-b826-b2e647d372b4", "1b427d1e-48e0-43b4-b960-30020af78eaa",
                                string.Empty, false, "Movimento para reinciar anti-passback", door, door.DoorMovimentType, "", -1);
                            mov.AddMoveDB(false, "");
                        }
                    }
                }
            }

            // Always returns true. Exceptions from the database calls are not caught here.
            return true;
        }

        /// <summary>
        /// importa os horarios dos inBio
        /// </summary>
        public void importerInBioSchedule()
        {
            DataTable dtDevices = _acTrack.Devs.GetAllEnableDevices();

            for (int i = 0; i < dtDevices.Rows.Count; i++)
            {
                if (dtDevices.Rows[i]["type"].ToString() == "57da021f-b2a9-4104-93c2-f4a38d73524b" ||
                    dtDevices.Rows[i]["type"].ToString() == "304014cd-fdd7-4996-ad41-fdcd0e1455f0")
                {
                    string DeviceID = dtDevices.Rows[i]["idDevices"].ToString();

                    if (_deviceList.ContainsKey(DeviceID))
                    {
                        DeviceConnection dev = (DeviceConnection)_deviceList[DeviceID];
                        if (dev.DeviceType == DeviceConnection.DevicesType.inBioC3T || dev.DeviceType == DeviceConnection.DevicesType.inBioC3)
                        {
                            DataTable dtEmployees = _acTrack.Devs.GetUsersInDevice(DeviceID, 0);
                            if (dtEmployees == null)
                            {
                                return;
                            }

                            DataTable dtVisitors = _acTrack.Devs.GetVisitorsInDevice(DeviceID, 0);

                            if (dtVisitors == null)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        public void ScheduleToInBio(DeviceConnection dev, string idEmployee, int enrollNumber, int doorsInBio, string idTimeZones, DataTable dtSchedules)
        {
            try
            {
                if ((dev.DeviceType == DeviceConnection.DevicesType.inBioC3T ||
                     dev.DeviceType == DeviceConnection.DevicesType.inBioC3) && dev.Connected)
                {
                    AccessLogic.AccessEntities.AccessTimeZone tm = _acTrack.AccessTimeZone;

                    foreach (DataRow dr in dtSchedules.Rows)
                    {
                        string idTimezones = dr["idTimeZones"].ToString();
                        // A per-schedule door value below 1 falls back to the doorsInBio argument.
                        // Only a fallback value of -1 skips the row. For example, a row value of 0
                        // with doorsInBio 3 gives 3, and with doorsInBio -1 the row is skipped.
                        int scheduleDoorsInBio = Convert.ToInt32(dr["doorsInBio"]);

                        if (scheduleDoorsInBio < 1)
                        {
                            scheduleDoorsInBio = doorsInBio;
                        }

                        if (scheduleDoorsInBio == -1)
                        {
                            continue;
                        }

                        // tm is the shared _acTrack.AccessTimeZone, reloaded for each row. The
                        // catch sits outside the loop, so one failing row stops the remaining
                        // rows.
                        tm.LoadAccessTimeZone(idTimezones);
                        dev.SetUserAuthorize(enrollNumber.ToString(),
                            tm.NumberTimeZones.ToString(),
                            scheduleDoorsInBio);
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("ScheduleToInBio " + ex);
            }
        }

        public void ScheduleToInBioVisitor(DeviceConnection dev, string idVisitor, int enrollNumber, int doorsInBio, string idTimeZones)
        {
            try
            {
                if ((dev.DeviceType == DeviceConnection.DevicesType.inBioC3T ||
                     dev.DeviceType == DeviceConnection.DevicesType.inBioC3) && dev.Connected)
                {
                    AccessLogic.AccessEntities.AccessTimeZone tm = _acTrack.AccessTimeZone;

                    if (idTimeZones != "")
                    {
                        // The visitor is written only when a timezone is given and doorsInBio is
                        // neither 0 nor -1.
                        if (doorsInBio != -1 && doorsInBio != 0)
                        {
                            tm.LoadAccessTimeZone(idTimeZones);
                            dev.SetUserAuthorize(enrollNumber.ToString(),
                                tm.NumberTimeZones.ToString(),
                                doorsInBio);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("ScheduleToInBio " + ex);
            }
        }
    }
}
