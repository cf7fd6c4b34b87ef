using System;
using GameShared.Map;

namespace GameClient
{
    /// <summary>
    /// A map layer that tells when its objects were added, removed or changed.
    /// </summary>
    public interface IUpdateNotifierMapLayer : IMapLayer
    {
        event EventHandler<MapObjectsUpdatedEventArgs> Updated;
    }
}
