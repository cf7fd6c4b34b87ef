/*
 * A static constructor builds a binding system and a Unity binding system and publishes each
 * through its static locator, using accessor providers for UI, JSON, dictionaries and plain
 * reflection.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Simple script to initialize the BindingSystem and the UnityBindingSystem.
/// </summary>
public class TelrozaTestBindingInitializer : MonoBehaviour
{
	/// <summary>
	/// A static constructor runs once, before the type is first used, so both locators are replaced
	/// once and not on every instance.
	/// </summary>
	static TelrozaTestBindingInitializer()
	{
		// The same ReflectionAccessorProvider instance is wrapped by the UI provider and also
		// listed on its own as the last entry.
		var accProvider = 
			new global::Turbine.Reflection.AccessorProviderList()
			{
				new global::Turbine.Unity.UI.Bindings.UnityUIAccessorProvider(global::Turbine.Reflection.ReflectionAccessorProvider.Instance),
				global::Turbine.Json.JsonAccessorProvider.Instance,
				new global::Turbine.Reflection.ReflectionDictionaryAccessorProvider(),
				global::Turbine.Reflection.ReflectionAccessorProvider.Instance
			};

		// Only the accessor list and the default path parser are supplied, and every optional
		// collaborator is left null.
		var bindingSys = new global::Turbine.Bindings.BindingSystem(
			accProvider, 
			global::Turbine.Bindings.BindingPathParser.Default,
			null, //formatter
			null, //debugger
			null, //defaultCultureInfo
			null //profiler
		);
		
		global::Turbine.Bindings.BindingSystem.Locator = () => bindingSys;
		
		
		// The style-class target provider is listed ahead of the general component target
		// provider.
		var componentBindingProviders = new global::Turbine.Unity.Bindings.ComponentBindingTargetProviderList()
		{
			new global::Turbine.Unity.Styling.BindingSupport.StyleClassComponentBindingTargetProvider(),
			new global::Turbine.Unity.Bindings.ComponentBindingTargetProvider()
		};
		
		// The second argument is passed as null.
		var cBindingSys = new global::Turbine.Unity.Bindings.UnityBindingSystem(componentBindingProviders, null);
		global::Turbine.Unity.Bindings.UnityBindingSystem.Locator = () => cBindingSys;
		
	}
}
