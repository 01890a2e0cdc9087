/*
 * Bundles a device identifier, a common device identifier and a Hashtable of digital inputs, set
 * once in the constructor and exposed only through read-only getters. The Hashtable is kept by
 * reference, so entries the caller or a reader of DigitalInputs adds or removes show up here too.
 */
using System;
using System.Collections;
using DeviceConnections;

namespace AccessTrackControlManager
{
    public class DigitalInputsManager
    {
        #region Atributos
        private String _idDevice;
        private String _commonIdDevice;
        /// <summary>
        /// Keys and values are untyped objects, so every reader must cast entries to their expected
        /// types.
        /// </summary>
        private Hashtable _digitalInputs;
        #endregion Atributos

        #region Propriedades

        #region IdDevice
        public String IdDevice
        {
            get
            {
                return _idDevice;
            }
        }
        #endregion IdDevice

        #region CommonIdDevice
        public String CommonIdDevice
        {
            get
            {
                return _commonIdDevice;
            }
        }
        #endregion CommonIdDevice

        #region DigitalInputs
        public Hashtable DigitalInputs
        {
            get
            {
                return _digitalInputs;
            }
        }
        #endregion DigitalInputs
        #endregion Propriedades

        #region Construtores

        public DigitalInputsManager(String idDevice, String commonIdDevice, Hashtable digitalInputs)
        {
            this._idDevice = idDevice;
            this._commonIdDevice = commonIdDevice;
            // No argument checks: null values are stored and later returned by the properties
            // unchanged.
            this._digitalInputs = digitalInputs; 
        }

        #endregion Construtores
    }
}
