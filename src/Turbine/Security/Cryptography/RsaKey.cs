using System;
using System.Security.Cryptography;
using Turbine.ComponentModel;

namespace Turbine.Security.Cryptography
{
    /// <summary>
    /// <see cref="IRsaKey"/> implemenation.
    /// </summary>
    /// <seealso cref="Turbine.Security.Cryptography.IRsaKey" />
    public class RsaKey : IRsaKey
    {
        private RSACryptoServiceProvider RSACryptoServiceProvider { get; }
        

        /// <summary>
        /// Gets the key parameters.
        /// </summary>
        /// <value>
        /// The key parameters.
        /// </value>
        public RsaKeyParameters KeyParameters { get; }

        /// <summary>
        /// Gets the size of the RSA key.
        /// </summary>
        /// <value>
        /// The size of the key.
        /// </value>
        public int KeySize => KeyParameters.KeySize;

        /// <summary>
        /// Gets the name of the CspParameters compliant key.
        /// </summary>
        /// <value>
        /// The name of the key.
        /// </value>
        public string KeyName => KeyParameters.KeyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsaKey"/> class.
        /// </summary>
        /// <param name="keyParameters">The key parameters.</param>
        public RsaKey(RsaKeyParameters keyParameters)
        {
            // A sealed instance is kept as is; an unsealed one is copied and the copy sealed, so
            // later changes to the caller's object cannot reach this key.
            if (!keyParameters.IsSealed)
            {
                keyParameters = keyParameters.Clone();
                keyParameters.Seal();
            }

            KeyParameters = keyParameters;
            // The key lives in the named CSP key container, and keys with the same KeyName open
            // the same container.
            // Where the platform has no CSP key containers, the key store keeps the named key.
            RSACryptoServiceProvider = OperatingSystem.IsWindows()
                ? new RSACryptoServiceProvider(keyParameters.KeySize, new CspParameters { KeyContainerName = keyParameters.KeyName })
                : RsaKeyStore.Open(keyParameters.KeyName, keyParameters.KeySize);
        }

        /// <summary>
        /// Encrypts the specified data.
        /// </summary>
        /// <param name="data">The data to be encrypted.</param>
        /// <returns>
        /// The encrypted data.
        /// </returns>
        public byte[] Encrypt(byte[] data)
        {
            // false selects PKCS#1 v1.5 padding rather than OAEP; Decrypt must use the same
            // setting.
            return RSACryptoServiceProvider.Encrypt(data, false);
        }

        /// <summary>
        /// Decrypts the specified data.
        /// </summary>
        /// <param name="data">The data to be decrypted.</param>
        /// <returns>
        /// The decrypted data.
        /// </returns>
        public byte[] Decrypt(byte[] data)
        {
            return RSACryptoServiceProvider.Decrypt(data, false);
        }

        /// <summary>
        /// Exports the RSA key in PEM format.
        /// </summary>
        /// <param name="includePrivateKey">If set to <c>true</c>, the private parameters are also exported from the provider.</param>
        /// <returns>
        /// The RSA key in PEM format.
        /// </returns>
        public string ExportPem(bool includePrivateKey)
        {
            // The exported text holds only the public part, whatever includePrivateKey is.
            return RsaExporter.ExportPublicKeyPem(RSACryptoServiceProvider, includePrivateKey);
        }
    }
    /// <summary>
    /// Parameters for creating a <see cref="RsaKey"/>.
    /// </summary>
    /// <seealso cref="Turbine.ComponentModel.SealableObject" />
    /// <seealso cref="System.ICloneable" />
    public class RsaKeyParameters : SealableObject, ICloneable
    {
        /// <summary>
        /// The size of the RSA key.
        /// </summary>
        /// <value>
        /// The size of the key.
        /// </value>
        public int KeySize { get => keySize; set => this.SetProperty(ref keySize, value); }
        int keySize = 1024;

        /// <summary>
        /// Gets or sets the name of the CspParameters compliant key name.
        /// </summary>
        /// <value>
        /// The name of the key.
        /// </value>
        public string KeyName { get => keyName; set => this.SetProperty(ref keyName, value); }
        string keyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsaKeyParameters"/> class.
        /// </summary>
        public RsaKeyParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsaKeyParameters"/> class.
        /// </summary>
        protected RsaKeyParameters(RsaKeyParameters copy)
        {
            KeySize = copy.KeySize;
            KeyName = copy.keyName;
        }

        
        /// <summary>
        /// Explicit implementation, so callers using the class get the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns></returns>
        public RsaKeyParameters Clone()
        {
            // The copy is a separate instance; only KeySize and KeyName are copied, not the
            // sealing state.
            return new RsaKeyParameters(this);
        }


    }
    /// <summary>
    /// <see cref="IRsaKeyProvider"/> implementation.
    /// </summary>
    /// <seealso cref="Turbine.Security.Cryptography.IRsaKeyProvider" />
    public class RsaKeyProvider : IRsaKeyProvider
    {
        /// <summary>
        /// Gets the RSA key.
        /// </summary>
        /// <param name="keyParameters">The key parameters.</param>
        /// <returns></returns>
        public IRsaKey GetKey(RsaKeyParameters keyParameters)
        {
            return new RsaKey(keyParameters);
        }

        /// <summary>
        /// Deletes the key.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        public void DeleteKey(string keyName)
        {
            if (!OperatingSystem.IsWindows())
            {
                RsaKeyStore.Delete(keyName);
                return;
            }

            // Opening the container by name loads its key, or creates one if none exists.
            var cryptoService = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = keyName });
            // Must be set before Clear, so that Clear removes the key from the container instead
            // of leaving it stored.
            cryptoService.PersistKeyInCsp = false;
            cryptoService.Clear();
        }
    }
}
