using GameShared.Map;
using GameShared;
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
	/// <summary>
	/// Quits after a certain amount of time has passed withuot finishing,
	/// and continues the following frame rather than finishing in one frame.
	/// </summary>
	public abstract class InterruptiblePooledRenderer : PooledLayerRenderer
	{
		public struct Settings
		{
			public readonly int InitialPoolSize;
			public readonly float PoolGrowthFactor;
			public readonly int BaseLoadPriority;
			public readonly int LoadPriorityRange;
			public readonly float ShowPriorityMultiplier;
			public readonly int FastRenderPriority;
			public readonly int RemovePriority;
			public readonly float AttachPriorityMultiplier;
			public readonly int DestroyPriority;
			public readonly string layer;

			public Settings(int initialPoolSize, float poolGrowthFactor, int baseLoadPriority, int loadPriorityRange, float showPriorityMultiplier, int fastRenderPriority, int removePriority, float attachPriorityMultiplier, int destroyPriority, string layer)
			{
				this.InitialPoolSize = initialPoolSize;
				this.PoolGrowthFactor = poolGrowthFactor;
				this.BaseLoadPriority = baseLoadPriority;
				this.LoadPriorityRange = loadPriorityRange;
				this.ShowPriorityMultiplier = showPriorityMultiplier;
				this.FastRenderPriority = fastRenderPriority;
				this.RemovePriority = removePriority;
				this.AttachPriorityMultiplier = attachPriorityMultiplier;
				this.DestroyPriority = destroyPriority;
				this.layer = layer;
			}
		}		

		private Deferred renderDeferred = new Deferred();
		protected readonly Settings settings;

		private HashSet<IMapObject> objectsToShow;
		private IEnumerator<IMapObject> renderEnumerator;

        private int timeSinceStartup;

		private IDictionary<IMapObject,GameObject> shownObjects;

        private Exception CurrentRenderException { get; set; }

		private IList<IMapObject> objectsToRemove = new List<IMapObject>(100);
		private int removalIndex;
		private Deferred removeDeferred = new Deferred ();

		private Deferred destroyDeferred = new Deferred();
		private IList<GameObject> objectsToDestroy = new List<GameObject>(5);
		private int destructionIndex;

		private HashSet<IMapObject> objectsBeingAttached = new HashSet<IMapObject>();

		private int fullyRenderedObjects;

		protected IDictionary<IMapObject,GameObject> ShownObjects
		{
			get
			{
				return shownObjects;
			}
		}

		protected IProfiler profiler;

		/// <summary>
		/// Starts all three deferreds as succeeded so the first Render call sees them completed and
		/// enqueues fresh render, removal and destruction requests.
		/// </summary>
		public InterruptiblePooledRenderer(Settings settings, IEqualityComparer<IMapObject> comparer = null)
			: base(settings.InitialPoolSize, settings.PoolGrowthFactor)
		{
			profiler = ServiceProvider.Current.GetService<IProfiler>();
			renderDeferred.Succeed();
			removeDeferred.Succeed();
			destroyDeferred.Succeed();

			// The same comparer must back both collections, or removal would misjudge which shown
			// objects are still wanted.
			if (comparer == null)
			{
				objectsToShow = new HashSet<IMapObject>();
				shownObjects = new Dictionary<IMapObject, GameObject>();
			}
			else
			{
				shownObjects = new Dictionary<IMapObject, GameObject>(comparer);
				objectsToShow = new HashSet<IMapObject>(comparer);
			}
			
			this.settings = settings;
		}

		/// <summary>
		/// Only resets work lists and schedules queue requests; the returned promise succeeds
		/// before any object is loaded. Use IsIdle to learn when the work has caught up.
		/// </summary>
		public override IPromise Render(IEnumerable<IMapObject> mapObjects)
		{
			try
			{
				// A request is enqueued only when the previous one has completed. A request still
				// running picks up the new lists, since the enumerator and indices are reset
				// below.
				CreateNewRenderRequestIfNecessary();
				CreateNewRemovalRequestIfNecessary();
				CreateNewDestructionRequestIfNecessary();

				ResetToRenderNewObjects(mapObjects);
				// Must run after ResetToRenderNewObjects, because removal is decided against the
				// freshly rebuilt objectsToShow.
				ResetToRemoveOldObjects();
				ResetToDestroyExpiredObjects();
			}
			catch(Exception e)
			{
				OnException(e, null, null);
				return Promise.FromException(e);
			}
			return Promise.FromSuccess();
		}

		public override bool IsIdle()
		{
			//The render queue has to be completed for us to be idle.
			//Missing items to render are are addded to the render queue
			//as we catch up to them in the render process, so just because
			//the render process is completed by no means indicates that there's
			//nothing left in the queue.
			
			return CurrentRenderException != null ||
				(renderDeferred != null &&
				renderDeferred.Promise.IsCompleted && 
				removeDeferred != null &&
				removeDeferred.Promise.IsCompleted &&
					//this part accounts for the situation where we're in the middle of attaching
					//a visual object to a unit, and our render process has already completed
				objectsToShow.Count == fullyRenderedObjects);
		}

		protected virtual string GetPrefabName(IMapObject mapObject)
		{
			return mapObject.TypeID.Name;
		}

		protected virtual string GetBundleName(IMapObject mapObject)
		{
			return GetPrefabName(mapObject);
		}

		protected virtual void PreProcess(IMapObject mapObject)
		{
		}

		protected virtual bool ShouldRender(IMapObject mapObject)
		{
			return true;
		}

		protected abstract void CleanUp(IMapObject mapObject, GameObject loadedObject);

		protected virtual void AttachLoadedObject(IMapObject mapObject, GameObject loadedObject, int priority)
		{
			loadedObject.transform.position = new Vector3(mapObject.Extents.X, 0, mapObject.Extents.Y);
			OnAttachComplete(mapObject);
		}

		protected virtual IPromise PreRemovalDeferred(IMapObject mapObject, GameObject loadedObject)
		{
			return Promise.Success;
		}

		/// <summary>
		/// Counted only if the object is still wanted, so a culled object that finishes attaching
		/// never pushes fullyRenderedObjects past objectsToShow.Count.
		/// </summary>
		protected void OnAttachComplete(IMapObject mapObject)
		{
			lock(objectsBeingAttached)
			{
				objectsBeingAttached.Remove (mapObject);

				if (objectsToShow.Contains (mapObject))
				{
					fullyRenderedObjects++;
				}
			}
		}

		protected void OnException(Exception ex, IMapObject mapObject = null, GameObject visualObject = null)
		{
			// A stored exception makes IsIdle report true until the next Render clears it, so a
			// failure cannot stall callers waiting for idle.
			CurrentRenderException = ex;
			if(mapObject != null)
			{
				if(null != visualObject)
				{
					Log.Error("Error rendering {1} for {0}: {2}", mapObject, visualObject, ex);
				}
				else
				{
					Log.Error("Error rendering {0}: {1}", mapObject, ex);
				}
			}
			else
			{
				Log.Error("Error while rendering: {0}", ex);
			}
			if(renderDeferred.Promise.IsPending)
			{
				renderDeferred.Fail(ex);
			}
		}

		private void ResetToRenderNewObjects(IEnumerable<IMapObject> mapObjects)
		{
			CurrentRenderException = null;

			// The count restarts with each request because the render pass recounts every already
			// shown object as it reaches it.
			fullyRenderedObjects = 0;

			if (renderEnumerator != null)
			{
				// Disposing drops any pass that was part way through the old set; the pending
				// request goes on with the new enumerator.
				renderEnumerator.Dispose();
			}

			DetermineObjectsToRender(mapObjects);
			renderEnumerator = objectsToShow.GetEnumerator();

            // we want priority to slowly rise with time, so that 
            // the first visible objects get highest priority to start
            // with, but it priority is so low on items that have been
            // waiting for a while, they still get attention. 
            // This is a tradeoff between latency and speed; here I've chosen
            // speed because ultimately, it will take the same amount of time
            // if we wait longer to do the things we want to do, plus it doesn't
            // make much sense for items to load last which the user sees first
			timeSinceStartup = (int)(Time.realtimeSinceStartup * 100);
        }

		private void ResetToRemoveOldObjects()
		{
			removalIndex = 0;

			DetermineObjectsToRemove();
		}

		private void ResetToDestroyExpiredObjects()
		{
			destructionIndex = 0;

			// The expired list is copied into a new list, so later pool changes do not shift
			// destructionIndex.
			objectsToDestroy = new List<GameObject>(GetExpired());
		}

		private void CreateNewRenderRequestIfNecessary()
		{
			if(renderDeferred.Promise.IsCompleted)
			{
				renderDeferred = new Deferred();
				// Render requests go on RequestQueue; removals and destructions share RemoveQueue
				// with their own priorities.
				RequestQueue.Enqueue(ProcessRenderRequest, settings.FastRenderPriority);
			}
		}

		private void CreateNewRemovalRequestIfNecessary()
		{
			if (removeDeferred.Promise.IsCompleted)
			{
				removeDeferred = new Deferred();
				RemoveQueue.Enqueue (ProcessRemoveRequest, settings.RemovePriority);
			}
		}

		private void CreateNewDestructionRequestIfNecessary()
		{
			if (destroyDeferred.Promise.IsCompleted)
			{
				destroyDeferred = new Deferred();
				RemoveQueue.Enqueue (ProcessDestroyRequest, settings.DestroyPriority);
			}
		}

		private void DetermineObjectsToRender(IEnumerable<IMapObject> mapObjects)
		{
			objectsToShow.Clear();
			
			foreach(var mapObject in mapObjects)
			{
				// Null entries and those with an invalid type id are skipped before ShouldRender
				// or PreProcess sees them.
				if(null == mapObject || DataID.Invalid == mapObject.TypeID)
				{
					continue;
				}

				if(!ShouldRender(mapObject))
				{
					continue;
				}

				PreProcess(mapObject);

				//add new map objects
				objectsToShow.Add(mapObject);
			}
        }

		/// <summary>
		/// Run only from ResetToRemoveOldObjects. It snapshots the keys because
		/// ProcessRemoveRequest removes entries from shownObjects.
		/// </summary>
		private void DetermineObjectsToRemove()
		{
			//determine old map objects to remove
			objectsToRemove.Clear();
			foreach(var kvp in shownObjects)
			{
				var mapObject = kvp.Key;
				if(!objectsToShow.Contains(mapObject))
				{
					objectsToRemove.Add(mapObject);
				}
			}
		}

		/// <summary>
		/// Queue callback. Returning false asks to run again next frame from where the enumerator
		/// stopped; returning true ends the request.
		/// </summary>
		private bool ProcessRenderRequest(ITimeConstraint constraint)
		{
			if(renderDeferred.Promise.IsCompleted)
			{
				Log.Warn("Warning: no render request should be in progress - canceling render request.");
				return true;
			}

			try
			{
				var aoi = AreaOfInterest();
				var viewCenter = aoi.Center;
				var halfHeight = aoi.Height/2;
				var halfWidth = aoi.Width/2;
				// Squared half-diagonal of the view; a 100 by 60 area gives 50*50 + 30*30 = 3400.
				var maxDistance = halfWidth*halfWidth + halfHeight*halfHeight;
				var inverseMaxDistance = 1.0f/maxDistance;

				if(null == renderEnumerator)
				{
					Log.Warn("Warning: no enumerator found for objects to render.");
					renderDeferred.Succeed();
					return true;
				}

				// Bulk enqueue groups the LoadAndShow items queued in this slice into one batch.
				using(RequestQueue.BeginBulkEnqueue())
				{
					while(renderEnumerator.MoveNext())
					{
						var mapObject = renderEnumerator.Current;

						ShowOrEnqueueIfNecessary(mapObject, viewCenter, inverseMaxDistance);

						// Time is checked after each item, so each slice handles at least one
						// object even when the time limit is already past.
						if(constraint.HasExpired)
						{
							return false;
						}
					}
				}

				renderDeferred.Succeed();
				return true;
			}
			catch(Exception ex)
			{
				OnException(ex);
				return true;
			}
		}

		private bool ProcessRemoveRequest(ITimeConstraint constraint)
		{
			if(removeDeferred.Promise.IsCompleted)
			{
				Log.Warn("Warning: no remove request should be in progress - canceling remove request.");
				return true;
			}

			try
			{
				while(removalIndex < objectsToRemove.Count)
				{
					// Time is checked before the lookup so removalIndex never advances past an
					// unprocessed entry.
					if(constraint.HasExpired)
					{
						return false;
					}
					IMapObject mapObject = objectsToRemove[removalIndex];

					// The entry is taken out at once, before the asynchronous teardown, so a later
					// show of the same object adds a fresh visual.
					var visualObject = shownObjects[mapObject];
					shownObjects.Remove(mapObject);

					PreRemovalDeferred(mapObject, visualObject)
						.Then(() =>
							{
								CleanUp(mapObject, visualObject);
							})
						.Always((ex) =>
							{
							//the prefab is always returned to the pool
							ReturnObject(visualObject);

							if(ex != null)
								{
								OnException(ex, mapObject, visualObject);
								}
							});
					++removalIndex;
				}
				
				removeDeferred.Succeed();

				return true;
			}
			catch(Exception ex)
			{
				// The deferred fails first so the next Render sees it completed and enqueues a new
				// removal request.
				removeDeferred.Fail(ex);
				Log.Error("Exception while removing old objects: {0}", ex);
				OnException(ex);
				return true;
			}
		}

		private bool ProcessDestroyRequest(ITimeConstraint constraint)
		{
			if (destroyDeferred.Promise.IsCompleted)
			{
				Log.Warn("Warning: no destroy request should be in progress - canceling destroy request.");
				return true;
			}

			try
			{
				for (; destructionIndex < objectsToDestroy.Count; destructionIndex++)
				{
					if (constraint.HasExpired)
					{
						return false;
					}

					GameObject expiredObject = objectsToDestroy[destructionIndex];

					int inUseCount = GetInUseCount (expiredObject);
					// Prefabs still in use stay loaded and are skipped in this pass.
					if (inUseCount > 0)
					{
						Log.Info("Skipping destroy request for prefab that is in use: {0}", expiredObject.name);
						continue;
					}

					// DestroyObjects can run out of time on its own; false keeps destructionIndex
					// where it is so the same prefab is retried next frame.
					if(!DestroyObjects(expiredObject, constraint))
					{
						return false;
					}
				}

				destroyDeferred.Succeed ();
				return true;
			}
			catch(Exception ex)
			{
				destroyDeferred.Fail (ex);

				Log.Error("Exception while destroying expired objects: {0}", ex);
				OnException(ex);

				return true;
			}
		}

		private void ShowOrEnqueueIfNecessary(IMapObject mapObject, MapCoord viewRectCenter, float inverseMaxDistance)
		{
			// The object may have been dropped from objectsToShow by a newer Render since the
			// enumerator produced it.
			if(!objectsToShow.Contains(mapObject))
			{
				//Object was removed before we could render it.
				return;
			}

			if(shownObjects.ContainsKey(mapObject))
			{
				//The render request caught up to a map object that has
				//already been shown by the removal process. 
				//We'll count it as fully rendered, but only if it hasn't
				//already been counted because we were already in the
				//middle of attaching it.
				lock(objectsBeingAttached)
				{
					if(!objectsBeingAttached.Contains(mapObject))
					{
						fullyRenderedObjects++;
					}
				}
				return;
			}

			//important map objects get a higher load priority
			int priority = GetDistanceBasedPriority(mapObject.Extents.Center, viewRectCenter, inverseMaxDistance, settings.BaseLoadPriority, settings.LoadPriorityRange);
            priority += timeSinceStartup;
            if(!FastShow(mapObject, priority))
			{
				// Copied into a local so the queued lambda keeps this object.
				IMapObject localMapObject = mapObject;
				RequestQueue.Enqueue(() => LoadAndShow(localMapObject, priority), priority);
			}
		}

		private bool CheckEarlyOutConditions(IMapObject mapObject)
		{
			if(!objectsToShow.Contains(mapObject))
			{
				//The map object was culled before it finished loading.
				return true;
			}

			if(shownObjects.ContainsKey(mapObject))
			{
				//The map object has already been shown
				//by a request that was received earlier.
				return true;
			}
			return false;
		}

		private bool FastShow(IMapObject mapObject, float loadPriority)
		{
			string prefabName = GetPrefabName(mapObject);
			GameObject prefab;
			if(assetCache.TryGetLoadedAsset(prefabName, out prefab))
			{
				Show(mapObject, prefab, loadPriority);
				return true;
			}
			return false;
		}

		private void LoadAndShow(IMapObject mapObject, float loadPriority)
		{
			if(CheckEarlyOutConditions(mapObject))
			{
				return;
			}
			string prefabName = GetPrefabName(mapObject);

			LoadPrefabDeferred(prefabName, GetBundleName(mapObject))
				.Always((prefab, ex) =>
					{
						if(ex != null)
						{
							OnException(ex, mapObject);
							// Rethrown after logging so the failure also reaches the returned
							// promise chain.
							throw ex;
						}
						try
						{
							Show(mapObject, prefab, loadPriority);
						}
						catch(Exception exx)
						{
							OnException(exx);
							throw exx;
						}
					});
		}

		private void Show(IMapObject mapObject, GameObject prefab, float loadPriority)
		{
			if(CheckEarlyOutConditions(mapObject))
			{
				return;
			}

			// Priorities keep scaling down the chain: load priority times ShowPriorityMultiplier
			// gives show priority, and that times AttachPriorityMultiplier gives attach priority.
			int showPriority = (int)(loadPriority * settings.ShowPriorityMultiplier);

			GameObject result = FastRequestObject(prefab);
			if(result != null)
			{
				CompleteShow(mapObject, result, showPriority);
				return;
			}
			RequestObject(prefab, showPriority)
				.Then(visualObject =>
					{
						CompleteShow(mapObject, visualObject, showPriority);
					})
				.Catch(ex =>
					{
						OnException(ex, mapObject, prefab);
						//if we hit an exception while loading - something's broken, rethrow
						throw ex;
					});
		}

		private void CompleteShow(IMapObject mapObject, GameObject visualObject, int showPriority)
		{
			try
			{
				// The object may have been culled or shown elsewhere while the pooled instance was
				// requested; the spare instance goes back to the pool.
				if(CheckEarlyOutConditions(mapObject))
				{
					ReturnObject(visualObject);
					return;
				}

				lock(objectsBeingAttached)
				{
					// Marked as attaching before AttachLoadedObject, which may call
					// OnAttachComplete at once, as the base version does.
					objectsBeingAttached.Add(mapObject);
				}

				shownObjects.Add(mapObject, visualObject);
				int attachPriority = (int)(showPriority * settings.AttachPriorityMultiplier);
				AttachLoadedObject(mapObject, visualObject, attachPriority);
			}
			catch(Exception ex)
			{
				OnException(ex, mapObject, visualObject);
			}
		}

		/// <summary>
		/// Uses settings for base and range; the basePriority and priorityRange arguments are not
		/// read.
		/// </summary>
		private int GetDistanceBasedPriority(MapCoord coord, MapCoord viewRectCenter,
			float inverseMaxDistance, float basePriority, float priorityRange)
		{
			var deltaX = coord.x - viewRectCenter.x;
			var deltaY = coord.y - viewRectCenter.y;
			var distSquared = deltaX*deltaX + deltaY*deltaY;
			//we want to keep the item in the queue, so priority should always be greater
			//than 1, but lower numbers = faster load, which is higher priority, and
			//objects farther away obviously have a lower priority, so we subtract.
            int priority = settings.BaseLoadPriority + (int)(settings.LoadPriorityRange * (1 - (distSquared * inverseMaxDistance)));
			return priority;
        }
	}
}
