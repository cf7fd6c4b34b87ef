using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using System.Collections.Generic;
using System;
using GameClient;

public class WallStateMonitor : NotificationMonoBehaviour
{
	[Serializable]
	public class DamageThresholdPrefab
	{
		/// <summary>
		/// Compared against DamageRatio; a threshold applies while the ratio is below it.
		/// </summary>
		public float percentDamage;

		//A GameObject prefab to be instantiated.
		public string prefabAssetName;

		// Track the instantiated instance.
		[HideInInspector] 
		public GameObject instantiatedPrefab;

		// Promise for fetching the prefab.
		[HideInInspector]
		public IPromise Promise;
	}

	[Serializable]
	public class StatePrefab
	{
		// Track the instantiated instance.
		[HideInInspector]
		public GameObject instantiated;

		// A GameObject prefab to be instantiated.
		public string assetName;

		// Which state should this prefab be instantiated for?
		public CityDefenseState state;

		// Promise for fetching the prefab.
		[HideInInspector]
		public IPromise promise;
	}

	DamageThresholdPrefab activeThreshold;

	[SerializeField]
	private List<DamageThresholdPrefab> damageThresholds;

	[SerializeField]
	private List<StatePrefab> statePrefabs;

	private CityDefenseState defenseState;

	/// <summary>
	/// Starts at 1.0, which means no damage, so at start only thresholds above 1.0 can match.
	/// </summary>
	private float damageRatio = 1.0f;

	public CityDefenseState DefenseState
	{
		get
		{
			return defenseState;
		}
		set
		{
			SetProperty(ref defenseState, value, "DefenseState");
			// Every state prefab is re-evaluated, so the one matching the new state turns on and
			// the others turn off.
			foreach( StatePrefab prefab in statePrefabs )
			{
				UpdateState(prefab);
			}
		}
	}

	public float DamageRatio
	{
		get
		{
			return damageRatio;
		}
		set
		{
			SetProperty(ref damageRatio, value, "DamageRatio");
		}
	}

	private void UpdateState(StatePrefab statePrefab)
	{
		// This is totally fine when we're in edit mode in the editor
		if(ShuttingDownFromEditorMode())
		{
			return;
		}

		bool shouldActivate = ShouldActivate(statePrefab);

		if( !shouldActivate && PrefabWasInstantiated(statePrefab) )
		{
			statePrefab.instantiated.SetActive(false);
		}
		else if(shouldActivate)
		{
			if(PrefabWasInstantiated(statePrefab))
			{
				statePrefab.instantiated.SetActive(true);
				return;
			}

			// A pending fetch will instantiate the prefab when it completes, so a second request
			// would create a duplicate.
			if(AlreadyFetchingAsset(statePrefab) )
			{
				return;
			}

			FetchAndInstantiatePrefab(statePrefab);
		}
	}

	private void FetchAndInstantiatePrefab(StatePrefab statePrefab)
	{
		//fetch prefab from assetbundle using name
		statePrefab.promise = AssetBundleUtils.FetchAssetDeferred<GameObject>(statePrefab.assetName).Then((go) => {
			//instantiate gameobject prefab
			statePrefab.instantiated = Instantiate(go, transform);
			// Clearing the promise lets the already-instantiated check take over on the next
			// update.
			statePrefab.promise = null;
		});
	}

	private static bool AlreadyFetchingAsset(StatePrefab statePrefab)
	{
		// We are in the process of fetching the prefab.
		return statePrefab.promise != null && statePrefab.promise.IsPending;
	}

	private static bool PrefabWasInstantiated(StatePrefab statePrefab)
	{
		return statePrefab.instantiated != null;
	}

	private bool ShouldActivate(StatePrefab statePrefab)
	{
		return DefenseState == statePrefab.state;
	}

	private static bool ShuttingDownFromEditorMode()
	{
		// True while the editor is not playing, for example during teardown after leaving play
		// mode, when instantiating must be avoided.
		return !Application.isPlaying && Application.isEditor;
	}

	private void UpdateDamageThresholds()
	{
		// This is totally fine when we're in edit mode in the editor
		if(ShuttingDownFromEditorMode())
		{
			return;
		}

		// Find the prefab with the lowest percentage that is greater
		// than the measured damage ratio.
		float minRatio = float.MaxValue;
		// With thresholds 0.25, 0.5 and 0.75 and a ratio of 0.4, the chosen threshold is 0.5.
		DamageThresholdPrefab flagTemplate = null;
		for(var i = 0; i < damageThresholds.Count; ++i )
		{
			if( DamageRatio < damageThresholds[i].percentDamage &&
				damageThresholds[i].percentDamage < minRatio )
			{
				flagTemplate = damageThresholds[i];
				minRatio = damageThresholds[i].percentDamage;
			}
		}

		// When no threshold lies above the ratio, the current flag stays visible.
		if( activeThreshold == flagTemplate || flagTemplate == null )
		{
			// We don't currently have to do anything.
			return;
		}

		// This is like reusing a flag from last time. We don't have to clean it up.
		// It's just no longer valid for what we want to do.
		if(activeThreshold != null && activeThreshold.instantiatedPrefab != null )
		{
			activeThreshold.instantiatedPrefab.SetActive(false);
		}

		// Change over to the new threshold
		activeThreshold = flagTemplate;

		if(activeThreshold == null)
		{
			// Nothing active
			return;
		}

		// Either enable the existing prefab...
		if(null != activeThreshold.instantiatedPrefab)
		{
			activeThreshold.instantiatedPrefab.SetActive(true);
		}
		else // ...or instantiate it and enable it.
		{
			// nothing else to do if we've already got a promise to fetch the thing
			if(activeThreshold.Promise == null)
			{
				// A promise to retrieve/instantiate the prefab.
				DamageThresholdPrefab fetchingThreshold = activeThreshold;
				activeThreshold.Promise = AssetBundleUtils
					.FetchAssetDeferred<GameObject>(activeThreshold.prefabAssetName)
					.Then((go)=>{
						// The callback uses the threshold that started the fetch, which may no
						// longer be the active one.
						fetchingThreshold.instantiatedPrefab = Instantiate(go, transform);
						fetchingThreshold.instantiatedPrefab.SetActive(fetchingThreshold == activeThreshold);
						fetchingThreshold.Promise = null;
					});
			}
		}
	}
}
