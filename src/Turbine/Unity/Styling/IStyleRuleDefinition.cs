/*
 * One property setting in a rule: an enable flag, target type, name, raw text and parsed value,
 * plus Apply and Clear on a component.
 */
using System;
using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface IStyleRuleDefinition
  {
    bool IsEnabled { get; set; }
    Type TargetType { get; }
    string PropertyName { get; }
    string RawValue { get; set; }
    object Value { get; set; }

    void Apply(Component component, Func<bool> shouldApplyCheck = null);
    void Clear(Component component);
  }
}
