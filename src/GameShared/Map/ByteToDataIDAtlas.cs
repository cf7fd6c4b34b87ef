using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// Gives up to 256 DataIDs a one-byte ID each, in the order they are registered.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ByteToDataIDAtlas : IDataIDAtlas<byte>
    {
        /// <summary>
        /// The atlas ID of each DataID is its index in this list.
        /// </summary>
        [JsonProperty]
        private List<DataID> dataIDs = new List<DataID>();

        private Dictionary<DataID, byte> atlasIDs;

        public byte RegisterDataID(DataID dataID)
        {
            byte atlasID;
            if (TryGetAtlasIDByDID(dataID, out atlasID))
            {
                return atlasID;
            }
            if (dataIDs.Count > byte.MaxValue)
            {
                throw new InvalidOperationException(string.Format("Error: atlas is full, cannot register Data ID: {0}", dataID));
            }
            atlasID = (byte)dataIDs.Count;
            dataIDs.Add(dataID);
            GetAtlasIDs()[dataID] = atlasID;
            return atlasID;
        }

        public bool TryGetAtlasIDByDID(DataID dataID, out byte atlasID)
        {
            return GetAtlasIDs().TryGetValue(dataID, out atlasID);
        }

        public bool TryGetDIDByAtlasID(byte atlasID, out DataID dataID)
        {
            if (atlasID < dataIDs.Count)
            {
                dataID = dataIDs[atlasID];
                return true;
            }
            dataID = DataID.Invalid;
            return false;
        }

        /// <summary>
        /// The reverse lookup is rebuilt from the list after the list is read from JSON.
        /// </summary>
        private Dictionary<DataID, byte> GetAtlasIDs()
        {
            if (atlasIDs == null || atlasIDs.Count != dataIDs.Count)
            {
                atlasIDs = new Dictionary<DataID, byte>();
                for (int i = 0; i < dataIDs.Count; ++i)
                {
                    atlasIDs[dataIDs[i]] = (byte)i;
                }
            }
            return atlasIDs;
        }
    }
}
