using System;
using DeviceConnections;

namespace KimaldiKeyboardManager
{
    public class KeyboardManager
    {
        public enum AutenticationType
        {
            CARTAO,
            CardOnly,
            MATRICULA,
            PROXIMIDADE,
            aCardAndKeys,
            aKey,
            aRFIDCard,
            aRFIDCardAndKeys
        }

        #region Properties

        public KeyboardManager.AutenticationType AutType { get; set; }

        public string DefaultLCDMessage { get; set; }

        public event OnResultKeyboardEventHandler OnResultKeyboard;

        #endregion

        #region Constructor

        public KeyboardManager(DeviceConnection device, KeyboardManager.AutenticationType autenticationType)
        {
        }

        #endregion

        #region Methods

        public void AddKey(DeviceConnection.KimaldiKey key)
        {
            throw new NotImplementedException();
        }

        public void EnterCommand()
        {
            throw new NotImplementedException();
        }

        public void ResetInfoListen()
        {
            throw new NotImplementedException();
        }

        public void StartKeysListen()
        {
            throw new NotImplementedException();
        }

        public void StartTimer()
        {
            throw new NotImplementedException();
        }

        public void StopKeysListen()
        {
            throw new NotImplementedException();
        }

        public void StopTimer()
        {
            throw new NotImplementedException();
        }

        public void WriteToLCDDefaultMessage()
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public delegate void OnResultKeyboardEventHandler(object sender, KeyboardInfoEventArgs e);

    public class KeyboardInfoEventArgs : EventArgs
    {
        #region Properties

        public string CommonIdDevice { get; set; }

        public string IdDevice { get; set; }

        public string Password { get; set; }

        public int UserNumber { get; set; }

        #endregion
    }
}
