/*
 * Shared base for the JSON encoder and decoder; it adds nothing to SerializerCommon's context
 * stack.
 */
using Newtonsoft.Json;

namespace GameShared
{
	public abstract class JsonCommon : SerializerCommon
	{

	}
}
