namespace AccessLogic.AccessEntities
{
    public class Users
    {
        #region Properties

        public string IdUser { get; set; }

        #endregion
    }
}
