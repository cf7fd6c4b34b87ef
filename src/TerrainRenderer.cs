/*
 * Renders terrain tiles. An instant step snaps each tile to its world position, and a comparer
 * built on the tile's own equality identifies tiles. GetTerrainTile picks a tile from a screen
 * point: it follows the camera ray to the y = 0 plane, collects the loaded tiles in a 3 by 3
 * square around that point, and returns the shown tile whose renderer bounds the ray hits first,
 * or null if it hits none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClient.Map;
using GameShared.Map;
using Turbine;

/// <summary>
/// This class handles the rendering of the terrain tiles on the map.
/// </summary>
public class TerrainRenderer : InterruptibleMultiStepRenderer
{
    private const float GROUND_SEARCH_SIZE = 3F;

    private IMapLayer terrainLayer;

    /// <summary>
    /// Capacity is ceil(3 * 3) = 9, the tile count expected in one search square.
    /// </summary>
    private List<IMapObject> selectionSearchArea = new List<IMapObject>((int)Math.Ceiling(GROUND_SEARCH_SIZE * GROUND_SEARCH_SIZE));

    protected override UnityEngine.GameObject CreatePoolingParent()
    {
        var result = new UnityEngine.GameObject("Terrain Pool");
        result.transform.SetParent(gameObject.transform);
        return result;
    }

    /// <summary>
    /// Map objects are compared as SerializableTerrainTile values; an object of any other type
    /// fails the cast.
    /// </summary>
    private class MapObjectEqualityComparer : IEqualityComparer<IMapObject>
    {
        public static readonly MapObjectEqualityComparer Instance = new MapObjectEqualityComparer();

        public bool Equals(IMapObject x, IMapObject y)
        {
            return SerializableTerrainTile.EqualityComparer.Equals((SerializableTerrainTile) x,
                (SerializableTerrainTile) y);
        }

        public int GetHashCode(IMapObject obj)
        {
            return SerializableTerrainTile.EqualityComparer.GetHashCode((SerializableTerrainTile) obj);
        }
    }

    private static readonly InterruptiblePooledRenderer.Settings terrainSettings = new InterruptiblePooledRenderer.Settings
    (
        1,
        1.5f,
        900,
        300,
        2.0f,
        100000,
        15000,
        2f,
        20000,
        "terrain"
    );

    private TerrainRenderer() : base(terrainSettings, MapObjectEqualityComparer.Instance)
    {
        // The terrain layer is looked up at construction, so the CombatMapModel service must be
        // registered by then.
        terrainLayer = ServiceProvider.Current.GetRequiredService<CombatMapModel>().LayeredMap
            .GetLayer(MapLayerType.Terrain);
    }

    protected override IList<IInstantMapObjectRenderStep> InitInstantSteps()
    {
        return new List<IInstantMapObjectRenderStep>()
        {
            // Put the terrain tile in place
            new MatchWorldPositionStep()
        };
    }

    /// <summary>
    /// This function will only work on things within a GROUND_SEARCH_SIZE*GROUND_SEARCH_SIZE square around the cast of the hit position
    /// </summary>
    public GameObject GetTerrainTile(Camera camera, Vector2 hitPosition)
    {
        GameObject terrainTile = null;
        float minDistance = float.MaxValue;
        Ray cameraRay = camera.ScreenPointToRay(hitPosition);
        float distToGround = GetDistToGround(cameraRay);
        Vector3 posAtDistance = cameraRay.GetPoint(distToGround);
        // The square is centered on the ground point: a hit at x 10, z 20 gives a 3 by 3 area from
        // (8.5, 18.5).
        MapRect searchArea = new MapRect(posAtDistance.x - GROUND_SEARCH_SIZE/2,
                                         posAtDistance.z - GROUND_SEARCH_SIZE/2,
                                         GROUND_SEARCH_SIZE,
                                         GROUND_SEARCH_SIZE);
        selectionSearchArea.Clear();
        terrainLayer.GetLoadedObjectsInArea(searchArea, selectionSearchArea);

        foreach (var terrainPos in selectionSearchArea)
        {
            GameObject terrainGO;
            // Tiles that are loaded in the layer but not shown are skipped.
            if (!ShownObjects.TryGetValue(terrainPos, out terrainGO))
            {
                continue;
            }

            // The test uses the renderer's axis-aligned bounds, not the mesh surface.
            Bounds intersectionTestBounds = terrainGO.GetComponent<MeshRenderer>().bounds;
            float distToHit = 0;
            if (!intersectionTestBounds.IntersectRay(cameraRay, out distToHit))
            {
                continue;
            }

            // The nearest hit along the ray wins, so a tile in front blocks those behind it.
            if (distToHit < minDistance)
            {
                terrainTile = terrainGO;
                minDistance = distToHit;
            }
        }

        return terrainTile;
    }

    /// <summary>
    /// Find the distance along the ray where the y = 0
    /// </summary>
    /// <returns>the dist to pass to GetPoint on the given ray</returns>
    private float GetDistToGround(Ray ray)
    {
        // Distance = height / cos(angle from vertical); e.g. height 10 at 60° from vertical gives 20.
        float height = ray.origin.y;
        double horizontalProjection =
            Math.Sqrt(ray.direction.z*ray.direction.z + ray.direction.x*ray.direction.x);
        // For a unit direction, cos(atan(h / y)) equals |y|, so the result is height /
        // |direction.y|; taking the cosine drops the sign, which lets downward rays work.
        double incidence = Math.Atan(horizontalProjection/ray.direction.y);

        return (float)(height/Math.Cos(incidence));
    }
}
