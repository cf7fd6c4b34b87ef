/*
 * Bundles the services for parsing and applying style sheets into one immutable object: accessor
 * provider, updater, sheet manager, element type resolver, parsers, asset reference resolver and
 * profiler. It also provides a process-wide lookup through the replaceable Locator delegate, whose
 * default returns the static Reflection instance. Reflection layers Unity-specific accessors over
 * the reflection accessor provider, with a no-op updater and default parsers and resolvers.
 */
using System;
using Turbine.Diagnostics;
using static Turbine.Guard;
using Turbine.Reflection;
using Turbine.Unity.Styling.Accessors;

namespace Turbine.Unity.Styling
{
	/// <summary>Contains the core infrastructure instances required to parse and manage <see cref="IStyleSheet"/>.</summary>
	public class StyleSystem : IStyleSystem
	{
		public StyleSystem(
			StyleSystemOptions options,
			IAccessorProvider accessorProvider,
			IStyleUpdater styleUpdater,
			IStyleSheetManager styleSheetManager,
			IStyleElementTypeResolver styleElementTypeResolver,
			IStyleSheetParser styleSheetParser,
			IStyleDefinitionParser styleDefinitionParser,
			IStyleSheetAssetReferenceResolver styleSheetAssetReferenceResolver = null,
			IProfiler profiler = null)
		{
			// Only the asset reference resolver and the profiler are optional.
			Argument.IsNotNull(options, nameof(options));
			Argument.IsNotNull(accessorProvider, nameof(accessorProvider));
			Argument.IsNotNull(styleUpdater, nameof(styleUpdater));
			Argument.IsNotNull(styleSheetManager, nameof(styleSheetManager));
			Argument.IsNotNull(styleElementTypeResolver, nameof(styleElementTypeResolver));
			Argument.IsNotNull(styleSheetParser, nameof(styleSheetParser));
			Argument.IsNotNull(styleDefinitionParser, nameof(styleDefinitionParser));

			Options = options;
			AccessorProvider = accessorProvider;
			StyleUpdater = styleUpdater;
			StyleSheetManager = styleSheetManager;
			StyleElementTypeResolver = styleElementTypeResolver;
			StyleSheetParser = styleSheetParser;
			StyleDefinitionParser = styleDefinitionParser;
			// A missing asset resolver is replaced by a null-object instance, but Profiler may
			// stay null, so consumers must check it.
			StyleSheetAssetReferenceResolver = styleSheetAssetReferenceResolver ?? NullStyleSheetAssetReferenceResolver.Instance;
			Profiler = profiler;
		}

		public StyleSystemOptions Options { get; }

		public IAccessorProvider AccessorProvider { get; }

		public IStyleElementTypeResolver StyleElementTypeResolver { get; }

		public IStyleSheetManager StyleSheetManager { get; }

		public IStyleSheetParser StyleSheetParser { get; }

		public IStyleUpdater StyleUpdater { get; }

		public IStyleSheetAssetReferenceResolver StyleSheetAssetReferenceResolver { get; }

		public IStyleDefinitionParser StyleDefinitionParser { get; }

		public IProfiler Profiler { get; }

		/// <summary>Gets or sets the current style system.</summary>
		public static IStyleSystem Current => Locator?.Invoke();

		public static IAccessorProvider CreateUnityStylingAccessorProvider(IAccessorProvider baseAccessorProvider)
		{
			// The base provider is used three times: as the source for both wrappers, whose
			// property enumeration delegates to it, and as the final list entry.
			var newProvider = new AccessorProviderList();

			// Add our custom reflection accessors first.
			// This way, they can still take happen when object reference is still IComponent,
			// but we still allow ReflectionAccessors to take care of the rest.

			newProvider.Add(new FontAccessorProvider(baseAccessorProvider));
			newProvider.Add(new UnityStyleAccessorProvider(baseAccessorProvider));
			newProvider.Add(baseAccessorProvider);

			return newProvider;
		}

		/// <summary>
		/// Building this field reads UnityComponentStyleElementTypeResolver.Default, which triggers
		/// that class's static constructor. So first use of StyleSystem scans all loaded
		/// assemblies.
		/// </summary>
		public static readonly IStyleSystem Reflection = new StyleSystem(
			StyleSystemOptions.Default,
			StyleSystem.CreateUnityStylingAccessorProvider(Turbine.Reflection.ReflectionAccessorProvider.Instance),
			NoopStyleUpdater.Default,
			Turbine.Unity.Styling.StyleSheetManager.Default,
			UnityComponentStyleElementTypeResolver.Default,
			Turbine.Unity.Styling.StyleSheetParser.Default,
			Turbine.Unity.Styling.StyleDefinitionParser.Default);

		/// <summary>
		/// The lambda reads Reflection when invoked, not when created, so static field order does
		/// not matter here.
		/// </summary>
		public static Func<IStyleSystem> DefaultLocator { get; } = () => StyleSystem.Reflection;

		/// <summary>
		/// Setting this to null makes Current return null; assigning DefaultLocator restores the
		/// built-in instance.
		/// </summary>
		public static Func<IStyleSystem> Locator { get; set; } = StyleSystem.DefaultLocator;
	}
}
