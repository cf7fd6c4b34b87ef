/*
 * Interface for renderers that draw map objects, with the area of interest supplied through a
 * delegate, and that report whether they are idle.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using Turbine.Collections;
using Turbine.Json;
using Turbine.Threading.Deferrable;

public interface ILayerRenderer
{
    Func<MapRect> AreaOfInterest { get; set; }

    IPromise Render(IEnumerable<IMapObject> mapObjects);

    bool IsIdle();
}
