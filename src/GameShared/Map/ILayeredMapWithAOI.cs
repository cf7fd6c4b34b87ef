/*
 * Holds a settable callback that yields the current area of interest as a MapRect.
 */
using System;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared.Map
{
    public interface ILayeredMapWithAoi
    {
        Func<MapRect> AreaOfInterest { get; set; } 
    }
}
