namespace DataLayer
{
    public class DataLayerAccess
    {
        #region Properties

        public string ClientId { get; set; }

        public bool FCP { get; set; }

        public bool InbioMultiCard { get; set; }

        public bool KimaldiUdpCommunication { get; set; }

        public bool OnlySendUserIfHaveSchedule { get; set; }

        public string PathToSaveScreenShot { get; set; }

        public string PosConnSQLServer { get; set; }

        public string RootFolder { get; set; }

        public int TimeRepeatTasks { get; set; }

        public bool VerifyQualeno { get; set; }

        #endregion

        #region Constructor

        public DataLayerAccess(string clientId)
        {
        }

        #endregion
    }
}
