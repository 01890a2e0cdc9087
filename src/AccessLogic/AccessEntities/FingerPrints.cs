/*
 * Converts fingerprint templates between terminal or database tables and FingerPrints objects, and
 * stores or removes them per employee or visitor and per fingerprint type. Both public builders go
 * through BuildList, with a type id that GetFingerPrintTypeId picks for the device's fingerprint
 * type. Templates read from a terminal all take that type, while stored ones are filtered to it.
 * The Add methods insert the owner and type ids that BuildList fills in, so they are meant for
 * objects built there.
 */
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
        private string _id;
        private string _idFingerPrintType;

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

        /// <summary>
        /// Diz se a tabela de dedos lida do terminal tem algum template.
        /// </summary>
        public static bool HasValidFingerPrints(DataTable fingers)
        {
            if (fingers == null || !fingers.Columns.Contains("tmpData"))
            {
                return false;
            }
            foreach (DataRow row in fingers.Rows)
            {
                // Stops at the first non-empty template; a table whose rows all have empty tmpData
                // gives false.
                if (row["tmpData"].ToString() != "")
                {
                    return true;
                }
            }
            return false;
        }

        public void AddFingerPrintToDB()
        {
            // tmpLength is the length of the Base64 text, not of the decoded bytes: a 3-byte
            // template is 4 characters and is stored as 4.
            _dataLayer.ExecuteNonQuery("INSERT INTO FingerPrints (idFingerPrints, idEmployees, idFingerPrintType, fingerIndex, tmpData, tmpLength) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Guid.NewGuid().ToString(), _id, _idFingerPrintType, Index, TemplateStr, TemplateStr.Length);
        }

        public void AddVisitorFingerPrintToDB()
        {
            // Same insert as AddFingerPrintToDB, but the owner id goes into idVisitors instead of
            // idEmployees.
            _dataLayer.ExecuteNonQuery("INSERT INTO FingerPrints (idFingerPrints, idVisitors, idFingerPrintType, fingerIndex, tmpData, tmpLength) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Guid.NewGuid().ToString(), _id, _idFingerPrintType, Index, TemplateStr, TemplateStr.Length);
        }

        /// <summary>
        /// Os dedos lidos do terminal (fingerIndex, tmpData) prontos a guardar para o funcionário ou visitante id, com o tipo de impressão digital do terminal.
        /// </summary>
        public ArrayList BuildFingerPrintsList(string id, DataTable fingers, Devices.DeviceType deviceType)
        {
            // The device type is mapped to its fingerprint type and then to a type id, which every
            // fingerprint in the result takes.
            return BuildList(fingers, id, GetFingerPrintTypeId(Devices.GetFingerPrintType(deviceType)), false);
        }

        public void DelAllEmployeeFingerPrint(string idEmployee, string idFingerPrintType)
        {
            // Only templates of the given type are removed, so the employee's templates of other
            // types stay.
            _dataLayer.ExecuteNonQuery("DELETE FROM FingerPrints WHERE idEmployees = @p0 AND idFingerPrintType = @p1", idEmployee, idFingerPrintType);
        }

        public void DelVisitorFingerPrint(string idVisitor, string idFingerPrintType)
        {
            _dataLayer.ExecuteNonQuery("DELETE FROM FingerPrints WHERE idVisitors = @p0 AND idFingerPrintType = @p1", idVisitor, idFingerPrintType);
        }

        public DataTable GetEmployeeFingerPrint(string idEmployee)
        {
            return _dataLayer.GetDataTable("SELECT fingerIndex, tmpData, tmpLength, idFingerPrintType FROM FingerPrints WHERE idEmployees = @p0 ORDER BY fingerIndex", idEmployee);
        }

        /// <summary>
        /// Os dedos guardados que o terminal aceita: os do seu tipo de impressão digital.
        /// </summary>
        public ArrayList GetFilteredFingerPrintsList(DataTable fingerPrints, DeviceConnection.DevicesType deviceType, string id)
        {
            return BuildList(fingerPrints, id, GetFingerPrintTypeId(Devices.GetFingerPrintType(Devices.GetDeviceType(deviceType))), true);
        }

        public DataTable GetVisitorFingerPrint(string idVisitor)
        {
            return _dataLayer.GetDataTable("SELECT fingerIndex, tmpData, tmpLength, idFingerPrintType FROM FingerPrints WHERE idVisitors = @p0 ORDER BY fingerIndex", idVisitor);
        }

        private ArrayList BuildList(DataTable fingers, string id, string idFingerPrintType, bool onlyOfType)
        {
            ArrayList list = new ArrayList();
            if (fingers == null || !fingers.Columns.Contains("tmpData"))
            {
                return list;
            }
            foreach (DataRow row in fingers.Rows)
            {
                string template = row["tmpData"].ToString();
                // With onlyOfType, stored rows whose idFingerPrintType differs from the device's
                // are skipped; without it, every non-empty row is kept and labelled with the
                // device's type.
                if (template == "" || (onlyOfType && row["idFingerPrintType"].ToString() != idFingerPrintType))
                {
                    continue;
                }
                FingerPrints fp = new FingerPrints(_dataLayer);
                fp._id = id;
                fp._idFingerPrintType = idFingerPrintType;
                fp.Index = Convert.ToInt32(row["fingerIndex"]);
                fp.TemplateStr = template;
                // The template must be valid Base64, or Convert.FromBase64String throws a
                // FormatException that ends the whole build.
                fp.TemplateBytes = Convert.FromBase64String(template);
                // Every fingerprint built here gets "-1" as PasswordFP.
                fp.PasswordFP = "-1";
                list.Add(fp);
            }
            return list;
        }

        /// <summary>
        /// O id do tipo de impressão digital, como o AccessControlManager o escolhe.
        /// </summary>
        private static string GetFingerPrintTypeId(FPrintType fpType)
        {
            // Suprema, and any value outside the two named cases, falls to the default id.
            switch (fpType)
            {
                case FPrintType.Identix:
                    return "6f9ae494-86dd-40ab-a97e-9c5cbd8bc5f2";
                case FPrintType.Biokey:
                    return "e102b72f-02dc-4c99-8a80-b21f29e6879f";
                default:
                    return "9db46876-3e0e-4546-9180-c02a9e4c9180";
            }
        }

        #endregion
    }
}
