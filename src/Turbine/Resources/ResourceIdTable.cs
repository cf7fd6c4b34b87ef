/*
 * Maps resource id strings to shared ResourceId instances, case-insensitively, through a
 * process-wide table reachable as Current. GetOrCreate and Get both take one private lock, and
 * BeginInitialization wraps that same lock object in a DisposableLock.
 */
using System.Collections.Generic;

namespace Turbine.Resources
{
    public class ResourceIdTable : Dictionary<string, ResourceId>
    {
        static ResourceIdTable()
        {
            Current = new ResourceIdTable();
        }

        public static ResourceIdTable Current { get; set; }

        private const int DefaultCapacity = 4096;
        private object resourceTableLock = new object();

        public ResourceIdTable()
            : base(ResourceIdTable.DefaultCapacity)
        {
        }

        public System.IDisposable BeginInitialization()
        {
            return new DisposableLock(this.resourceTableLock);
        }

        public ResourceId GetOrCreate(string idString)
        {
            idString = StringLookup.Current.GetString(idString ?? string.Empty);

            lock (this.resourceTableLock)
            {
                ResourceId id;
                // The key is lowercased, so "Foo" and "FOO" share one id, which keeps the casing
                // of whichever string arrived first.
                string key = StringLookup.Current.GetString(idString.ToLowerInvariant());

                if (!base.TryGetValue(key, out id))
                {
                    id = new ResourceId(idString);
                    base.Add(key, id);
                }

                return id;
            }
        }

        public ResourceId Get(string idString)
        {
            // Unlike GetOrCreate, this does not pass the string through StringLookup.
            idString = idString ?? string.Empty;

            lock (this.resourceTableLock)
            {
                ResourceId id;
                string key = idString.ToLowerInvariant();
                if (base.TryGetValue(key, out id))
                {
                    return id;
                }

                // Unknown strings yield ResourceId.Invalid and are never added.
                return ResourceId.Invalid;
            }
        }
    }
}
