/*
 * Drives three kinds of device work: text on LED panels, HTML pages for a vehicle-operations
 * panel, and keeping visitor reserves on access devices in step with the database. It also checks
 * the time zones that decide whether a relay should be open and resets people counters. Every
 * public method finds its DeviceConnection in _deviceList by id and calls
 * UpdateDeviceLastCommunication before it talks to the device. Per-device settings come from the
 * first row that _acTrack.Devs.GetDevicesById returns. UpdateDynamicText keeps its paging position
 * for each device in dicLastIndex between calls, so each call shows the next page of rows.
 */
using System;
using System.Data;
using System.Collections;
using AccessLogic;
using AccessLogic.AccessEntities;
using DeviceConnections;
using SupremaServer;
using PushServer;
using System.Threading;
using ThermalDotNet;
using AccessUtils;
using System.Windows.Forms;
using DataLayer;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Text;
using static DeviceConnections.DeviceConnection;
using System.Linq;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        #region Métodos

        #region ProcessReserves

        /// <summary>
        /// The text is split on '|': part 0 is shown, part 1 replaces the configured color and part
        /// 2 the configured font when they are not empty. For example "Hello|red|3" shows "Hello"
        /// in red with font 3, while "Hello||x" keeps both configured values. Width and height
        /// always come from configuration. The method returns false when the device is not
        /// connected, is ADMS, has no configuration row, or when anything throws.
        /// </summary>
        public bool SendTextToLedPanel(string idDevice, int windows, string text)
        {
            try
            {
                // The lookup uses the lowercased id; if no connection is found, the exception that
                // follows is caught below and the method returns false.
                idDevice = idDevice.ToLower();
                DeviceConnection dc = (DeviceConnection)_deviceList[idDevice];

                if (dc.Connected && !dc.IsAdms)
                {

                    UpdateDeviceLastCommunication(idDevice);

                    DataTable acDeviceConfiguration = _acTrack.Devs.GetDevicesById(dc.IdDevice);

                    if (acDeviceConfiguration != null && acDeviceConfiguration.Rows.Count > 0)
                    {
                        string[] splitText = text.Split('|');

                        string ledPanelTextColor = acDeviceConfiguration.Rows[0]["ledPanelTextColor"].ToString();
                        int ledPanelFont = Convert.ToInt32(acDeviceConfiguration.Rows[0]["ledPanelFont"]);

                        if (splitText.Length > 1 && splitText[1] != "")
                        {
                            ledPanelTextColor = splitText[1];
                        }

                        if (splitText.Length > 2 && splitText[2] != "")
                        {
                            // A failed TryParse leaves ledPanelFont at 0, so the configured font
                            // is read again rather than sending font 0.
                            if (!Int32.TryParse(splitText[2], out ledPanelFont))
                            {
                                ledPanelFont = Convert.ToInt32(acDeviceConfiguration.Rows[0]["ledPanelFont"]);
                            }
                        }

                        return dc.SendStaticTextLedPanel(windows, splitText[0], ledPanelTextColor, ledPanelFont,
                                                        Convert.ToInt32(acDeviceConfiguration.Rows[0]["ledPanelWidth"]),
                                                        Convert.ToInt32(acDeviceConfiguration.Rows[0]["ledPanelHeight"]));

                    }

                }
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// The state object carries the device id, which is turned back into a string to refresh
        /// that device's HTML panel.
        /// </summary>
        private void _device_OnPCBoxTV(object state)
        {
            UpdateDynamicText(state.ToString());

        }

        //UPDATE TEXT METHODS

        public void UpdateDynamicText(string idDevice)
        {
            // Builds one HTML page and posts it to the device: each row is rendered with
            // templateDynamic, all rows are joined, and the result replaces $dynamic$ in
            // templateStatic. Rows that started loading in the last two minutes take priority and
            // are all shown at once. Otherwise the rows are paged numberLinesPerPage at a time,
            // and dicLastIndex holds where the next call resumes.
            try
            {
                AccessUtils.AccessUtils.Log.Debug("update dynamic text: " + idDevice);
                // Here the id is used as given, not lowercased, and a null entry skips the update
                // without logging.
                DeviceConnection dc = (DeviceConnection)_deviceList[idDevice];
                if (dc != null)
                {

                    UpdateDeviceLastCommunication(idDevice);

                    //Obter template estático
                    DataTable acDeviceConfiguration = _acTrack.Devs.GetDevicesById(dc.IdDevice);
                    if (acDeviceConfiguration != null && acDeviceConfiguration.Rows.Count > 0)
                    {

                        string result = "";

                        try
                        {

                            string url = "http://" + dc.Ip + ":" + dc.Port + "/updatehtmltemplate";

                            string templateStatic = acDeviceConfiguration.Rows[0]["templateStatic"].ToString();
                            string dynamicTextForTemplate = "";
                            string templateDynamic = acDeviceConfiguration.Rows[0]["templateDynamic"].ToString();
                            bool onlyOperationsNotCompleted = Convert.ToBoolean(acDeviceConfiguration.Rows[0]["onlyOperationsNotCompleted"]);
                            int numberLinesPerPage = Convert.ToInt32(acDeviceConfiguration.Rows[0]["numberLinesPerPageTemplateDynamic"]);
                            int lastIndex = 0;

                            // The first call for a device registers a start index of 0, so later
                            // calls can overwrite it by key.
                            if (dicLastIndex.ContainsKey(dc.IdDevice))
                            {
                                lastIndex = dicLastIndex[dc.IdDevice];
                            }
                            else
                            {
                                dicLastIndex.Add(dc.IdDevice, 0);
                            }

                            int lineNumber = 0;

                            int index = lastIndex;

                            DataTable dtDocuments = _acTrack.Devs.GetFactoryRegisterVehicles();

                            if (dtDocuments != null && dtDocuments.Rows.Count > 0)
                            {

                                // When every row fits on one page, a saved mid-list position is
                                // dropped so the full list is shown from the top.
                                if (index > 0)
                                {
                                    if (dtDocuments.Rows.Count <= numberLinesPerPage)
                                    {
                                        index = 0;
                                    }
                                }

                                // The filter keeps state-1 rows whose loadTime is within the last
                                // two minutes. The cutoff is formatted as yyyy-MM-dd HH:mm:ss so
                                // that DataTable.Select can compare it.
                                DataRow[] dtArr = dtDocuments.Select("state = 1 AND loadTime > '" + DateTime.Now.AddMinutes(-2).ToString("yyyy-MM-dd HH:mm:ss") + "'");

                                if (dtArr != null && dtArr.Length > 0)
                                {
                                    // Priority mode ignores paging and saves 0, so normal paging
                                    // starts again from the first row afterwards.
                                    index = 0;

                                    foreach (DataRow dr in dtArr)
                                    {

                                        // Convert.ToDateTime throws on a DBNull time. The inner
                                        // catch then stops the whole update, so nothing is posted
                                        // and the index is not saved.
                                        DateTime arriveTime = Convert.ToDateTime(dr["arriveTime"]);
                                        DateTime loadTime = Convert.ToDateTime(dr["loadTime"]);
                                        DateTime finishTime = Convert.ToDateTime(dr["finishTime"]);
                                        int state = Convert.ToInt32(dr["state"]);
                                        string descstate = "EM PREPARAÇÃO";
                                        string color = "Back_state3";
                                        // Every priority row is labelled as in preparation. Its
                                        // waiting time runs from arrival to load and its loading
                                        // time from load until now.
                                        TimeSpan waitingTime = loadTime - arriveTime;
                                        TimeSpan loadingTime = DateTime.Now - loadTime;
                                        // The hh\:mm format shows only the hours and minutes parts
                                        // of the span, so 26 h 30 min appears as 02:30.
                                        string sWaitingTime = waitingTime.ToString(@"hh\:mm");
                                        string sLoadingTime = loadingTime.ToString(@"hh\:mm");

                                        // A corrected plate is preferred, and the raw plate is
                                        // used only when the corrected one is empty.
                                        string plate = dr["correctedPlate"].ToString();

                                        if (plate == "")
                                        {
                                            plate = dr["plate"].ToString();
                                        }

                                        // Each placeholder is replaced literally. $nDoc$ joins the
                                        // series code and the document number with no separator.
                                        dynamicTextForTemplate += templateDynamic.Replace("$type$", dr["operationType"].ToString())
                                            .Replace("$plate$", plate)
                                            .Replace("$arriveTime$", arriveTime.ToString("HH:mm"))
                                            .Replace("$state$", descstate)
                                            .Replace("$color$", color)
                                            .Replace("$weight$", dr["weight"].ToString())
                                            .Replace("$loadTime$", sLoadingTime)
                                            .Replace("$waitingTime$", sWaitingTime)
                                            .Replace("$operator$", dr["operator"].ToString())
                                            .Replace("$place$", dr["place"].ToString())
                                            .Replace("$entity$", dr["Desc_Entidade"].ToString())
                                            .Replace("$nDoc$", dr["Codigo_Serie"].ToString() + dr["Numero_Doc"].ToString());

                                    }

                                }
                                else
                                {
                                    // endIndex stays at -1 until the loop wraps past the last row.
                                    // It then marks the row where the page started, so no row is
                                    // shown twice on one page.
                                    int endIndex = -1;

                                    while (index < dtDocuments.Rows.Count)
                                    {
                                        if (endIndex != -1)
                                        {
                                            if (index == endIndex)
                                            {
                                                break;
                                            }
                                        }

                                        DataRow dr = dtDocuments.Rows[index];

                                        DateTime arriveTime = Convert.ToDateTime(dr["arriveTime"]);
                                        DateTime loadTime = Convert.ToDateTime(dr["loadTime"]);
                                        DateTime finishTime = Convert.ToDateTime(dr["finishTime"]);
                                        int state = Convert.ToInt32(dr["state"]);
                                        string descstate = "";
                                        string color = "";
                                        TimeSpan waitingTime = new TimeSpan();
                                        TimeSpan loadingTime = new TimeSpan();

                                        // State 0 is waiting, and its time counts from arrival.
                                        // State 1 is preparation for the first two minutes after
                                        // loadTime and loading after that. States 2 and 5 show
                                        // only when onlyOperationsNotCompleted is false, and only
                                        // for one hour after finishTime or arriveTime
                                        // respectively. Any other state is rendered with an empty
                                        // label, an empty color and 00:00 times.
                                        switch (state)
                                        {
                                            case 0:
                                                descstate = "EM ESPERA";
                                                color = "Back_state2";
                                                waitingTime = DateTime.Now - arriveTime;
                                                break;
                                            case 1:
                                                if (loadTime > DateTime.Now.AddMinutes(-2))
                                                {
                                                    descstate = "EM PREPARAÇÃO";
                                                    color = "Back_state3";
                                                }
                                                else
                                                {
                                                    descstate = "EM CARGA";
                                                    color = "Back_state1";
                                                }
                                                waitingTime = loadTime - arriveTime;
                                                loadingTime = DateTime.Now - loadTime;
                                                break;
                                            case 2:

                                                // A skipped row uses `continue`, so it does not
                                                // count towards lineNumber and the page is still
                                                // filled from later rows.
                                                if (onlyOperationsNotCompleted)
                                                {
                                                    index++;
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (finishTime.AddHours(1) < DateTime.Now)
                                                    {
                                                        index++;
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        descstate = "FINALIZADO";
                                                        color = "Back_state0";
                                                        waitingTime = loadTime - arriveTime;
                                                        loadingTime = finishTime - loadTime;
                                                    }
                                                }

                                                break;
                                            case 5:
                                                if (onlyOperationsNotCompleted)
                                                {
                                                    index++;
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (arriveTime.AddHours(1) < DateTime.Now)
                                                    {
                                                        index++;
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        descstate = "DESCARGA";
                                                        color = "Back_state0";
                                                        waitingTime = loadTime - arriveTime;
                                                        loadingTime = finishTime - loadTime;
                                                    }
                                                }
                                                break;
                                        }

                                        string waitingTimeConvert = waitingTime.ToString(@"hh\:mm");
                                        string loadingTimeConvert = loadingTime.ToString(@"hh\:mm");

                                        string plate = dr["correctedPlate"].ToString();

                                        if (plate == "")
                                        {
                                            plate = dr["plate"].ToString();
                                        }

                                        dynamicTextForTemplate += templateDynamic.Replace("$type$", dr["operationType"].ToString())
                                            .Replace("$plate$", plate)
                                            .Replace("$arriveTime$", arriveTime.ToString("HH:mm"))
                                            .Replace("$state$", descstate)
                                            .Replace("$color$", color)
                                            .Replace("$weight$", dr["weight"].ToString())
                                            .Replace("$loadTime$", loadingTimeConvert)
                                            .Replace("$waitingTime$", waitingTimeConvert)
                                            .Replace("$operator$", dr["operator"].ToString())
                                            .Replace("$place$", dr["place"].ToString())
                                            .Replace("$entity$", dr["Desc_Entidade"].ToString())
                                            .Replace("$nDoc$", dr["Codigo_Serie"].ToString() + dr["Numero_Doc"].ToString());

                                        lineNumber++;

                                        // When the page is full, index moves past the last row
                                        // shown. That value is saved as the start of the next
                                        // call's page.
                                        if (lineNumber == numberLinesPerPage)
                                        {
                                            index++;
                                            break;
                                        }

                                        // The wrap is only needed when the page started mid-list.
                                        // At the last row, index is set to -1 so that the
                                        // increment gives 0, and endIndex stops the loop before
                                        // the start row. For example, with 10 rows, 4 per page and
                                        // lastIndex 8, the page shows rows 8, 9, 0 and 1 and saves
                                        // 2. The next call shows rows 2 to 5 and saves 6.
                                        if (lastIndex > 0)
                                        {
                                            if (index == dtDocuments.Rows.Count - 1)
                                            {
                                                index = -1;
                                                endIndex = lastIndex;
                                            }
                                        }

                                        index++;

                                    }

                                    // Reaching the end without filling a page makes the next call
                                    // start from the first row.
                                    if (index == dtDocuments.Rows.Count)
                                    {
                                        index = 0;
                                    }
                                }
                            }

                            // The position is saved before the post, so a failed post still moves
                            // the next call on to the next page. With no rows at all, the previous
                            // position is kept.
                            dicLastIndex[dc.IdDevice] = index;

                            templateStatic = templateStatic.Replace("$dynamic$", dynamicTextForTemplate);

                            using (WebClient client = new WebClient())
                            {
                                var data = new NameValueCollection
                                {
                                    { "text", templateStatic },
                                    { "description", acDeviceConfiguration.Rows[0]["descriptionOfHtml"].ToString() }
                                };

                                // UploadValues sends the two fields as a form-encoded POST. The
                                // reply is decoded as UTF-8 and is only written to the debug log.
                                byte[] resultBytes = client.UploadValues(url, data);
                                result = Encoding.UTF8.GetString(resultBytes);
                                AccessUtils.AccessUtils.Log.Debug("result: " + result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Template, data and network errors end here. They do not affect the
                            // other devices or the outer catch.
                            AccessUtils.AccessUtils.Log.Error(ex.Message, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("", ex);
            }
        }

        /// <summary>
        /// Returns false for an unknown id or a device that stays disconnected after one connection
        /// attempt. It returns true for a disabled device without doing anything, and true after a
        /// full pass. The pass first removes visitors who no longer hold a reserve right now, then
        /// sends every current reserve, and then the inbio information.
        /// </summary>
        public bool ProcessReserves(string idDevices)
        {
            if (!_deviceList.ContainsKey(idDevices))
            {
                return false;
            }

            DeviceConnection dc = (DeviceConnection)_deviceList[idDevices];

            if (dc.Enable)
            {
                if (!dc.Connected)
                {
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect to process reserves: {0}", dc.Name));
                    // Only one connection attempt is made; if it fails, the check below falls
                    // through to return false.
                    dc.ConnectEthernet();
                }

                if (dc.Connected)
                {

                    UpdateDeviceLastCommunication(idDevices);

                    DateTime dtNow = DateTime.Now;

                    #region visitantes

                    DataTable visitorTable = _acTrack.Devs.GetVisitorsInDevice(dc.IdDevice, 0);

                    if (visitorTable != null)
                    {
                        foreach (DataRow dr in visitorTable.Rows)
                        {
                            string idVisitors = dr["idVisitors"].ToString();
                            // A visitor stays on the device only while a reserve exists for this
                            // visitor, this device and the current time, which is taken once as
                            // dtNow for the whole pass.
                            DataTable dtav = _acTrack.Spaces.GetReservesByVisitorAndDateAndDevice(idVisitors, dtNow, dc.IdDevice);

                            if (dtav == null || dtav.Rows.Count == 0)
                            {
                                AccessUtils.AccessUtils.Log.Info(string.Format("delete visitor reserve, number: {0}", dr["number"].ToString()));
                                string resultCode;
                                // The delete result code is not checked, and the loop goes on with
                                // the next visitor either way.
                                this.DeleteUsers(dc.IdDevice, Convert.ToInt32(dr["number"]), out resultCode);
                                // The 100 ms pause spaces out the commands sent to the device.
                                Thread.Sleep(100);
                            }
                        }

                    }

                    #endregion visitantes

                    #region Reserves
                    //Get Reserves

                    DataTable dtRes = _acTrack.Spaces.GetReservesByDeviceAndDate(dtNow, dc.IdDevice);

                    if (dtRes != null && dtRes.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtRes.Rows.Count; i++)
                        {
                            int number = Convert.ToInt32(dtRes.Rows[i]["number"]);

                            // Each reserve sends its visitor number and time zone id. The result
                            // is only logged, and a failure neither stops the loop nor changes the
                            // return value.
                            bool result = this.SetVisitorDevice(idDevices, number, true, true, true, true, true, 0, 15, true, true, dtRes.Rows[i]["idTimeZones"].ToString());

                            AccessUtils.AccessUtils.Log.Info(string.Format("result of send visitor {0}: {1}", number, result));

                            Thread.Sleep(100);
                        }
                    }

                    #endregion Reserves

                    #region inbio

                    // This runs after the reserves on every connected pass, whatever the earlier
                    // results were.
                    SendInbioInformation(dc.IdDevice);

                    #endregion inbio

                    return true;
                }
            }
            else
            {
                AccessUtils.AccessUtils.Log.Info(string.Format("device not enabled {0}", dc.Name));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only SPU devices are acted on. The current time is checked against the time zone, with a
        /// missing id counting as outside, and the result is passed to CheckOpenStatus for the
        /// given relay. The method returns true whenever nothing throws, even for non-SPU devices
        /// or an entry that is not a DeviceConnection.
        /// </summary>
        public bool CheckDevicesOpenTimeZones(string idDevices, string idTimeZones,int relay)
        {
            try
            {
                idDevices = idDevices.ToLower();
                if (_deviceList[idDevices] is DeviceConnection dc)
                {               
                    if (dc.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SPU)
                    {
                        bool isInside = CheckIfInsideTimezone(idTimeZones, false);
                        CheckOpenStatus(relay,dc,isInside, false);
                    }
                }
                return true;
                    
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Error("Error LprScreenShot: " + e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// Check if a swing sets for opening or locked
        /// </summary>
        /// <param name="doorNumber">swing 1 or 2</param>
        /// <param name="ip">swing ip</param>
        /// <param name="port">swing port</param>
        /// <param name="communicationLogin">login to communicate</param>
        /// <param name="communicationPassword">password to communicate</param>
        bool CheckStatus(int doorNumber, string ip,string port, string communicationLogin, string communicationPassword)
        {
            // Posts to relays.cgi with the given credentials and searches the reply for an
            // 11-character window that starts with "Status". Within that window, character 8 gives
            // door 1 and character 10 gives door 2, and '1' means true. Only the first match is
            // used. A reply shorter than 11 characters, no match, any other door number, or any
            // exception, including the 1000 ms read timeout, gives false.
            try
            {
                string uri = "http://" + ip + ":" + port + "/relays.cgi";

                System.Net.WebRequest req = System.Net.WebRequest.Create(uri);

                req.Credentials = new System.Net.NetworkCredential(communicationLogin, communicationPassword);

                req.Method = "POST";

                req.ContentType = "";

                req.ContentLength = 0;

                System.IO.Stream reqstrReal = req.GetResponse().GetResponseStream();
                reqstrReal.ReadTimeout = 1000; 
                System.IO.StreamReader reqstreamReal = new System.IO.StreamReader(
                                  reqstrReal,
                                  System.Text.Encoding.UTF8);

                //read the response to a string
                var pageResult = reqstreamReal.ReadToEnd();

                //close the response object
                reqstrReal.Close();
                char[] strBuff = new char[11];

                for (int i=0; i<= pageResult.Length-11; i++)
                {
                    for (int j = 0; j < 11; j++)
                    {
                        strBuff[j] = pageResult[i + j];
                    }

                    if (strBuff[0] == 'S' &&
                        strBuff[1] == 't' &&
                        strBuff[2] == 'a' &&
                        strBuff[3] == 't' &&
                        strBuff[4] == 'u' &&
                        strBuff[5] == 's')
                    {
                        if(doorNumber==1 && strBuff[8] == '1')
                        {
                            return true;
                        }
                        else if (doorNumber == 2 && strBuff[10] == '1')
                        {
                            return true;
                        }
                        break;
                    }
                }
                      
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same enable and connect steps as ProcessReserves. When connected, it returns
        /// the device's own result; it returns true for a disabled device and false when the
        /// connection fails.
        /// </summary>
        public bool ClearCountPeople(string idDevices)
        {
            if (!_deviceList.ContainsKey(idDevices))
            {
                return false;
            }

            DeviceConnection dc = (DeviceConnection)_deviceList[idDevices];

            if (dc.Enable)
            {
                if (!dc.Connected)
                {
                    AccessUtils.AccessUtils.Log.Debug(string.Format("Device not connected, try to connect to process clear count people: {0}", dc.Name));
                    dc.ConnectEthernet();
                }

                if (dc.Connected)
                {
                    UpdateDeviceLastCommunication(idDevices);
                    return dc.ClearCountPeople();
                }
            }
            else
            {
                 AccessUtils.AccessUtils.Log.Info(string.Format("device not enabled {0}", dc.Name));
                return true;
            }

            return false;
        }
        
        #endregion ProcessReserves

        #region Private Methods

        /// <summary>
        /// Loads the time zone and takes the schedule blocks for a holiday if today is one, or for
        /// today's weekday otherwise. Each block's start and stop are placed on today's date at
        /// whole minutes, and both ends are inclusive. For example, for a block 08:00–12:30,
        /// 12:30:40 is outside because the stop is 12:30:00. A block that stops before it starts
        /// never matches. An empty id returns defaultIfNotExist.
        /// </summary>
        bool CheckIfInsideTimezone(string idTimeZones, bool defaultIfNotExist)
        {

            if (!string.IsNullOrEmpty(idTimeZones))
            {
                AccessTimeZone objElem = _acTrack.AccessTimeZone;

                objElem.LoadAccessTimeZone(idTimeZones);
                Hashtable tbSchedule = objElem.ConvertSchedulesCollection();

                DayOfWeek day = DateTime.Now.DayOfWeek;
                // The holidays are reloaded on every call, so a newly added holiday takes effect
                // without a restart.
                _acTrack.Holidays.LoadAllHolidays();
                if (_acTrack.Holidays.AllHolidays.ContainsKey(DateTime.Now.Date))
                {
                    DayScheduleBlockCollection col = (DayScheduleBlockCollection)tbSchedule[AccessTimeZone.HolidaysDay];
                    DayScheduleBlock dsb = new DayScheduleBlock();
                    for (int i = 0; i < col.Count; i++)
                    {
                        dsb = col[i];
                        DateTime dtstart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dsb.StartHour.Hour, dsb.StartHour.Minute, 0);
                        DateTime dtstop = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dsb.StopHour.Hour, dsb.StopHour.Minute, 0);
                        if (DateTime.Now >= dtstart && DateTime.Now <= dtstop)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // The keys are scanned for today's weekday; if today has no entry, the result
                    // is false.
                    foreach (DayOfWeek d in tbSchedule.Keys)
                    {
                        if (day == d)
                        {
                            DayScheduleBlockCollection col = (DayScheduleBlockCollection)tbSchedule[d];
                            DayScheduleBlock dsb = new DayScheduleBlock();
                            for (int i = 0; i < col.Count; i++)
                            {
                                dsb = col[i];
                                DateTime dtstart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dsb.StartHour.Hour, dsb.StartHour.Minute, 0);
                                DateTime dtstop = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dsb.StopHour.Hour, dsb.StopHour.Minute, 0);
                                if (DateTime.Now >= dtstart && DateTime.Now <= dtstop)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                
                return false;
            }
            else return defaultIfNotExist;
        }

        #endregion Private Methods

        #endregion Métodos
    }
}
