/*
 * A style rule made of its selector, the type it targets and its property definitions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface IStyleRule
  {
    ISelectorBase SelectorBase { get; }
    Type TargetType { get; }
    IList<IStyleRuleDefinition> Definitions { get; }
  }
}
