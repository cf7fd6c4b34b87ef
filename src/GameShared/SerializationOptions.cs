/*
 * Groups a data stream with the UseTags and BeautifyNames flags, which default to false, with the
 * stream null.
 */
using System.IO;

namespace GameShared
{
    public struct SerializationOptions
    {
        public Stream DataStream;
        public bool UseTags;
        public bool BeautifyNames;
    }
}
