/*
 * Places a pin for the player's home on a map canvas. When enabled it records the size of the
 * parent RectTransform and the combat map extents. Once the player home promise resolves, it shows
 * the pin only for a player keep and moves it to the scaled centre of the home. Every enable
 * registers another callback on the promise, and each callback uses the sizes captured at that
 * enable.
 */
using System;
using Turbine;
using UnityEngine;
using GameShared.Map;
using GameShared;
using Turbine.Threading.Deferrable;

/// <summary>
/// Holds Combat-Map to Canvas information
/// </summary>
public class HomeKingdomMapManager : MonoBehaviour
{
    [SerializeField]
    private MapPin target;

    // Map canvas size
    private MapCoord canvasSize;

    // Combat map size, used to translate target coordinates between maps
    private MapRect combatMapSize;

    private void OnEnable()
    {
        var rectTransform = this.transform.parent.GetComponent<RectTransform>();
        this.canvasSize = new MapCoord(rectTransform.rect.width, rectTransform.rect.height);

        // These extents are read before the promise callback runs, so the callback scales against
        // the map as it was at enable time.
        this.combatMapSize = ServiceProvider.Current.GetRequiredService<CombatMapModel>().MapExtents;

        GameClient.PlayerModel.Current.PlayerHomePromise.Then(() =>
        {
            var home = GameClient.PlayerModel.Current.MapHome;

            // The active state is set before the pin is positioned, so a missing type throws
            // before the position changes.
            UpdateActiveState(home);

            var location = home.location;
            var centerCoords = GetTranslatedLocation(location.Center);
            var targetPos = new Vector3(centerCoords.x, centerCoords.y, 0);
            this.target.transform.localPosition = targetPos;
        });
    }

    /// <summary>
    /// Translates an in-game-world coordinate into a value between (0,width) for Canvas calculations
    /// </summary>
    MapCoord GetTranslatedLocation(MapCoord coords)
    {
        // The coordinate is scaled as a fraction of the map size, with no origin offset. For
        // example, x = 250 on a map 1000 wide with a canvas 400 wide gives 0.25 × 400 = 100.
        var translatedCoords = new MapCoord(coords.x / this.combatMapSize.Width, coords.y / this.combatMapSize.Height);
        translatedCoords.x *= this.canvasSize.x;
        translatedCoords.y *= this.canvasSize.y;

        return translatedCoords;
    }

    /// <summary>
    /// Sets target Active State
    /// </summary>
    private void UpdateActiveState(MapServiceClient.MapHome home)
    {
        NodeToType nodeType;
        var nodeToTypes = StaticDataProvider.Get<NodeToTypeTable>();
        if (!nodeToTypes.TryGet(home.TypeID, out nodeType))
        {
            // This throws when the home's type is not in the table, and no pin state is set.
            throw new NullReferenceException(string.Format(
                "Error: No type found for player home at {0}, of type: {1}", home.location, home.TypeID));
        }

        var show = nodeType.NodeType == NodeTypes.PlayerKeep;
        this.target.gameObject.SetActive(show);
    }
}
