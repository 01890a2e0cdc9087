/*
 * Turns face templates, read from a terminal or from the Faces table, into Faces objects and
 * stores or deletes them per employee. BuildFaceList creates one object per row that has a
 * template and fills the private id, index and length that AddFaceToDB then inserts under a new
 * GUID.
 */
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
        private string _id;
        private int _index;
        private int _length;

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
            _dataLayer.ExecuteNonQuery("INSERT INTO Faces (idFaces, idEmployees, faceIndex, tmpData, tmpLength) VALUES (@p0, @p1, @p2, @p3, @p4)",
                Guid.NewGuid().ToString(), _id, _index, TemplateStr, _length);
        }

        /// <summary>
        /// As faces com template (faceIndex, tmpData, tmpLength), lidas do terminal ou da base de dados, do utilizador id.
        /// </summary>
        public ArrayList BuildFaceList(string id, DataTable faces, Devices.DeviceType deviceType)
        {
            ArrayList list = new ArrayList();
            // A null table, or one without a tmpData column, gives an empty list instead of an
            // exception.
            if (faces == null || !faces.Columns.Contains("tmpData"))
            {
                return list;
            }
            foreach (DataRow row in faces.Rows)
            {
                string template = row["tmpData"].ToString();
                // Rows with an empty template are skipped, so three rows with one blank give two
                // faces.
                if (template == "")
                {
                    continue;
                }
                Faces face = new Faces(_dataLayer);
                face._id = id;
                face._index = Convert.ToInt32(row["faceIndex"]);
                // The stored length is taken from the row's tmpLength, not computed from the
                // template text.
                face._length = Convert.ToInt32(row["tmpLength"]);
                face.TemplateStr = template;
                list.Add(face);
            }
            return list;
        }

        public void DelAllEmployeeFace(string id)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM Faces WHERE idEmployees = @p0", id);
        }

        public DataTable GetEmployeeFace(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT faceIndex, tmpData, tmpLength FROM Faces WHERE idEmployees = @p0 ORDER BY faceIndex", idEmployee);
        }

        #endregion
    }
}
