/*
 * Extends matching with the ordered list of selector elements and an integer specificity.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface ISelector : ISelectorBase
  {
    IList<ISelectorElement> Elements { get; }
    int Specificity { get; }
  }
}
