using System.Collections.Generic;
using GameShared;

namespace ServiceClients.Utils
{
	/// <summary>
	/// Quick little wrapper to make the data id formatting work in the POST url.
	/// Avoids the extra leading and trailing '"'s that are a result of Json serialization.
	/// </summary>
	public class DataIDParamWrapper
	{
		/// <summary>
		/// Held so that ToString yields the bare number rather than a quoted JSON string.
		/// </summary>
		DataID id;

		public DataIDParamWrapper(DataID id)
		{
			this.id = id;
		}

		public override string ToString()
		{
			return id.ID.ToString();
		}

		/// <summary>
		/// Copies eagerly into a list, so the input is enumerated once. It throws if ids is null.
		/// </summary>
		public static IEnumerable<DataIDParamWrapper> WrapIDs(IEnumerable<DataID> ids)
		{
			List<DataIDParamWrapper> results = new List<DataIDParamWrapper>();
			foreach (DataID i in ids)
			{
				results.Add(new DataIDParamWrapper(i));
			}
			return results;
		}
	}
}
