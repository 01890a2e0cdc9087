// Stand-in for the ThermalDotNet library: the ticket printer; the ticket is written to a file (README).

using System;

namespace ThermalDotNet
{
    public class PrintObject
    {
        #region Constructor

        public PrintObject(int p1)
        {
        }

        #endregion

        #region Methods

        public void printTicketToTicketing(string barcodeValue, string printerDriver, string printerName, string templateLocation)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
