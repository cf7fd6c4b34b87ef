/*
 * Moves a walker along a WalkerPath's waypoints each frame and reacts to the type of each waypoint
 * it reaches: it pauses at wait points, may switch paths at branches and merges, fires an animator
 * trigger at trigger points and resets at despawn points. Start picks the starting waypoint and
 * direction. Update calls WalkerAction, which moves toward target_waypoint and, once the walker is
 * within 0.1 Manhattan distance, dispatches to NextWaypoint, Branch, Merge, Trigger, Despawn or
 * the Wait coroutine. Non-troop walkers ping-pong along the path with fromStart as their
 * direction. A path whose first waypoint is a SpawnPoint makes the walker a troop, which moves
 * only while spawn is set and only steps forward in NextWaypoint. The waiting flag, set at wait
 * points, halts movement until it is cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GameClient
{
	public class Follow_WalkerPath : MonoBehaviour
	{
		public bool repeatPath;
		public float wait_min;
		public float wait_max;
		public WalkerPath startPath;

		public bool spawn;

		public bool startWaypointOverride;
		public int startWaypoint;

		[SerializeField]
		private Transform spriteTransform;

		[SerializeField]
		float speed = 1.0f;

		[SerializeField]
		private Transform rotation;
		[SerializeField]
		private Sprite idle_sprite;

		[SerializeField]
		private Sprite child_idle_sprite;

		[SerializeField]
		private Transform holding_loc;

		[SerializeField]
		private Transform idle_holding_loc;

		float wait_time;
		bool waiting;

		WalkerPath activePath;

		int target_waypoint;

		bool fromStart = true;

		int child_count;

		float branch_select;

		float obj_rotation;

		Transform camera_transform;

		bool isTroop;

		WalkerWayPoint currentWaypoint;

		Animator spriteAnimator;

		SpriteRenderer spriteRenderer;

		SpriteRenderer[] childSprites;

		/// <summary>
		/// Hashed once so the animator calls avoid string lookups.
		/// </summary>
		int DirectionParameter = Animator.StringToHash("Direction");

		int IdleParameter = Animator.StringToHash("Idle");

		bool spritesEnabled;

		/// <summary>
		/// Starts true so the first movement frame aims the walker and its sprite.
		/// </summary>
		bool rotationDirty = true;

		/// <summary>
		/// Filled with five entries in Start and reused by Wait, so pauses do not allocate new
		/// WaitForSeconds objects.
		/// </summary>
		List<WaitForSeconds> randomWaitTimes = new List<WaitForSeconds>();

		void Start()
		{
			activePath = startPath;
			
			UpdateChildCount();

			// Falls back to the main camera when no active GameCameraDirector is found.
			if (camera_transform == null){
				GameCameraDirector gameCam_ = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
				if(gameCam_ == null){
					camera_transform = Camera.main.transform;
				}
				else{
					camera_transform = gameCam_.transform;
				}
			}

			if (startWaypointOverride) {
				target_waypoint = startWaypoint;
			} else {
				// The integer Random.Range excludes its upper bound, so any index from 0 to
				// child_count - 1 can be chosen.
				target_waypoint = Random.Range(0, child_count);
			}

			transform.position = activePath.WayPoints[target_waypoint].WayPointTransform.position;

			// At either end only one neighbour exists, so facing and direction are forced; e.g.
			// with 5 waypoints, index 4 faces index 3 and sets fromStart to false.
			if(target_waypoint == 0) {
				rotation.LookAt(startPath.WayPoints[1].WayPointTransform);
				fromStart = true;
			}
			else if(target_waypoint == child_count -1) {
				rotation.LookAt(startPath.WayPoints[target_waypoint - 1].WayPointTransform);
				fromStart = false;
			}
			else {
				branch_select = Random.Range(0, 2); 
				if(branch_select<= 1.0f) {
					rotation.LookAt(startPath.WayPoints[target_waypoint + 1].WayPointTransform);
					fromStart = true;
				}
				else {
					rotation.LookAt(startPath.WayPoints[target_waypoint - 1].WayPointTransform);
					fromStart = false;
				}
			}
			for (int i = 0; i < 5; i++)
			{
				wait_time = Random.Range(wait_min, wait_max);
				randomWaitTimes.Add(new WaitForSeconds(wait_time));
			}
			
			// A troop with an override starts at startWaypoint and heads to the next index;
			// without one, Despawn parks it at waypoint 0 with its sprites hidden.
			if(startPath.WayPoints[0].WayPointType == WalkerWayPoint.eWayPointType.SpawnPoint) {
				isTroop = true;
				if (startWaypointOverride) {
					transform.position = startPath.WayPoints[startWaypoint].WayPointTransform.position;
					target_waypoint = startWaypoint + 1;
				} else {
					Despawn();
				}
			}
			else {
				isTroop = false;
			}

			// A walker placed on a WaitPoint is retargeted so it does not pause on its very first
			// frame.
			if(activePath.WayPoints[target_waypoint].WayPointType == WalkerWayPoint.eWayPointType.WaitPoint) {
				NextWaypoint();
			}

			// Removed again in OnDestroy.
			GameModeManager.Current.GameModeTransitionComplete += OnGameModeTransitionComplete;
		}

		void OnGameModeTransitionComplete(object sender, System.EventArgs args)
		{
			var gameModeArgs = args as GameModeTransitionEventArgs;
			if (gameModeArgs == null)
			{
				return;
			}
			// On leaving City mode, troops are reset by Despawn, and paused townsfolk resume with
			// their animator re-enabled and are re-aimed on their next move.
			if (gameModeArgs.GameMode != eGameMode.City)
			{
				if(isTroop) {
					Despawn();
				}
				else {
					if(waiting) {
						NextWaypoint();
						waiting = false;
						this.spriteAnimator.enabled = true;
					}
					rotationDirty = true;
				}
			}
		}

		void UpdateChildCount()
		{
			child_count = activePath.WayPoints.Length;
		}
		
		/// <summary>
		/// Fetched lazily from spriteTransform and cached after the first access.
		/// </summary>
		public Animator SpriteAnimator
		{
			get
			{
				if (this.spriteAnimator == null)
				{
					this.spriteAnimator = this.spriteTransform.GetComponent<Animator>();
				}

				return this.spriteAnimator;
			}
		}

		public SpriteRenderer MySpriteRenderer
		{
			get
			{
				if (this.spriteRenderer == null)
				{
					this.spriteRenderer = this.spriteTransform.GetComponent<SpriteRenderer>();
				}

				return this.spriteRenderer;
			}
		}

		public SpriteRenderer[] ChildSprites
		{
			get
			{
				if (this.childSprites == null)
				{
					// Includes inactive children and any renderer on spriteTransform itself.
					this.childSprites = this.spriteTransform.GetComponentsInChildren<SpriteRenderer>(true);
				}

				return this.childSprites;
			}
		}

		void EnableSprites()
		{
			spritesEnabled = true;
			this.MySpriteRenderer.enabled = true;
			this.SpriteAnimator.enabled = true;
			for (int i = 0; i < this.ChildSprites.Length; i++)
			{
				this.ChildSprites[i].enabled = true;
			}
		}

		void DisableSprites()
		{
			spritesEnabled = false;
			this.MySpriteRenderer.enabled = false;
			this.SpriteAnimator.enabled = false;
			for (int i = 0; i < this.ChildSprites.Length; i++)
			{
				this.ChildSprites[i].enabled = false;
			}
		}

		//Manhattan float for second level of performance
		public float ManhattanDistance(Vector3 a, Vector3 b)
		{
			// Sum of the absolute axis differences, e.g. (0,0,0) to (0.03,0.04,0) gives 0.07,
			// which counts as reached against the 0.1 threshold.
			return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z);
		}

		void Update()
		{
			// Troops move only while spawn is set. Both troops and townsfolk stay put while they
			// are paused at a WaitPoint.
			if ((isTroop && spawn && !waiting) || (!isTroop && !waiting))
			{
				WalkerAction();
			}
		}
		
		void WalkerAction()
		{
			// Sprites hidden by Despawn are shown again on the first frame the walker moves.
			if (!spritesEnabled)
			{
				EnableSprites();
			}
			// If the index has passed the path end, e.g. a troop stepped beyond its last waypoint,
			// the walker stays where it is.
			if (target_waypoint < child_count)
			{

				currentWaypoint = activePath.WayPoints[target_waypoint];

				// MoveTowards never overshoots, so the walker travels at speed units per second
				// and lands exactly on the waypoint.
				transform.position = Vector3.MoveTowards(transform.position, currentWaypoint.WayPointTransform.position, Time.deltaTime * speed);

				if (rotationDirty)
				{
					rotation.LookAt(currentWaypoint.WayPointTransform);
					// The sprite is turned to match the camera's orientation, while the separate
					// rotation transform holds the travel heading that feeds the animator's
					// Direction value.
					spriteTransform.LookAt(spriteTransform.position + (camera_transform.rotation * Vector3.forward), camera_transform.rotation * Vector3.back);
					obj_rotation = rotation.localEulerAngles.y;
					SpriteAnimator.SetFloat(DirectionParameter, obj_rotation);
					rotationDirty = false;
				}
				// On arrival, the waypoint's sorting order is copied to the main and child
				// sprites, and the waypoint type chooses the next step.
				if (ManhattanDistance(transform.position, currentWaypoint.WayPointTransform.position) < 0.1f) {
					rotationDirty = true;

					this.MySpriteRenderer.sortingOrder = currentWaypoint.SpriteSortingOrder;

					for (int j = 0; j < this.ChildSprites.Length; j++)
					{
						this.ChildSprites[j].sortingOrder = currentWaypoint.SpriteSortingOrder;
					}
					
					// Snaps onto the point, shows the idle sprite or fires the Idle trigger, then
					// pauses until Wait clears waiting.
					if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.WaitPoint) {
						transform.position = currentWaypoint.WayPointTransform.position;
						if (idle_sprite != null)
						{
							SpriteAnimator.enabled = false;
							this.MySpriteRenderer.sprite = idle_sprite;

							if (child_idle_sprite != null)
							{
								// Only the first child of spriteTransform receives the child idle
								// sprite.
								this.spriteTransform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite = child_idle_sprite;
							}
						}
						else if (idle_sprite == null && SpriteAnimator != null)
						{
							SpriteAnimator.SetTrigger(IdleParameter);
						}
						if (holding_loc != null)
						{
							// Whenever holding_loc is assigned, idle_holding_loc must be assigned
							// too.
							holding_loc.transform.position = idle_holding_loc.transform.position;
						}
						waiting = true;
						StartCoroutine(Wait());
					}
					else if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.Branch) {
						Branch();
					}
					else if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.MergePoint) {
						Merge();
					}
					else if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.TriggerPoint) {
						Trigger();
					}
					else if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.DespawnPoint) {
						Despawn();
					}
					else if (currentWaypoint.WayPointType == WalkerWayPoint.eWayPointType.PassPoint) {
						NextWaypoint();
					}
				}
			}
		}

		/// <summary>
		/// Non-troops turn forward at index 0 and backward at the last index; otherwise they keep
		/// their fromStart direction. For example, with 4 waypoints moving forward from 2 the
		/// target becomes 3, and from 3 it becomes 2. Troops always add one.
		/// </summary>
		void NextWaypoint()
		{
			if(!isTroop) {
				if(target_waypoint == 0) {
					fromStart = true;
					target_waypoint = target_waypoint + 1;
				}
				else if(target_waypoint == child_count - 1) {
					fromStart = false;
					target_waypoint = target_waypoint - 1;
				}
				else if(fromStart) {
					target_waypoint++;
				}
				else {
					target_waypoint--;
				}
			}
			else {
				target_waypoint++;
			}
		}

		/// <summary>
		/// Pauses for one of the precomputed random durations. With repeatPath it only sets spawn
		/// afterwards; otherwise it advances the target, restarts the animator and moves the walker
		/// in the same frame.
		/// </summary>
		IEnumerator Wait()
		{
			int index = Random.Range(0, (randomWaitTimes.Count- 1));

			yield return randomWaitTimes[index];


			if (repeatPath) {
				spawn = true;
			}
			else {
				NextWaypoint();
				waiting = false;
				spriteAnimator.enabled = true;

				WalkerAction();
			}
		}

		/// <summary>
		/// Returns the walker, hidden, to waypoint 0 of startPath with spawn cleared, which stops a
		/// troop. With repeatPath, Wait sets spawn again after a random pause; otherwise the target
		/// becomes 1.
		/// </summary>
		void Despawn()
		{
			spawn = false;
			waiting = false;
			transform.position = startPath.WayPoints[0].WayPointTransform.position;
			DisableSprites();
			activePath = startPath;
			if (repeatPath) {
				StartCoroutine(Wait());
			}
			else {
				target_waypoint = 1;
			}
		}

		/// <summary>
		/// At a Branch waypoint the walker takes currentWaypoint.AlternatePath with even odds. On
		/// that path it finds the waypoint within 0.1 of its position, where the last match wins,
		/// and picks a direction from there: forced at an end, random in the middle. When it does
		/// not switch, it keeps its direction on the current path.
		/// </summary>
		void Branch()
		{	
			branch_select = Random.Range(0.0f, 2.0f);
			//Out of Bounds
			if (target_waypoint == 0 || target_waypoint == child_count - 1) {
				branch_select = 1.0f;
			}
			//Branch if we can
			if(branch_select >= 1.0f) {
				activePath = currentWaypoint.AlternatePath;
				UpdateChildCount();
				for (int i = 0; i < child_count; i++)
				{
					if (Vector3.Distance(transform.position, activePath.WayPoints[i].WayPointTransform.position) < 0.1f)
					{
						target_waypoint = i;
					}
				}
				if (Vector3.Distance(transform.position, currentWaypoint.WayPointTransform.position) < 0.1f) {
					if(target_waypoint == 0) {
						target_waypoint++;
						fromStart = true;
					}
					else if(target_waypoint == child_count -1) {
						target_waypoint--;
						fromStart = false;
					}
					else {
						branch_select = Random.Range(0.0f, 2.0f);
						if(branch_select > 1.0f)  {
							target_waypoint++;
							fromStart = true;
						} else if(branch_select <= 1.0f) {
							target_waypoint--;
							fromStart = false;
						}
					}
				}
				
			}
			//Do not branch
			else if(!fromStart && target_waypoint != 0) {
				target_waypoint--;
				fromStart = false;
			}
			else {
				target_waypoint++;
				fromStart = true;
			}
		}

		/// <summary>
		/// Switches to the merge waypoint's AlternatePath and moves forward from that path's first
		/// waypoint.
		/// </summary>
		void Merge()
		{
			activePath = activePath.WayPoints[target_waypoint].AlternatePath;
			UpdateChildCount();
			target_waypoint = 0;
			fromStart = true;
		}

		/// <summary>
		/// Fires WayPointAnimTrigger only when the trigger object and its Animator both exist, then
		/// continues in the current direction.
		/// </summary>
		void Trigger()
		{
			if (currentWaypoint.WayPointTriggerObj != null && currentWaypoint.WayPointTriggerObj.GetComponent<Animator>() != null) {
				currentWaypoint.WayPointTriggerObj.GetComponent<Animator>().SetTrigger(currentWaypoint.WayPointAnimTrigger);
			}
			if (fromStart) {
				target_waypoint++;
			}
			else {
				target_waypoint--;
			}
		}

		void OnDestroy()
		{
			// Drops the handler added in Start so the manager keeps no reference to a destroyed
			// walker.
			if (GameModeManager.Current != null)
			{
				GameModeManager.Current.GameModeTransitionComplete -= OnGameModeTransitionComplete;
			}
		}
	}
}
