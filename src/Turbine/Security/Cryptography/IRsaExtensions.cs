using System;
using System.Security.Cryptography;

namespace Turbine.Security.Cryptography
{
    /// <summary>
    /// Extensions for <see cref="IRsaKey"/>.
    /// </summary>
    public static class IRsaKeyExtensions
    {
        /// <summary>
        /// Exports the RSA key in PEM format.
        /// </summary>
        /// <param name="rsaKey">The RSA key to be exported.</param>
        /// <returns>The RSA key in PEM format as a <see cref="String"/>.</returns>
        public static string ExportPem(this IRsaKey rsaKey)
        {
            Guard.Argument.IsNotNull(rsaKey, nameof(rsaKey));

            // Passes false, so private parameters are not read from the provider.
            return rsaKey.ExportPem(false);
        }
    }


    /// <summary>
    /// Extensions for <see cref="IRsaKeyProvider"/>.
    /// </summary>
    public static class IRsaKeyProviderExtensions
    {
        /// <summary>
        /// Gets the RSA key.
        /// </summary>
        /// <param name="rsaKeyProvider">The rsa key provider.</param>
        /// <param name="keySize">Size of the key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <returns></returns>
        public static IRsaKey GetKey(this IRsaKeyProvider rsaKeyProvider, int keySize, string keyName)
        {
            Guard.Argument.IsNotNull(rsaKeyProvider, nameof(rsaKeyProvider));

            // Builds a new parameter object on each call from the given size and name; both are
            // passed on unchecked.
            return rsaKeyProvider.GetKey(new RsaKeyParameters { KeySize = keySize, KeyName = keyName });
        }
    }
}
