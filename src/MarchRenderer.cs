/*
 * Renders marches as map objects. Every march uses the same prefab and bundle, and marches that
 * are waiting, being created or completing are skipped. Pooled instances sit under a "Marches"
 * child of this renderer.
 */
using GameClient.Map;
using GameShared.Map;
using System.Collections.Generic;
using Turbine;
using UnityEngine;

public class MarchRenderer : InterruptibleMultiStepRenderer {

	/// <summary>
	/// Arguments follow the Settings constructor: pool size 1, growth 1, base load priority 20,
	/// load range 30, show multiplier 2, fast render 2000, remove 200, attach multiplier 1, destroy
	/// 400, layer "march".
	/// </summary>
	private static readonly InterruptiblePooledRenderer.Settings marchSettings = new InterruptiblePooledRenderer.Settings(1, 1, 20, 30, 2, 2000,200,1, 400, "march");

	private static readonly string MARCH_PREFAB_NAME = "MarchPath";
	private static readonly string MARCH_PREFAB_BUNDLE = "MarchPrefabs";

	public static readonly string POOLING_PARENT_NAME = "Marches";

	private MarchRenderer():base(marchSettings)
	{
	}

	protected override void Awake()
	{
		base.Awake();
		// The result is discarded; the call only requests the march pawn pool from the service
		// provider during Awake.
		ServiceProvider.Current.GetRequiredService<MarchPawnPool>();
	}

	protected override GameObject CreatePoolingParent()
	{
		var gameObject = new GameObject(POOLING_PARENT_NAME);

		var transform = gameObject.transform;
		transform.SetParent(base.transform);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		return gameObject;
	}

	protected override IList<IMapObjectRenderStep> InitSteps()
	{
		return new List<IMapObjectRenderStep>() 
		{
			new MarchViewStep(),
		};
	}

	private bool ShouldRender(MarchMapObject march)
	{
		return !march.MarchData.IsWaiting && 
			!march.MarchData.IsCreating && 
			!march.MarchData.IsCompleting;
	}

	protected override string GetPrefabName(IMapObject mapObject)
	{
		return MARCH_PREFAB_NAME;
	}
		
	protected override string GetBundleName(IMapObject mapObject)
	{
		return MARCH_PREFAB_BUNDLE;
	}

	protected override bool ShouldRender(IMapObject mapObject)
	{
		// Any object that is not a MarchMapObject makes this cast throw InvalidCastException.
		return ShouldRender((MarchMapObject)mapObject);
	}
}
