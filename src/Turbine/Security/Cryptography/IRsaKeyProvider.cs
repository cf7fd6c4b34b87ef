/*
 * Gets an RSA key from parameters and deletes keys by name.
 */
namespace Turbine.Security.Cryptography
{
	public interface IRsaKeyProvider
	{
		IRsaKey GetKey( RsaKeyParameters keyParameters );

		void DeleteKey( string keyName );
	}
}
