/*
 * Only builds an eraser command for the given layer and object; it does not run it.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

internal class EraserTool
{
    public EraserTool() { }

    public IToolCommand Execute(MapLayerType layer, IMapObject mapObject)
    {
        return new EraserCommand(layer, mapObject);
    }
}
