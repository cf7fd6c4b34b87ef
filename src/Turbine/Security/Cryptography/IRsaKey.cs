/*
 * RSA key contract for encrypting, decrypting and exporting as PEM text.
 */
namespace Turbine.Security.Cryptography
{
	public interface IRsaKey
	{
		byte[] Encrypt( byte[] data );

		byte[] Decrypt( byte[] data );

		string ExportPem( bool includePrivateKey );
	}
}
