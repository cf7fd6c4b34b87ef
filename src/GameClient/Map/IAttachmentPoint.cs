using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// A point in the world where something is attached to a map object's visual.
    /// </summary>
    public interface IAttachmentPoint
    {
        Vector3 Position { get; }
    }
}
