using System;
using System.Data;

namespace AccessLogic.AccessEntities
{
    public class AuxTables
    {
        #region Methods

        public void CreateCommand(string idDevice, string idCommandsDevicesType, string command, string idState, string description)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCommands(int p1, DateTime p2, DateTime p3, string p4, string p5, bool p6, string p7, string p8, int p9, int p10)
        {
            throw new NotImplementedException();
        }

        public void UpdateCommand(string idCommandsDevices, int executed, string errorMessage, string logDetail)
        {
            throw new NotImplementedException();
        }

        public void UpdateCommandUpdatedAt(string idCommandsDevices)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
