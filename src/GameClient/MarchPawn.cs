/*
 * Places and animates one march's marker on the combat map as a timed state machine running
 * between origin and destination. Assigning March chains work onto loadingPromise: clear any old
 * marker, compute adjusted end points, sample terrain heights at both ends, choose the starting
 * PawnState from the server state string, then attach a pooled marker and set up its pose manager.
 * Each frame, Update runs the current state's handler, which lerps position by the fraction of the
 * server time window elapsed and switches state as the march data changes. The component disables
 * itself when idle, and MarkDirty re-enables it. Clicking the pawn adds a camera follower whose
 * selection shows or hides a name indicator.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Styling;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using EventSys = UnityEngine.EventSystems;
using GameShared.Map;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using System.Linq;
using Turbine.Threading.Tasks;
using GameClient.Map;
using GameShared;

namespace GameClient
{
	public class MarchPawn : NotificationMonoBehaviour, EventSys.IPointerClickHandler
	{
		public MarchMapObject March
		{
			get { return march; }
			set
			{
				// Clearing is chained after the current loadingPromise, so it runs only once any
				// pending load has finished.
				if (value == null)
				{
					// The comparison uses the incoming march's id, so assigning a march with
					// the same id as the one held falls through and changes nothing.
					loadingPromise = loadingPromise.Then(() => ClearMarchingState());
				}
				else if (march == null || (previousMarchId != value.MarchData.id))
				{
					march = value;
					previousMarchId = march.MarchData.id;
					loadingPromise = RefreshForNewMarchDeferred();
				}
				else if (previousMarchId == march.MarchData.id) { }

				// Re-enables Update, which turns itself off when there is nothing to do.
				MarkDirty();
			}
		}

		public PawnState State
		{
			get
			{
				return state;
			}
			private set
			{
				if (state != value)
				{
					state = value;
					StateTransition(state, value);
				}
			}
		}

		protected ILogger Log { get; set; }

		public bool PawnVisible
		{
			get
			{
				return pawnVisible;
			}
			set
			{
				// The value is also stored so that SetUpMarker applies it to a marker attached
				// later.
				if (poseManager != null)
				{
					poseManager.gameObject.SetActive(value);
				}
				pawnVisible = value;
			}
		}

		protected virtual void Awake()
		{
			Log = LogManager.GetLogger(this.GetType());
			marchPool = ServiceProvider.Current.GetRequiredService<MarchPawnPool>();

			CombatMapModel model = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
			ILayeredMap map = model.LayeredMap;
			terrainLayer = map.GetLayer(MapLayerType.Terrain);	
			temporaryTileList = new List<IMapObject>(); // shared list for method to avoid many allocations
			// Starts settled so the first load can chain onto it at once.
			loadingPromise = Promise.Success;

			unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		}

		public void OnPointerClick(EventSys.PointerEventData eventData)
		{
			// A follower is created only on the first click; later clicks do nothing until
			// ClearMarchingState destroys it.
			if (cameraFollower == null)
			{
				nameIndicatorPool = ServiceProvider.Current.GetService<NameIndicatorPool>();

				cameraFollower = gameObject.AddComponent<CameraFollowMapObject>();
				cameraFollower.OnSelectionChanged += CameraFollowerSelectionChanged;
				cameraFollower.CurrentlySelected = true;
			}
		}

		private void MarkDirty()
		{
			enabled = true;
		}

		private void CameraFollowerSelectionChanged(bool selected)
		{
			if (selected)
			{
				// Once the pool has attached the name indicator to the marker, it is faded in;
				// deselection detaches it by march instead.
				nameIndicatorPool.Attach(March, pawnGo)
					.ThenWaitFor(GameObject =>
					{
						nameIndicator = GameObject.GetComponent<NameIndicatorView>();

						FadeController fade = nameIndicator.GetComponent<FadeController>();
						if (null != fade)
						{
							fade.Fade(true);
						}

						return Promise.FromSuccess();
					});
			}
			else
			{
				nameIndicator = null;
				nameIndicatorPool.Detach(March);
			}
		}

		private IPromise AttachNewMarker()
		{
			return marchPool.Attach(March, gameObject)
				.Then(delegate(GameObject mapMarkerModel)
				{
					SetUpMarker(mapMarkerModel);
					MarkDirty();
				})
				.Catch(delegate (Exception ex)
				{
					Log.Error("Exception while loading/attaching march marker: {0}", ex);
				});
		}

		private void SetUpMarker(GameObject mapMarkerModel)
		{
			pawnGo = mapMarkerModel;

			poseManager = mapMarkerModel.GetComponent<PawnsPoseManager>();
			if (poseManager == null)
			{
				// A pose manager on the root or one of its children is needed, since
				// TotalCombatTime is read from it below.
				poseManager = mapMarkerModel.GetComponentInChildren<PawnsPoseManager>();
			}

			if (State == PawnState.Returning)
			{
				FacePawnTowardsOrigin();
			}
			else
			{
				FacePawnTowardsDestination();
			}

			// Default wait for the combat animation; SetTargetCombatPose may raise it to the
			// monster's longer time.
			animationDuration = poseManager.TotalCombatTime;
			poseManager.gameObject.SetActive(PawnVisible);
		}

		void Update()
		{
			if (March == null)
			{
				enabled = false;
				return;
			}

			if (March.MarchData == null)
			{
				Log.Warn("Got a march map object with no data.");
				enabled = false;
				return;
			}

			switch (State)
			{
				case PawnState.Marching:
					MarchUpdate();
					break;
				case PawnState.Animating:
					AnimatingUpdate();
					break;
				case PawnState.StartIdle:
					StartIdleUpdate();
					break;
				case PawnState.Waiting:
					WaitingUpdate();
					break;
				case PawnState.Returning:
					ReturningUpdate();
					break;
				case PawnState.Complete:
					CompleteUpdate();
					break;
				default:
					enabled = false;
					break;
			}
		}

		private IPromise RefreshForNewMarchDeferred()
		{
			// A finished chain is replaced by a settled one, while a pending chain is extended so
			// this refresh runs after it.
			if (loadingPromise == null || loadingPromise.IsCompleted)
			{
				loadingPromise = Promise.Success;
			}

			// If we already have a marker, clear our marching state before refreshing
			if (pawnGo != null)
			{
				loadingPromise = loadingPromise.Then(() => ClearMarchingState());
			}

			// Local copies of the server time window; the idle, waiting and animating handlers
			// copy fresh values when they move on to Marching or Returning.
			lastLocalStateChange = March.MarchData.lastStateChange;
			nextLocalStateChange = March.MarchData.clientNextStateChange;

			// The origin moves to the origin rect's point nearest the destination, falling back to
			// its center when none is found. The destination is pulled back by the stop distance.
			// If that path no longer points the same way as center to center, the origin reverts
			// to the center.
			marchingOrigin = MapRenderUtils.PointOnRectClosestToDest(March.MarchData.Origin, March.MarchData.Origin.Center, March.MarchData.destination.Center) ?? March.MarchData.Origin.Center;
			marchingDestination = CalculateDestinationCoord(marchingOrigin, March.MarchData.destination.Center, StopDistanceForMarchType(March.MarchData.marchDef));
			if (!MapRenderUtils.LinesAreSameDirection(marchingOrigin, marchingDestination, March.MarchData.Origin.Center, March.MarchData.destination.Center))
			{
				marchingOrigin = March.MarchData.Origin.Center;
			}

			// Heights are sampled in sequence, first the destination as a 1 by 1 rect at the stop
			// point and then the origin rect. The final step runs on the Unity scheduler and picks
			// the state before attaching the marker.
			loadingPromise = loadingPromise
				.ThenWaitFor(() => { return MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(new MapRect(marchingDestination, 1f, 1f), terrainLayer, temporaryTileList); })
				.ThenWaitFor(delegate(float destinationHeight)
				{
					this.destinationHeight = destinationHeight;
					return MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(March.MarchData.Origin, terrainLayer, temporaryTileList);
				})
				.ThenWaitFor(unityScheduler, delegate(float originHeight)
				{
					this.originHeight = originHeight;
					DetermineMarchState();
					return AttachNewMarker();
				});

			return loadingPromise;
		}

		private void DetermineMarchState()
		{
			// Writes the field directly, bypassing the State setter, so no pose transition runs
			// here; an unknown state is logged and leaves state unchanged.
			switch (March.MarchData.state)
			{
				case "CREATING":
				case "RALLY_WAIT":
					state = PawnState.StartIdle;
					break;

				case "MARCHING":
				case "RALLYING":
					state = PawnState.Marching;
					break;

				case "WAITING":
					state = PawnState.Animating;
					break;

				case "RETURNING":
					state = PawnState.Returning;
					break;

				case "COMPLETING":
				case "COMPLETE":
					state = PawnState.EndIdle;
					break;

				default:
					Log.Error("March pawn failed to handle march state {0}", March.MarchData.state);
					break;
			}
		}
	
		/// <summary>
		/// Example: start (0,0), finish (10,0) and stop 2 give (8,0); at a distance of 2 or less
		/// the pawn stays at start.
		/// </summary>
		private MapCoord CalculateDestinationCoord(MapCoord start, MapCoord finish, float stoppingDistance)
		{
			float distance = Vector2.Distance(start.ToVector2(), finish.ToVector2());
			if (distance <= stoppingDistance)
			{
				return start;
			}

			Vector2 direction = finish.ToVector2() - start.ToVector2();
			Vector2 endCoord = finish.ToVector2() - (direction.normalized * stoppingDistance);
					
			return endCoord.ToMapCoord();
		}

		/// <summary>
		/// Combat marches stop 2 units short of the target, while every other type goes all the
		/// way.
		/// </summary>
		private float StopDistanceForMarchType(string marchDef)
		{
			switch (marchDef)
			{
				case "monster-combat":
					return 2f;
				
				case "player-combat":
					return 2f;
				
				default:
					return 0f;
			}
		}

		private void ClearMarchingState()
		{
			// Clear state
			State = PawnState.StartIdle;
			// Resetting to -1 makes the next March assignment count as new whatever its id.
			previousMarchId = -1;

			// Clean up the name label nicely
			if (cameraFollower != null)
			{
				if (null != nameIndicator && null != March)
				{
					CameraFollowerSelectionChanged(false);
				}

				Destroy(cameraFollower);
			}

			// Release march from pool and reset designations
			if (marchPool != null && pawnGo != null && March != null)
			{
				if (null != poseManager)
				{
					poseManager.Reset();
				}

				// Returns the marker to the pool; march is cleared only afterwards because Detach
				// and the checks above use it.
				marchPool.Detach(March);
				pawnGo = null;
			}

			march = null;
		}

		private void Lerp(MapCoord a, MapCoord b, float aHeight, float bHeight, float t)
		{
			// Because t is clamped, fractions above 1 hold the pawn at b and negative ones at a.
			t = Mathf.Clamp01(t);
			MapCoord pos = a.Lerp(b, t);
			float height = Mathf.Lerp(aHeight, bHeight, t);
			SetPosition(pos, height);
		}

		private void SetPosition(MapCoord coord, float height)
		{
			// Map x and y become world x and z, and offset lifts the pawn 0.1 above the sampled
			// height.
			transform.position = new Vector3(coord.x, height, coord.y) + offset;
			UpdateCameraFollower(coord);
		}

		private void UpdateCameraFollower(MapCoord coord)
		{
			if (cameraFollower == null || !cameraFollower.CurrentlySelected)
			{
				return;
			}

			cameraFollower.CurrentCoord = coord;
		}

		private float GetPercentComplete(DateTime start, DateTime end)
		{
			float totalTime = (float)(end - start).TotalSeconds;
			float currentTime = (float)(DateTimeService.Current.UtcNow - start).TotalSeconds;
			// Unclamped fraction of the window elapsed: 30s into a 60s window gives 0.5, and 90s
			// gives 1.5.
			float percentTime = currentTime / totalTime;
			return percentTime;
		}

		void MarchUpdate()
		{
			FacePawnTowardsDestination();

			if (march.MarchData.state.Equals("WAITING") && march.MarchData.marchDef.Equals("camp"))
			{
				State = PawnState.Waiting;
				return;
			}

			var percentTime = GetPercentComplete(lastLocalStateChange, nextLocalStateChange);

			// Past arrival, the combat-type marches switch to Animating and the others switch to
			// Waiting. The lerp below still clamps the fraction to 1, which parks the pawn at the
			// destination.
			if (percentTime > 1f)
			{
				if (march.MarchData.marchDef.Equals("monster-combat") || march.MarchData.marchDef.Equals("player-combat") ||
						march.MarchData.marchDef.Equals("sop-attack") || march.MarchData.marchDef.Equals("sop-occupy"))
				{
					State = PawnState.Animating;
					animationWaitTime = 0;
				}
				else
				{
					State = PawnState.Waiting;
				}
			}

			Lerp(marchingOrigin, marchingDestination, originHeight, destinationHeight, percentTime);
		}

		void WaitingUpdate()
		{
			Lerp(marchingOrigin, marchingDestination, originHeight, destinationHeight, 1);

			// Holds at the destination until the server reports RETURNING, then takes the new
			// return window.
			if (march.MarchData.state.Equals("RETURNING"))
			{
				State = PawnState.Returning;
				lastLocalStateChange = march.MarchData.lastStateChange;
				nextLocalStateChange = march.MarchData.clientNextStateChange;
			}
		}

		void StartIdleUpdate()
		{
			Lerp(marchingOrigin, marchingDestination, originHeight, destinationHeight, 0);

			if (march.MarchData.state.Equals("MARCHING"))
			{
				State = PawnState.Marching;
				lastLocalStateChange = march.MarchData.lastStateChange;
				nextLocalStateChange = march.MarchData.clientNextStateChange;
			}
		}

		void AnimatingUpdate()
		{
			Lerp(marchingOrigin, marchingDestination, originHeight, destinationHeight, 1);

			// Waits animationDuration seconds of frame time before checking the server state; if
			// the march is not returning by then, updating stops until MarkDirty.
			if (animationWaitTime < animationDuration)
			{
				animationWaitTime += Time.deltaTime;
			}
			else if (march.MarchData.state.Equals("RETURNING"))
			{
				State = PawnState.Returning;
				lastLocalStateChange = march.MarchData.lastStateChange;
				nextLocalStateChange = march.MarchData.clientNextStateChange;
			}
			else
			{
				enabled = false;
			}
		}

		void ReturningUpdate()
		{
			float percentTime = 0f;

			FacePawnTowardsOrigin();

			// When the data already reads MARCHING, the fraction is shifted back by one window
			// length, so 1.4 elapsed gives 0.4 of the return.
			if (March.MarchData.state.Equals("MARCHING"))
			{
				percentTime = GetPercentComplete(lastLocalStateChange, nextLocalStateChange) - 1;
			}
			else
			{
				percentTime = GetPercentComplete(lastLocalStateChange, nextLocalStateChange);
			}

			Lerp(marchingDestination, marchingOrigin, destinationHeight, originHeight, percentTime);

			// Complete is entered only after passing 1, so the pawn already rests at the origin
			// when CompleteUpdate disables updating.
			if (percentTime > 1f)
			{
				State = PawnState.Complete;
			}
		}

		void CompleteUpdate()
		{
			enabled = false;
		}

		private void StateTransition(PawnState oldState, PawnState newState)
		{
			if (poseManager == null)
			{
				return;
			}

			switch (newState)
			{
				case PawnState.StartIdle:
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Idle;
					break;
				case PawnState.EndIdle:
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Idle;
					break;
				case PawnState.Marching:
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Victory;
					FacePawnTowardsDestination();
					break;
				case PawnState.Animating:
					animationWaitTime = 0;
					SetTargetCombatPose(PawnsPoseManager.PawnPose.Combat);
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Combat;
					break;
				case PawnState.Waiting:
					break;
				case PawnState.Returning:
					HandleResult(March.MarchResult);
					FacePawnTowardsOrigin();
					break;
				case PawnState.Complete:
					break;
				default: break;
			}
		}

		private void HandleResult(IMarchResult result)
		{
			// A victory gives the pawn its victory pose and the monster its defeat pose, and a
			// loss does the reverse; other result types leave poses unchanged.
			if (result is PvECombatEvent)
			{
				var combatResult = result as PvECombatEvent;

				if (combatResult.Victory)
				{
					SetTargetCombatPose(PawnsPoseManager.PawnPose.Defeat);
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Victory;
				}
				else
				{
					SetTargetCombatPose(PawnsPoseManager.PawnPose.Victory);
					poseManager.CurrentPose = PawnsPoseManager.PawnPose.Defeat;
				}
			}
		}

		private void FacePawnTowardsDestination()
		{
			Vector3 origin = transform.position;
			origin.y = 0;

			if (poseManager != null && March != null && March.MarchData != null)
			{
				Vector3 direction = new Vector3(March.MarchData.destination.Center.x, 0, March.MarchData.destination.Center.y) - origin;
				// The direction lies on the ground plane, and within one unit of the target the
				// current facing is kept.
				if (direction.sqrMagnitude > 1)
				{
					poseManager.Target = direction;
				}
			}
		}

		private void FacePawnTowardsOrigin()
		{
			Vector3 origin = transform.position;
			origin.y = 0;

			if (poseManager != null && March != null && March.MarchData != null)
			{
				Vector3 direction = new Vector3(March.MarchData.Origin.Center.x, 0, March.MarchData.Origin.Center.y) - origin;
				if (direction.sqrMagnitude > 1)
				{
					poseManager.Target = direction;
				}
			}
		}

		private void SetTargetCombatPose(PawnsPoseManager.PawnPose pose)
		{
			// Combat poses need the destination node, which is looked up as a monster in the NPC
			// layer renderer. A missing node is logged, while an absent monster is skipped
			// silently.
			if (!March.MarchData.destinationNodeId.HasValue)
			{
				Log.Error("No destination node found for march {0}", March);
				return;
			}

			long monsterId = March.MarchData.destinationNodeId.Value;

			Monster monster;
			var npcRendererer = (NpcRenderer)MapPresenter.Current.GetLayerRenderer(MapLayerType.NPC);

			if (!npcRendererer.TryGetNPCByID(monsterId, out monster))
			{
				return;
			}

			var poseManager = monster.GetComponentInChildren<PawnsPoseManager>();
			if (poseManager == null)
			{
				Log.Error("Unable to get pose manager on monster {0}", monster.MonsterID.Name);
				return;
			}

			if (pose == PawnsPoseManager.PawnPose.Combat)
			{
				// The monster turns toward the pawn on the ground plane, and each side aims at the
				// other's hit location.
				Vector3 direction = transform.position - poseManager.transform.position;

				direction.y = 0;

				poseManager.Target = direction;
				this.poseManager.TargetHitLocation = poseManager.MarkerHitLocation;
				poseManager.TargetHitLocation = this.poseManager.MarkerHitLocation;

				// The longer of the two combat times sets how long AnimatingUpdate waits.
				if (poseManager.TotalCombatTime > this.poseManager.TotalCombatTime)
				{
					animationDuration = poseManager.TotalCombatTime;
				}
			}

			poseManager.CurrentPose = pose;
		}

		public void OnEnable()
		{
			// Running Update right away positions the pawn on the same frame it is enabled.
			Update();
		}

		private void OnDestroy()
		{
			base.OnDestroy();
			// Destroying the pawn releases its marker to the pool and removes any camera follower.
			ClearMarchingState();
		}

		public enum PawnState
		{
			StartIdle,
			Marching,
			Animating,
			Waiting,
			Returning,
			Complete,
			EndIdle
		}

		private long previousMarchId = -1;
		private MapCoord marchingDestination = new MapCoord();
		private MapCoord marchingOrigin = new MapCoord();
		private Vector3 offset = new Vector3(0f, 0.1f, 0f);
		private GameObject pawnGo;
		private MarchPawnPool marchPool;
		private IMapLayer terrainLayer;
		private IList<IMapObject> temporaryTileList;
		private IPromise loadingPromise;
		private IUnityTaskScheduler unityScheduler;

		private MarchMapObject march;
		private float animationDuration;
		private DateTime lastLocalStateChange;
		private DateTime nextLocalStateChange;
		private float animationWaitTime;
		private float originHeight;
		private float destinationHeight;

		private PawnsPoseManager poseManager;
		private CameraFollowMapObject cameraFollower;
		private NameIndicatorPool nameIndicatorPool;
		private NameIndicatorView nameIndicator;

		private PawnState state;
		private bool pawnVisible;
	}
}
