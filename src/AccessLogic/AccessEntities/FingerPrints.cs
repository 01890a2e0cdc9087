using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DeviceConnections;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class FingerPrints
    {
        private DataLayerAccess _dataLayer;

        public enum FPrintType
        {
            Biokey,
            Identix,
            Suprema
        }

        #region Properties

        public int Index { get; set; }

        public string PasswordFP { get; set; }

        public byte[] TemplateBytes { get; set; }

        public string TemplateStr { get; set; }

        #endregion

        #region Constructor

        public FingerPrints(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public static bool HasValidFingerPrints(DataTable fingers)
        {
            throw new NotImplementedException();
        }

        public void AddFingerPrintToDB()
        {
            throw new NotImplementedException();
        }

        public void AddVisitorFingerPrintToDB()
        {
            throw new NotImplementedException();
        }

        public ArrayList BuildFingerPrintsList(string id, DataTable fingers, Devices.DeviceType deviceType)
        {
            throw new NotImplementedException();
        }

        public void DelAllEmployeeFingerPrint(string idEmployee, string idFingerPrintType)
        {
            throw new NotImplementedException();
        }

        public void DelVisitorFingerPrint(string idVisitor, string idFingerPrintType)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeFingerPrint(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public ArrayList GetFilteredFingerPrintsList(DataTable fingerPrints, DeviceConnection.DevicesType deviceType, string id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorFingerPrint(string idVisitor)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
