/*
 * Error codes for player profile operations, covering renames, tags and retag tokens, id and input
 * validation, permissions and general client or server failures.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameShared;
using GameShared.Map;

namespace PlayerInfoServiceClient
{
	public enum ProfileError
	{
		ERROR_INVALID_ID,
		ERROR_CLIENT,
		ERROR_INVALID_INPUT,
		ERROR_FORBIDDEN,
		ERROR_NO_RENAME_TOKENS,
		ERROR_INVALID_PLAYER,
		ERROR_INVALID_CHARACTERS,
		ERROR_PENDING_NAME_ALREADY_SET,
		ERROR_PENDING_NAME_CANNOT_MATCH_CURRENT_NAME,
		ERROR_NAME_TAKEN,
		ERROR_SERVER,
		ERROR_CLIENT_BAD_REQUEST,
		ERROR_INVALID_TAG,
		ERROR_INSUFFICIENT_RETAG_TOKENS,
		ERROR_TAG_TAKEN,
		ERROR_TAG_CONFLICT
	}
}
