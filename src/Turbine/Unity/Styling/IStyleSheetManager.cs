/*
 * Returns the style sheet for a given TextAsset.
 */
using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface IStyleSheetManager
  {
    IStyleSheet GetStyleSheet(TextAsset textAsset);
  }
}
