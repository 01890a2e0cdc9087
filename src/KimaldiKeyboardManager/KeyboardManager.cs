/*
 * Buffers digit keys from a Kimaldi terminal, echoes them on the LCD and, on ENTER, raises
 * OnResultKeyboard with the typed number and password. The key buffer, the pending user number and
 * the listening flag change only under one lock, while LCD writes and the event run after it is
 * released. Keys are ignored until StartKeysListen; StartTimer arms a one-shot timeout that clears
 * the input and restores the default message, and delivering a result stops that timer.
 */
using System;
using System.Threading;
using DeviceConnections;

namespace KimaldiKeyboardManager
{
    /// <summary>
    /// O teclado de um terminal Kimaldi: junta as teclas premidas, mostra-as no LCD e, com ENTER, entrega o número e a password
    /// escritos (OnResultKeyboard). Na autenticação por matrícula pede primeiro o número e depois a password; nas outras só a password.
    /// Sem teclas durante KeysTimeout, o que foi escrito é esquecido e o LCD volta à mensagem inicial.
    /// </summary>
    public class KeyboardManager
    {
        /// <summary>
        /// Milliseconds, used as the timer's due time; the period is infinite, so the timer fires
        /// once.
        /// </summary>
        private const int KeysTimeout = 15000;

        private DeviceConnection _device;
        private Timer _timer;
        private bool _isListening;
        private string _typedKeys = "";
        /// <summary>
        /// -1 means no number has been entered yet; in MATRICULA mode this keeps IsAskingNumber
        /// true.
        /// </summary>
        private int _userNumber = -1;
        private readonly object _lock = new object();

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
            _device = device;
            AutType = autenticationType;
            DefaultLCDMessage = autenticationType == AutenticationType.MATRICULA ? "Introduza Numero: " : "Passe o Cartao";
        }

        #endregion

        #region Methods

        public void AddKey(DeviceConnection.KimaldiKey key)
        {
            string shown;
            lock (_lock)
            {
                // Drops keys while not listening, and any key whose enum value lies outside KEY_0
                // to KEY_9.
                if (!_isListening || key < DeviceConnection.KimaldiKey.KEY_0 || key > DeviceConnection.KimaldiKey.KEY_9)
                {
                    return;
                }
                _typedKeys += ((int)key).ToString();
                // The number is shown as typed and the password masked: three password keys show
                // ***.
                shown = IsAskingNumber() ? _typedKeys : new string('*', _typedKeys.Length);
            }
            // Writes the snapshot taken under the lock, so the device call runs with the lock
            // released.
            _device.WriteToLCD(1, 0, shown);
        }

        /// <summary>
        /// ENTER: na matrícula, o primeiro guarda o número e pede a password; depois entrega o que foi escrito.
        /// </summary>
        public void EnterCommand()
        {
            KeyboardInfoEventArgs result;
            lock (_lock)
            {
                if (!_isListening)
                {
                    return;
                }
                if (IsAskingNumber())
                {
                    int number;
                    // An empty buffer, or more digits than fit in an int, fails TryParse; the
                    // input is dropped and the number is asked for again.
                    if (!int.TryParse(_typedKeys, out number))
                    {
                        _typedKeys = "";
                        return;
                    }
                    _userNumber = number;
                    _typedKeys = "";
                    // A null result tells the code after the lock to prompt for the password
                    // instead of raising the event.
                    result = null;
                }
                else
                {
                    // For types other than MATRICULA, UserNumber is -1 and only the password
                    // carries input; both device id fields take the same value.
                    result = new KeyboardInfoEventArgs
                    {
                        IdDevice = _device.IdDevice,
                        CommonIdDevice = _device.IdDevice,
                        UserNumber = _userNumber,
                        Password = _typedKeys
                    };
                    _typedKeys = "";
                    _userNumber = -1;
                }
            }

            if (result == null)
            {
                _device.WriteToLCD(0, 0, "Introduza Password: ");
                return;
            }

            // Stopping the timer first keeps a pending timeout from rewriting the LCD after the
            // result is delivered; listening stays on.
            StopTimer();
            // Copying the delegate guards against the last subscriber leaving between the null
            // check and the call.
            OnResultKeyboardEventHandler handler = OnResultKeyboard;
            if (handler != null)
            {
                handler(this, result);
            }
        }

        public void ResetInfoListen()
        {
            lock (_lock)
            {
                _typedKeys = "";
                _userNumber = -1;
            }
        }

        public void StartKeysListen()
        {
            lock (_lock)
            {
                _isListening = true;
                _typedKeys = "";
                _userNumber = -1;
            }
        }

        public void StartTimer()
        {
            lock (_lock)
            {
                // OnKeysTimeout runs on a thread-pool thread about KeysTimeout ms later unless
                // StopTimer disposes the timer first.
                _timer = new Timer(OnKeysTimeout, null, KeysTimeout, Timeout.Infinite);
            }
        }

        public void StopKeysListen()
        {
            lock (_lock)
            {
                _isListening = false;
                _typedKeys = "";
                _userNumber = -1;
            }
        }

        public void StopTimer()
        {
            lock (_lock)
            {
                // The null check makes repeated calls harmless, e.g. from EnterCommand and then
                // from the timeout callback.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void WriteToLCDDefaultMessage()
        {
            _device.WriteToLCD(0, 0, DefaultLCDMessage);
        }

        private bool IsAskingNumber()
        {
            return AutType == AutenticationType.MATRICULA && _userNumber == -1;
        }

        private void OnKeysTimeout(object state)
        {
            // Exceptions are caught and logged because an unhandled exception on a timer thread
            // ends the process.
            try
            {
                StopTimer();
                ResetInfoListen();
                WriteToLCDDefaultMessage();
                // Only CARTAO stops listening on timeout; other types keep accepting keys for a
                // fresh entry.
                if (AutType == AutenticationType.CARTAO)
                {
                    StopKeysListen();
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("KeyboardManager: keys timeout", ex);
            }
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
