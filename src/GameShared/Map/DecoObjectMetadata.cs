/*
 * Holds the per-object rows of the decoration sheets, and a table that files each object under its
 * decoration type by type ID. ImportWorksheets lets the base class read the types first. It then
 * reads the object rows and hands each one to AddDecoObject, which stores the object in its type
 * and records the object-to-type pair in a side map. Only after all rows are in does it compute
 * MaxDecoSize. The side map has no JsonProperty, so OnDeserialized rebuilds it from the objects
 * the deserialized types hold.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using System;
using Newtonsoft.Json;
using GameShared.Map;



namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DecoObjectMetadata : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField()]
        public DataID TypeID { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        //1x1 is smallest; 2x2, etc.
        public int Width { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        public int Height { get; private set; }
        //minimum distance between 2 objects is given
        [JsonProperty]
        [WorksheetField()]
        public float MinRadius { get; private set; }
        //We just use this metaproperty instead of the actual object distribution
        //to make it easier for the level designer to make a basic distribution.
        [JsonProperty]
        [WorksheetField()]
        public float SelectionWeight { get; private set; }

        public override string MainSheet { get { return "DecoObjects"; } }
    }

	[JsonObject(MemberSerialization.OptIn)]
    public class DecoObjectMetadataTable : StaticDataObjectTable<DecoTypeMetadata>
    {
        /// <summary>
        /// Largest Width or Height over every object of every type. FindMaxDecoSize sets it after
        /// import and it is serialized with the table; it is 0 when there are no objects.
        /// </summary>
        [JsonProperty]
        public int MaxDecoSize { get; private set; }
        private Dictionary<DataID, DataID> m_objectToType = new Dictionary<DataID, DataID>();

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // The base import must run first so the types exist in Objects before objects are
            // filed under them.
            base.ImportWorksheets(importManager, i_worksheets, ec);

            WorksheetReader reader = WorksheetReader.Create<DecoObjectMetadata>(i_worksheets);
            ReadObjects<DecoObjectMetadata>(reader, ec, AddDecoObject);
            FindMaxDecoSize();
        }

        public void AddDecoObject(DecoObjectMetadata decoObject)
        {
            // Indexing Objects throws for an unknown type ID, and both Add calls throw on a
            // duplicate object ID; any of these is rethrown with the object and type names,
            // keeping the cause as the inner exception.
            try
            {
                this.Objects[decoObject.TypeID].AddDecoObject(decoObject);
                m_objectToType.Add(decoObject.DID, decoObject.TypeID);
            }
            catch(Exception e)
            {
                throw new InvalidOperationException(string.Format("Error: Could not add object {0} as an option of Type {1}. Error: {2}", decoObject.DID.Name, decoObject.TypeID.Name, e.Message), e);
            }
        }

        public bool TryGetMetadata(DataID decoType, out DecoTypeMetadata result)
        {
            return this.Objects.TryGetValue(decoType, out result);
        }

        /// <summary>
        /// Each key of Objects is resolved to a DataID through DataIDService, and the list is
        /// sorted highest GenerationPriority first.
        /// </summary>
        public IList<DataID> GetTypesByPriority()
        {
            List<DataID> typeIDs = new List<DataID>(
                Objects.Keys.Select(x => DataIDService.Current.GetDataIDByID(x)));
            typeIDs.Sort(new TypeSorterByPriority());
            return typeIDs;
        }

        /// <summary>
        /// Resolves object to type through the side map, then the type to its object; each failed
        /// lookup throws a plain Exception naming the missing ID instead of returning null.
        /// </summary>
        public DecoObjectMetadata GetObjectMetadata(DataID objectID)
        {
            DataID typeID;
            if(!m_objectToType.TryGetValue(objectID, out typeID))
                throw new Exception("Error: unknown object: " + objectID.Name);

            DecoTypeMetadata type;
            if(!this.TryGetMetadata(typeID, out type))
                throw new Exception("Error: invalid type ID: " + typeID.Name);

            DecoObjectMetadata result;
            if(!type.TryGetMetadata(objectID, out result))
                throw new Exception(string.Format("Error: Object ID {0} not found in type ID: {1}", objectID.Name, typeID.Name));

            return result;
        }

        /// <summary>
        /// Registers only object IDs the atlas does not already know, so a second call adds
        /// nothing.
        /// </summary>
        public void AddAllToIDAtlas<T>(IDataIDAtlas<T> idAtlas)
        {
            foreach(DecoTypeMetadata type in Values)
            {
                foreach(DataID objectDID in type.GetObjectIDs())
                {
                    T atlasID;
                    if(!idAtlas.TryGetAtlasIDByDID(objectDID, out atlasID))
                        idAtlas.RegisterDataID(objectDID);
                }
            }
        }

        private void FindMaxDecoSize()
        {
            int size = 0;
            // One bound covers both axes: objects of 2x1 and 1x3 give MaxDecoSize 3.
            foreach(DecoTypeMetadata type in Objects.Values)
            {
                foreach(DataID objectDID in type.GetObjectIDs())
                {
                    DecoObjectMetadata metadata;
                    type.TryGetMetadata(objectDID, out metadata);
                    if(metadata.Width > size)
                        size = metadata.Width;
                    if(metadata.Height > size)
                        size = metadata.Height;
                }
            }
            MaxDecoSize = size;
        }

        private void BuildObjectToTypeDict()
        {
            // Dictionary.Add throws if the same object ID is stored under two types.
            foreach(DecoTypeMetadata type in Objects.Values)
            {
                foreach(DataID objectDID in type.GetObjectIDs())
                {
                    m_objectToType.Add(objectDID, type.DID);
                }
            }
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            BuildObjectToTypeDict();
        }

        private class TypeSorterByPriority : IComparer<DataID>
        {
            public int Compare(DataID lhs, DataID rhs)
            {
                // Fetches the table from StaticDataProvider instead of using the instance being
                // sorted, so the provider's table must hold both IDs; an unknown ID throws, which
                // List.Sort reports as InvalidOperationException.
                DecoObjectMetadataTable table = StaticDataProvider.Get<DecoObjectMetadataTable>();
                DecoTypeMetadata lhsTypeMetadata;
                if(!table.TryGetMetadata(lhs, out lhsTypeMetadata))
                    throw new KeyNotFoundException("Error: no Deco type found for ID: " + lhs.Name);
                DecoTypeMetadata rhsTypeMetadata;
                if(!table.TryGetMetadata(rhs, out rhsTypeMetadata))
                    throw new KeyNotFoundException("Error: no Deco type found for ID: " + rhs.Name);

                // Negated so higher priorities sort first: a type with priority 5 is placed before
                // one with priority 2.
                return -lhsTypeMetadata.GenerationPriority.CompareTo(rhsTypeMetadata.GenerationPriority);
            }
        }
    }
}
