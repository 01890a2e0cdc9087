using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Faces
    {
        private DataLayerAccess _dataLayer;

        #region Properties

        public string TemplateStr { get; set; }

        #endregion

        #region Constructor

        public Faces(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        public void AddFaceToDB()
        {
            throw new NotImplementedException();
        }

        public ArrayList BuildFaceList(string id, DataTable faces, Devices.DeviceType deviceType)
        {
            throw new NotImplementedException();
        }

        public void DelAllEmployeeFace(string id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeFace(string idEmployee)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
