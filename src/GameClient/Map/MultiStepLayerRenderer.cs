/*
 * Runs a renderer's per-object setup as an ordered list of steps built once in Start. Attaching
 * calls every step's SetUp and waits on all the promises. Removal calls each step's PreTearDown
 * and then TearDownImmediate, both in reverse order. Failures in the combined promises are logged
 * and rethrown, so callers still see the error.
 */
using GameShared.Map;
using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
	public abstract class MultiStepLayerRenderer : SimplePooledLayerRenderer
	{
		private IList<IMapObjectRenderStep> setupSteps;
		private Exception initException;

		public MultiStepLayerRenderer(int poolInitialSize, float poolGrowthFactor)
			: base(poolInitialSize, poolGrowthFactor)
		{
			Log = LogManager.GetLogger<MultiStepLayerRenderer>();
		}

		protected virtual void Start()
		{
			try
			{
				// An exception from InitSteps is stored instead of thrown, and every later attach
				// returns it as a failed promise.
				setupSteps = InitSteps();
			} catch (Exception ex)
			{
				initException = ex;
			}
		}

		protected virtual IList<IMapObjectRenderStep> InitSteps()
		{
			return new List<IMapObjectRenderStep>();
		}

		protected override IPromise AttachLoadedObject(IMapObject mapObject, GameObject loadedObject)
		{
			if (initException != null)
			{
				return Promise.FromException(initException);
			}
			var renderPromises = new List<IPromise>();
			for (int i = 0; i < setupSteps.Count; i++)
			{
				var setupStep = setupSteps[i];
				var promise = setupStep.SetUp(mapObject, loadedObject, () => true);
				renderPromises.Add(promise);
			}
			return Deferred.WhenAll(renderPromises)
				.Catch(ex => HandleError(ex));
		}


		protected override void CleanUp(IMapObject mapObject, GameObject loadedObject)
		{
			// Steps are torn down last-first, the reverse of the SetUp order.
			for (int i = setupSteps.Count - 1; i >= 0; i--)
			{
				var setupStep = setupSteps[i];
				setupStep.TearDownImmediate(mapObject, loadedObject);
			}
		}

		protected override IPromise PreRemovalDeferred(IMapObject mapObject, GameObject loadedObject)
		{
			var cleanupPromises = new List<IPromise>();
			for (int i = setupSteps.Count - 1; i >= 0; i--)
			{
				var setupStep = setupSteps[i];
				cleanupPromises.Add(setupStep.PreTearDown(mapObject, loadedObject));
			}
			return Deferred.WhenAll(cleanupPromises).Catch(ex => HandleError(ex));
		}

		private void HandleError(Exception ex)
		{
			this.Log.Error ("Exception: {0}", ex);
			// The error is rethrown after logging, so it is not swallowed here.
			throw ex;
		}
	}
}
