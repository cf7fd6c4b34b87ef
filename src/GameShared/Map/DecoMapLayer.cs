/*
 * Serves map objects from a hierarchical R*-tree whose root is loaded asynchronously from the file
 * named in the layer metadata. The constructor starts loading the root, deserializes it on the
 * scheduler and builds the tree under treeLock. The deferred query methods chain onto that root
 * promise, so they run only after the tree exists. GetLoadedObjectsInArea reads the tree straight
 * away. treeLock guards every access to the tree field.
 */
using Turbine;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared.Map
{
	public class DecoMapLayer : IMapLayer
	{
		#region ConstructionParams struct

		public struct ConstructionParams
		{
			public IDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subtreePool;
			public IDeserializer<RStarTree<HierarchicalRStarLeaf>> deserializer;
			public IFileInputLocator fileLocator;
			public RStarLayerMetadata metadata;
			public ITaskScheduler scheduler;
		}

		#endregion

		public MapRect Extents => extents;
		
		protected RStarLayerMetadata metadata;

		//
		// Data
		//

		private HierarchicalRStarTree<IMapObject> tree;
		private readonly object treeLock = new object();
		MapRect extents;

		// Once the root is loaded we can set up the tree and unblock anything waiting for the root to load
		IPromise rootLoadingPromise;

		ITaskScheduler scheduler;

		ILogger Log;

		public DecoMapLayer(ConstructionParams inputs)
		{
			Log = LogManager.GetLogger<DecoMapLayer>();
			
			scheduler = inputs.scheduler;
			metadata = inputs.metadata;
			// Extents come from the metadata alone, so they are available before the root has
			// finished loading.
			extents = new MapRect(0, 0, metadata.MaxCoords.x, metadata.MaxCoords.y);

			rootLoadingPromise = LoadRoot(inputs)
				.Then(scheduler, rootTree =>
				{
					lock (treeLock)
					{
						tree = new HierarchicalRStarTree<IMapObject>(inputs.subtreePool, rootTree);
					}
				})
				.Catch(ex => { Log.Error("Exception while loading root: {0}", ex); });
		}

		private IPromise<RStarTree<HierarchicalRStarLeaf>> LoadRoot(ConstructionParams inputs)
		{
			var fileName = metadata.RootFilename;

			return inputs.fileLocator.GetInputStream(scheduler, fileName)
				.Then(scheduler, fileStream =>
				{
					// Deserialize the data on the background thread 
					using (fileStream)
					{
						return inputs.deserializer.Deserialize(fileStream);
					}
				});
		}

		public IPromise<System.Collections.Generic.IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, System.Collections.Generic.IList<IMapObject> listToFill = null)
		{
			// A point query is expressed as an area query over a rectangle of the smallest
			// positive float size at the coordinate.
			var rect = new MapRect(coord, float.Epsilon, float.Epsilon); // Create a rect of about zero size to represent the coordinates
			return rootLoadingPromise.ThenWaitFor(scheduler, () =>
			{
				lock (treeLock)
				{
					return tree.FindObjectsInAreaDeferred(rect, listToFill);
				}
			});
		}

		public IPromise<System.Collections.Generic.IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, System.Collections.Generic.IList<IMapObject> listToFill = null)
		{
			return rootLoadingPromise.ThenWaitFor(scheduler, () =>
			{
				lock (treeLock)
				{
					return tree.FindObjectsInAreaDeferred(rect, listToFill);
				}
			});
		}

		public IPromise LoadDeferred(MapRect rect)
		{
			return rootLoadingPromise.ThenWaitFor(scheduler, () =>
			{
				lock (treeLock)
				{
					// Runs the same area query and drops its results, so the caller only learns
					// when the objects covering rect have been fetched.
					return tree.FindObjectsInAreaDeferred(rect).ToTypeless();
				}
			});
		}

		public System.Collections.Generic.IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, System.Collections.Generic.IList<IMapObject> listToFill = null)
		{
			lock (treeLock)
			{
				// Unlike the deferred queries, this does not wait for the root promise, so it
				// requires the tree to have been built already. It returns only objects the tree
				// reports as already loaded.
				return tree.FindLoadedObjectsInArea(rect, listToFill);
			}
		}
	}
}
