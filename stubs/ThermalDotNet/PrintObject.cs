// Stand-in for the ThermalDotNet library: the ticket printer; the ticket is written to a file (README).

using System;
using System.Configuration;
using System.IO;

namespace ThermalDotNet
{
    /// <summary>
    /// The ticket printer: each ticket it would print is written to a text file in the folder of appSettings "TicketsFolder".
    /// </summary>
    public class PrintObject
    {
        #region Properties

        private readonly int _printerIndex;

        #endregion

        #region Constructor

        public PrintObject(int printerIndex)
        {
            _printerIndex = printerIndex;
        }

        #endregion

        #region Methods

        public void printTicketToTicketing(string barcodeValue, string printerDriver, string printerName, string templateLocation)
        {
            try
            {
                string folder = ConfigurationManager.AppSettings["TicketsFolder"];
                if (string.IsNullOrEmpty(folder))
                {
                    folder = "./tickets/";
                }
                Directory.CreateDirectory(folder);

                string barcode = barcodeValue ?? "";
                string safeBarcode = barcode;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    safeBarcode = safeBarcode.Replace(c, '_');
                }
                DateTime now = DateTime.Now;
                string file = Path.Combine(folder, string.Format("ticket_{0}_{1:yyyyMMddHHmmssfff}.txt", safeBarcode, now));

                File.WriteAllText(file,
                    "Barcode=" + barcode + Environment.NewLine +
                    "PrinterDriver=" + printerDriver + Environment.NewLine +
                    "Printer=" + printerName + Environment.NewLine +
                    "PrinterIndex=" + _printerIndex + Environment.NewLine +
                    "Template=" + templateLocation + Environment.NewLine +
                    "Printed=" + now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
                AccessUtils.AccessUtils.Log.Info("Ticket " + barcode + " printed to " + file);
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Error printing ticket " + barcodeValue, ex);
            }
        }

        #endregion
    }
}
