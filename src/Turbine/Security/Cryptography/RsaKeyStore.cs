using System;
using System.IO;
using System.Security.Cryptography;

namespace Turbine.Security.Cryptography
{
    /// <summary>
    /// Named RSA keys where the platform has no CSP key containers: each named key is kept in a file of the
    /// user's key pair folder, as the Mono runtime keeps them.
    /// </summary>
    internal static class RsaKeyStore
    {
        private static string KeyPairFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "keypairs");

        private static string GetKeyPath(string keyName) => Path.Combine(KeyPairFolder, keyName + ".key");

        /// <summary>
        /// Opens the named key, creating it with the given size if none exists.
        /// </summary>
        public static RSACryptoServiceProvider Open(string keyName, int keySize)
        {
            var cryptoService = new RSACryptoServiceProvider(keySize);
            var keyPath = GetKeyPath(keyName);
            if (File.Exists(keyPath))
            {
                cryptoService.ImportCspBlob(File.ReadAllBytes(keyPath));
            }
            else
            {
                Directory.CreateDirectory(KeyPairFolder);
                File.WriteAllBytes(keyPath, cryptoService.ExportCspBlob(true));
            }

            return cryptoService;
        }

        public static void Delete(string keyName)
        {
            File.Delete(GetKeyPath(keyName));
        }
    }
}
