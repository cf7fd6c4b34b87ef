/*
 * Tests whether a component matches, with an optional context object passed through to element
 * matching.
 */
using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface ISelectorBase
  {
    bool IsMatch(Component component, object context = null);
  }
}
