/*
 * Draws a two-point line from a march's origin to its destination and shows or hides the march
 * pawn with it. Setting March binds this view's MarchData and MarchState properties to the march,
 * and each new MarchResponseObject queues an asynchronous recalculation of the endpoints from
 * terrain heights. When that finishes, MarkDirty runs on the Unity scheduler and enables the
 * component. Update then redraws the line, picks its color from the march type, and disables the
 * component again, so work happens only after a change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Turbine;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using GameClient;
using GameClient.Map;
using GameShared;
using GameShared.Map;

public class MarchPathView : NotificationMonoBehaviour
{
    /// <summary>
    /// Chooses the line color in Update; GetMarchType tests Player, then Allied, then AttackOnMe,
    /// and falls back to Neutral.
    /// </summary>
    enum MarchType
    {
        Player = 0,
        Allied,
        AttackOnMe,
        Neutral

    }

    public MarchPathView()
    : base()
    {
        bindings = new BindingsCollection(this);
    }

    public MarchMapObject March
    {
        get
        {
            return march;
        }
        set
        {
            march = value;
            // A null march skips rebinding, but the pawn and the dirty flag are still updated.
            BindToMarch(march);
            if( pawn != null )
            {
                pawn.March = value;
            }
            MarkDirty();
        }
    }

    public MarchResponseObject MarchData
    {
        get
        {
            return  march.MarchData;
        }
        set
        {
            if( IsDestroyed )
            {
                return;
            }

            BindToMarchResponseObject( value );
            MarkDirty();
        }
    }

    public string MarchState
    {
        get
        {
            return marchState;
        }
        set
        {
            if (IsDestroyed)
                return;

            this.SetProperty(ref this.marchState, value, "MarchState", this.MarkDirty);
        }
    }

    /// <summary>
    /// Marks the component as dirty and triggers an UI redraw
    /// </summary>
    void MarkDirty()
    {
        // Enabling lets Unity call Update on the next frame; Update turns the component off again
        // once it has redrawn.
        enabled = true;
    }

	/// <summary>
	/// Binds the March's MarchResponseObject to the MarchData property.
	/// </summary>
	/// <param name="march">March to bind to.</param>
	void BindToMarch( MarchMapObject march )
	{
		if( null == march )
		{
			return;
		}

		// Clearing first replaces any binding to a previous march; the direct assignment below
		// runs the MarchData setup at once with the current value.
		bindings.ClearBinding( MarchDataProperty );
		var binding = Binding.Create( march, "MarchData" );
		bindings.SetBinding( MarchDataProperty, binding );

		MarchData = march.MarchData;
	}

	void BindToMarchResponseObject(MarchResponseObject marchData)
	{
		// Cleared before the null check so that a null response leaves no binding to an older one.
		bindings.ClearBinding( MarchStateProperty );

		if(marchData == null)
		{
            return;
		}

        {
            BindingBase binding = Binding.Create(marchData, "state");
			bindings.SetBinding(MarchStateProperty, binding);
		}

		// With nothing pending, a new chain starts from an already-successful promise; otherwise
		// the recalculation queues behind the pending one, so results land in call order.
		if(updatePromise == null || updatePromise.IsCompleted)
		{
			updatePromise = Promise.Success;
		}

		updatePromise = updatePromise.ThenWaitFor( ()=>
		{
			return UpdateOriginAndDestinationDeferred();
		}).Always( unityScheduler, ex =>
		{
			MarkDirty();
		}).Catch(ex=>
		{
			Log.Error("Exception while loading march path: {0}", ex);
		});
	}

	IPromise UpdateOriginAndDestinationDeferred()
	{
		if( March == null )
		{
			return Promise.Success;
		}

		var originRect = March.MarchData.Origin;
		// Each endpoint is the point on its rectangle nearest the other rectangle's center, or the
		// center itself when the helper returns null.
		MapCoord originClosestToDest = MapRenderUtils.PointOnRectClosestToDest(originRect, March.MarchData.Origin.Center, March.MarchData.destination.Center) ?? March.MarchData.Origin.Center;

		var destRect = March.MarchData.destination;
		MapCoord destClosestToOrigin = MapRenderUtils.PointOnRectClosestToDest(destRect, March.MarchData.destination.Center, March.MarchData.Origin.Center) ?? March.MarchData.destination.Center;

		// When LinesAreSameDirection reports false for the edge points against the centers, the
		// origin falls back to its center.
		if( !MapRenderUtils.LinesAreSameDirection( originClosestToDest, destClosestToOrigin, March.MarchData.Origin.Center, March.MarchData.destination.Center ) )
		{
			originClosestToDest = March.MarchData.Origin.Center;
		}

		// Heights are fetched one after another; march is checked again before the second request
		// because it may have been cleared meanwhile.
		return MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(march.MarchData.Origin, terrainLayer, temporaryTileList).ThenWaitFor(originHeight =>
		{
			// Map y becomes Unity z and terrain height becomes Unity y, e.g. point (3, 7) with
			// height 2 gives (3, 2, 7).
			originVector = new Vector3(originClosestToDest.x, originHeight, originClosestToDest.y);

			if( march == null )
			{
				return Promise.Success;
			}

			return MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(march.MarchData.destination, terrainLayer, temporaryTileList).Then(destinationHeight =>
			{

				destinationVector = new Vector3(destClosestToOrigin.x, destinationHeight, destClosestToOrigin.y);
			});
		});
	}

	void Awake()
	{
		var mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
		var layeredMap = mapModel.LayeredMap;
		// The terrain layer and a reusable tile list are cached here for the height queries.
		terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
		temporaryTileList = new List<IMapObject>();
        Log = LogManager.GetLogger<MarchPathView>();
		unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
	}

    void Start()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        lineRenderer = GetComponentInChildren<LineRenderer>();
        // The line stays hidden until a completed path is drawn.
        lineRenderer.enabled = false;
    }

    void Update()
    {
		// Drawing waits for the path promise to complete, so that originVector and
		// destinationVector hold computed values.
		if (March != null && March.MarchData != null && updatePromise != null && updatePromise.IsCompleted)
		{
			//Used to flip the series of points in the line if the march is returning
			if(march.MarchData.state.Equals("RETURNING"))
			{
				lineRenderer.SetPosition(0, destinationVector + offset);
				lineRenderer.SetPosition(1, originVector + offset);
			}
			else
			{
				lineRenderer.SetPosition(0, originVector + offset);
				lineRenderer.SetPosition(1, destinationVector + offset);
			}
			SetVisible(true);
			var marchType = GetMarchType();
			// Magenta remains only when no case below matches.
			var emissiveColor = Color.magenta;

			switch (marchType)
			{
				case MarchType.Allied:
					emissiveColor = alliedMarchColor;
					break;
				case MarchType.AttackOnMe:
					emissiveColor = enemyMarchColor;
					break;
				case MarchType.Player:
					emissiveColor = playerMarchColor;
					break;
				case MarchType.Neutral:
					emissiveColor = neutralMarchColor;
					break;
				default:
					Logger.Error("Error setting color on march! No valid value given! Value: {0}", marchType);
					break;
			}

			// The property block sets the emissive color on this renderer without changing the
			// shared material.
			materialPropertyBlock.SetColor("_EmissiveColor", emissiveColor);
			lineRenderer.SetPropertyBlock(materialPropertyBlock);

		}
		else
		{
			SetVisible(false);
		}

		// While the pawn animates, the line is hidden and the pawn shown, and the early return
		// skips disabling, so Update keeps running every frame until the animation ends.
		if( pawn.State.Equals(MarchPawn.PawnState.Animating) )
		{
			lineRenderer.enabled = false;
			pawn.PawnVisible = true;
			return;
		}
		else if(March != null && March.MarchData != null && march.MarchData.state.Equals("WAITING"))
		{
			SetVisible(false);
		}
        enabled = false;
    }

	MarchType GetMarchType()
    {
        // Checked first, so the player's own march counts as Player even when it targets the
        // player's home.
        if (march.Owner == PlayerModel.Current.MyPlayer.PlayerId)
        {
            return MarchType.Player;
        }

		// Allied means the march's AllegianceId equals the player ID of the local allegiance's
		// leader.
		if(GameClient.Allegiance.AllegianceModel.Current.MyAllegiance != null && march.AllegianceId == GameClient.Allegiance.AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID)
		{
		    return MarchType.Allied;
		}

        if (march.MarchData.destination == PlayerModel.Current.MapHome.location)
        {
            return MarchType.AttackOnMe;
        }

        return MarchType.Neutral;
	}

    private void SetVisible(bool value)
    {
        if (!value)
        {
            // Both points are collapsed to the world origin while the line is hidden.
            lineRenderer.SetPosition(0, Vector3.zero);
            lineRenderer.SetPosition(1, Vector3.zero);
        }

        lineRenderer.enabled = value;
        pawn.PawnVisible = value;
    }

    /// <summary>
    /// These names must match the public MarchState and MarchData properties, since they are
    /// registered by reflection.
    /// </summary>
    static readonly IBindingTarget MarchStateProperty = PropertyBindingTarget.Register<MarchPathView>( "MarchState", BindingFlags.Public | BindingFlags.Instance);
    static readonly IBindingTarget MarchDataProperty = PropertyBindingTarget.Register<MarchPathView>( "MarchData", BindingFlags.Public | BindingFlags.Instance);

    static Color playerMarchColor = new Color(0, 0.427f, 1);
    static Color alliedMarchColor = Color.green;
    static Color enemyMarchColor = Color.red;
    static Color neutralMarchColor = Color.white;

    LineRenderer lineRenderer;

    BindingsCollection bindings;

    IMapLayer terrainLayer;

    IList<IMapObject> temporaryTileList;

    MaterialPropertyBlock materialPropertyBlock;

    [SerializeField]
    MarchPawn pawn;

	IPromise updatePromise;
	Turbine.Logging.ILogger Log;

    /// <summary>
    /// A zero offset puts the line at terrain height; a nonzero offset shifts both endpoints by the
    /// same amount.
    /// </summary>
    Vector3 offset = new Vector3(0f, 0f, 0f);
	Vector3 originVector = Vector3.zero;
	Vector3 destinationVector = Vector3.zero;

	IUnityTaskScheduler unityScheduler;

	MarchMapObject march;
	string marchState;
}
