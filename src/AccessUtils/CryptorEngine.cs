using System;

namespace AccessUtils
{
    public static class CryptorEngine
    {
        #region Methods

        public static string Decrypt(string cipherString)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
