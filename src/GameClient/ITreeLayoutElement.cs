using System.Collections.Generic;
using GameShared;

namespace GameClient
{
    /// <summary>
    /// An element that TreeLayoutGroup places by row and column and joins by lines to the elements
    /// it requires.
    /// </summary>
    public interface ITreeLayoutElement
    {
        DataID DataID { get; }

        int Column { get; }

        int Row { get; }

        int Level { get; }

        List<DataID> VisualRequirements { get; }
    }
}
