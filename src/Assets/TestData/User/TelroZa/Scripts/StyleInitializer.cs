/*
 * Builds a style system from default parsers, sheet manager, coroutine updater and an asset-bundle
 * resource resolver, with no profiler. It publishes that system through the static
 * StyleSystem.Locator before the base start-up runs. When this object is destroyed, the locator
 * goes back to the default.
 */
using System;
using Turbine.Bindings;
using UnityEngine;
using Turbine.Unity;
using Turbine.Unity.Styling;
using Turbine.Reflection;
using Turbine.Unity.TypeConverters;

namespace Assets.TestData.User.TelroZa.Scripts
{
	public class StyleInitializer : global::Turbine.TestData.Shared.BaseStaticInitializer
	{
		public Canvas canvas;
		
		public override void Start ()
		{
			MonoBehaviourHost.Initialize();
			
			UnityTypeConverters.RegisterTypeConverters();
			
			var styleSys = new StyleSystem(
				StyleSystemOptions.Default,
				StyleSystem.CreateUnityStylingAccessorProvider(ReflectionAccessorProvider.Instance),
				CoroutineStyleUpdater.Default,
				StyleSheetManager.Default,
				UnityComponentStyleElementTypeResolver.Default,
				StyleSheetParser.Default,
				StyleDefinitionParser.Default,
				new global::Turbine.Unity.Styling.Resources.AssetBundleManagerAssetReferenceResolver(),
				null //profiler
			);
			
			// The locator is set before base.Start so anything resolved through it during the base
			// start-up sees this instance.
			StyleSystem.Locator = () => styleSys;
			
			base.Start ();
		}
		
		
		public void OnDestroy()
		{
			// Resets the static locator so the style system built in Start is no longer handed out
			// after this object is gone.
			StyleSystem.Locator = StyleSystem.DefaultLocator;
		}

		protected override void OnInitialized (object sender, EventArgs args)
		{
			base.OnInitialized (sender, args);
		}
	}
}
