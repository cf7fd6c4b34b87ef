/*
 * Exposes a settable dictionary from long keys to boolean flags.
 */
namespace GameShared {
    using System.Collections.Generic;

    public interface IRipcordCollection
    {
        Dictionary<long, bool> ripcords { get; set; }
    }
}
