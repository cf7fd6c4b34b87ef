/*
 * PoI and POI, and Deco and Decoration, are distinct members with their own values.
 */
using Turbine;

namespace GameShared.Map
{
    // Enumerates currently supported tilesheets
    public enum MapEditorPrefabFilter
    {
        PoI,
        Deco,
        Player,
        NPC,
        Resource,
        March,
        Decoration,
        DecorationAndTransitionPoint,
        POI,
    }
}
