/*
 * Groups the styling system's services as read-only properties: options, accessor provider,
 * element type resolver, sheet manager, sheet parser, updater, asset reference resolver,
 * definition parser and profiler.
 */
using Turbine.Diagnostics;
using Turbine.Reflection;

namespace Turbine.Unity.Styling
{
  public interface IStyleSystem
  {
    StyleSystemOptions Options { get; }
    IAccessorProvider AccessorProvider { get; }
    IStyleElementTypeResolver StyleElementTypeResolver { get; }
    IStyleSheetManager StyleSheetManager { get; }
    IStyleSheetParser StyleSheetParser { get; }
    IStyleUpdater StyleUpdater { get; }
    IStyleSheetAssetReferenceResolver StyleSheetAssetReferenceResolver { get; }
    IStyleDefinitionParser StyleDefinitionParser { get; }
    IProfiler Profiler { get; }
  }
}
