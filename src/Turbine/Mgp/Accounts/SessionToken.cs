/*
 * Builds a session token from a dot-separated JWT string with three parts. The constructor parses
 * the string fully before it sets the instantiated flag, and any parse failure throws, so no
 * half-built token is returned. The header and claims are base64url-decoded as UTF-8, and the
 * claims supply the player id, expiry, issue time and static data version. The ping and the local
 * creation time then give an estimate of the server clock offset.
 */
using System;
using System.Linq;

using Turbine.Mgp.Accounts;
using System.Text.RegularExpressions;

namespace Turbine.Mgp.Accounts
{
	/// <summary>
	/// Represents an authentication ticket.
	/// </summary>
	public class SessionToken : ISessionToken
	{
		private readonly Regex StaticDataExtractorRegex = new Regex(@"^sdv=(.*)$");

		public String RawToken { get; private set; }
		public Guid PlayerId { get; private set; }
		public Boolean IsInstantiated { get; }
		public String StaticDataVersion { get; private set; }

		public String JwtHeader { get; private set; }
		public String JwtClaims { get; private set; }

		public DateTime? ExpirationTime { get; private set; }
		public DateTime? IssuedAtTime { get; private set; }
		public TimeSpan? ServerTimeOffset { get; private set; }
		public TimeSpan? Ping { get; private set; }
		public DateTime CreatedAt { get; private set; }

		internal SessionToken(String rawToken, Boolean isInstantiated, IDateTimeProvider dateTimeProvider, TimeSpan ping)
		{
			ParseRawToken(rawToken, dateTimeProvider, ping);

			IsInstantiated = isInstantiated;
			
		}

		public override String ToString()
		{
			return RawToken;
		}

		private void ParseRawToken(String rawToken, IDateTimeProvider dateTimeProvider, TimeSpan ping)
		{
			if (String.IsNullOrEmpty(rawToken)) { throw new AccountException(MgpServiceError.Empty, "Empty authentication token."); }
			String[] components = rawToken.Split('.');
			// A token with too few or too many dots, such as "a.b" or "a.b.c.d", fails here; the
			// third part is never decoded.
			if (components == null || components.Length != 3) { throw new AccountException(MgpServiceError.Empty, String.Format("Unable to parse authentication token. {0}", rawToken)); }

			String jwtHeader = System.Text.Encoding.UTF8.GetString(Turbine.StringUtils.FromBase64UrlString(components[0]));
			String jwtClaims = System.Text.Encoding.UTF8.GetString(Turbine.StringUtils.FromBase64UrlString(components[1]));

			Newtonsoft.Json.Linq.JObject claims = Newtonsoft.Json.Linq.JObject.Parse(jwtClaims);
			String subject = claims.SelectToken("sub").ToString();
			String expirationTime = claims.SelectToken("exp").ToString();
			String issuedAtTime = claims.SelectToken("iat").ToString();
			String application = claims.SelectToken("app").ToString();

			// exp and iat are read as seconds since the Unix epoch, so 90 yields 00:01:30 on that
			// day, with DateTimeKind Unspecified.
			DateTime expiration = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(expirationTime));
			DateTime issuedAt = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(issuedAtTime));

			String staticDataVersion = String.Empty;
			// The app claim is split on commas, and the first element of the form sdv=value
			// supplies the version, so "x,sdv=42" yields "42"; an element reading just "sdv="
			// stops the search with an empty value, which then throws.
			foreach (String element in application.Split(','))
			{
				Match match = StaticDataExtractorRegex.Match(element);
				if (match.Success)
				{
					staticDataVersion = match.Groups[1].Value;
					break;
				}
			}
			if (String.IsNullOrEmpty(staticDataVersion))
			{
				throw new AccountException(MgpServiceError.Empty, "Unable to parse static data version from JWT claims.");
			}

			RawToken = rawToken;
			ExpirationTime = expiration;
			IssuedAtTime = issuedAt;
			CreatedAt = DateTime.UtcNow;
			Ping = ping;
			// Estimates server time minus local time, plus half the round trip: an issue time of
			// 10:00:05, a creation time of 10:00:00 and a 200 ms ping give 5.1 s.
			ServerTimeOffset = (issuedAt - CreatedAt) + TimeSpan.FromMilliseconds(ping.TotalMilliseconds / 2);
			PlayerId = new Guid(subject);
			JwtHeader = jwtHeader;
			JwtClaims = jwtClaims;
			StaticDataVersion = staticDataVersion;
		}
	}
}
