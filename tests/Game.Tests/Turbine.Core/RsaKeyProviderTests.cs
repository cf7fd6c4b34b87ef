/*
 * Checks that the key provider keeps a key under its name: GetKey returns the same key material
 * until DeleteKey removes it, and then a new key is made.
 */
using System;
using System.Text;
using Turbine.Security.Cryptography;
using Xunit;

namespace Game.Tests.Turbine.Core
{
    /// <summary>
    /// Turbine.Security.Cryptography: the named RSA key that is the player's anonymous identity at login.
    /// </summary>
    public class RsaKeyProviderTests
    {
        [Fact]
        public void ANamedKeyIsTheSameKeyUntilItIsDeleted()
        {
            var provider = new RsaKeyProvider();
            // A GUID suffix gives each run its own key name, so runs neither reuse nor remove each
            // other's stored key.
            var keyParameters = new RsaKeyParameters { KeyName = "GameTests" + Guid.NewGuid().ToString("N"), KeySize = 1024 };
            try
            {
                var first = provider.GetKey(keyParameters);
                var again = provider.GetKey(keyParameters);

                // Equal exported PEM text shows that both calls returned the same key.
                Assert.Equal(first.ExportPem(false), again.ExportPem(false));
                var secret = Encoding.UTF8.GetBytes("challenge");
                // Encrypting with one instance and decrypting with the other proves that they
                // share the private half.
                Assert.Equal(secret, again.Decrypt(first.Encrypt(secret)));

                provider.DeleteKey(keyParameters.KeyName);
                // The deleted name no longer holds the old key, so GetKey makes a fresh one and
                // the export differs.
                Assert.NotEqual(first.ExportPem(false), provider.GetKey(keyParameters).ExportPem(false));
            }
            finally
            {
                // Runs even when an assertion fails, and removes the key created on the line
                // above.
                provider.DeleteKey(keyParameters.KeyName);
            }
        }
    }
}
