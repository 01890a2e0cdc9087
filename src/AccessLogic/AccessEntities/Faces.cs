using System;
using System.Collections;
using System.Data;
using AccessLogic.AccessDevices;

namespace AccessLogic.AccessEntities
{
    public class Faces
    {
        #region Properties

        public string TemplateStr { get; set; }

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
