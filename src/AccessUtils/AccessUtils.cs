using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public enum CheckDevice
        {
            Verify
        }

        #region Properties

        public static log4net.ILog Log { get; set; } = log4net.LogManager.GetLogger("AccessTrack");

        public static log4net.ILog LogPush { get; set; } = log4net.LogManager.GetLogger("AccessTrackPush");

        #endregion

        #region Methods

        /// <summary>
        /// O valor como inteiro, ou defaultValue quando não é um número.
        /// </summary>
        public static int GetInt(object value, int defaultValue)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        /// <summary>
        /// Número de cartão em hexadecimal convertido para decimal; "-1" quando não é hexadecimal.
        /// </summary>
        public static string ConvertHexaToDecimal(string hexa)
        {
            ulong result;
            return ulong.TryParse(hexa, System.Globalization.NumberStyles.HexNumber, null, out result) ? result.ToString() : "-1";
        }

        /// <summary>
        /// Indica se algum dos cartões do funcionário está activo.
        /// </summary>
        public static bool HasEmployeeActiveCard(DataTable cards)
        {
            foreach (DataRow card in cards.Rows)
            {
                string active = card["active"].ToString();
                if (active == "1" || active.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
