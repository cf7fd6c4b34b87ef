using System;

namespace Turbine.Mgp.Accounts
{
	/// <summary>
	/// Provides access to session token data.
	/// </summary>
	public interface ISessionToken
	{
		/// <summary>
		/// Returns the raw MGP session token.
		/// </summary>
		/// <returns>The raw MGP session token.</returns>
		String RawToken { get; }
		/// <summary>
		/// Gets the player id associated to the session token.
		/// </summary>
		/// <value>The player id associated to the session token.</value>
		Guid PlayerId { get; }
		/// <summary>
		/// Gets a value indicating whether the player associated to the session token has been
		/// instantiated.
		/// </summary>
		/// <value>A value indicating whether the player associated to the session token has been
		/// instantiated.</value>
		Boolean IsInstantiated { get; }
		/// <summary>
		/// Gets the static data version provided by the token, if any.
		/// </summary>
		/// <value>The static data version provided by the token, if any.</value>
		String StaticDataVersion { get; }

		/// <summary>
		/// Gets the time when this session token expires.
		/// </summary>
		/// <value>The time when this session token expires.</value>
		DateTime? ExpirationTime { get; }
		/// <summary>
		/// Gets the time when this session token was issued by the MGP server.
		/// </summary>
		/// <value>The time when this session token was issued by the MGP server.</value>
		DateTime? IssuedAtTime { get; }
		/// <summary>
		/// Gets the time difference between the time when this session token was issued by
		/// the MGP token and the local time, or zero if the IssuedAtTime is null.
		/// </summary>
		/// <value>The time difference between the time when this session token was issued by
		/// the MGP token and the local time.</value>
		TimeSpan? ServerTimeOffset { get; }
		/// <summary>
		/// Gets the latency to the MGP server when this session token was issued.
		/// </summary>
		/// <value>The latency to the MGP server when this session token was issued.</value>
		TimeSpan? Ping { get; }
		/// <summary>
		/// Gets the time (UTC) when this session token was created.
		/// </summary>
		/// <value>The time when this session token was created.</value>
		DateTime CreatedAt { get; }
	}
}
