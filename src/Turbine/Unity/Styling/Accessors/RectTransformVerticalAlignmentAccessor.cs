/*
 * Reads and writes a RectTransform's vertical alignment as a VerticalAlignment value, using the y
 * components of anchorMin, anchorMax and pivot. The constructor resolves the three property
 * accessors once through the given provider, and both directions use them. Reading classifies the
 * anchor pair. Writing sets the anchors and the pivot together while keeping every x component, so
 * it can be combined with the horizontal accessor on the same RectTransform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Turbine.ComponentModel;
using Turbine.Reflection;

using UnityEngine;

namespace Turbine.Unity.Styling.Accessors
{
  public class RectTransformVerticalAlignmentAccessor : IPropertyAccessor
  {
    /// <summary>
    /// Accessors for anchorMin, anchorMax and pivot, looked up by name on RectTransform in the
    /// constructor and reused on every call.
    /// </summary>
    private IPropertyAccessor anchorMinAccessor;
    private IPropertyAccessor anchorMaxAccessor;
    private IPropertyAccessor pivotAccessor;

    public RectTransformVerticalAlignmentAccessor(IAccessorProvider accessorProvider)
    {
      Type type = typeof(RectTransform);
      anchorMinAccessor = accessorProvider.GetPropertyAccessorByType(type, "anchorMin", BindingFlags.Public | BindingFlags.Instance);
      anchorMaxAccessor = accessorProvider.GetPropertyAccessorByType(type, "anchorMax", BindingFlags.Public | BindingFlags.Instance);
      pivotAccessor = accessorProvider.GetPropertyAccessorByType(type, "pivot", BindingFlags.Public | BindingFlags.Instance);
    }

    public IEnumerable<Attribute> GetAttributes(object source)
    {
      return Enumerable.Empty<Attribute>();
    }

    /// <summary>
    /// Null counts as readable, and GetValue then answers Undefined.
    /// </summary>
    public bool CanGetValue(object source)
    {
      return source == null || source is RectTransform;
    }

    public bool CanSetValue(object source)
    {
      return source == null || source is RectTransform;
    }

    public Type GetValueType(object source)
    {
      return typeof(VerticalAlignment);
    }

    public object GetValue(object source)
    {
      // A null or non-RectTransform source returns VerticalAlignment.Undefined.
      if ((source as RectTransform) == null)
      {
        return VerticalAlignment.Undefined;
      }

      Vector2 anchorMin = (Vector2)anchorMinAccessor.GetValue(source);
      Vector2 anchorMax = (Vector2)anchorMaxAccessor.GetValue(source);

      // Unity's y axis points up, so 0 is Bottom and 1 is Top. The comparisons are exact, so
      // anchors at 0.25 and 0.75 give Undefined.
      if (anchorMin.y == 0.0f && anchorMax.y == 0.0f)
      {
        return VerticalAlignment.Bottom;
      }
      if (anchorMin.y == 0.5f && anchorMax.y == 0.5f)
      {
        return VerticalAlignment.Middle;
      }
      if (anchorMin.y == 1.0f && anchorMax.y == 1.0f)
      {
        return VerticalAlignment.Top;
      }
      // The pivot is never consulted, so a Stretch written by SetValue reads back as Stretch
      // whatever the pivot later becomes.
      if (anchorMin.y == 0.0f && anchorMax.y == 1.0f)
      {
        return VerticalAlignment.Stretch;
      }

      return VerticalAlignment.Undefined;
    }

    public void SetValue(object source, object value)
    {
      if ((source as RectTransform) == null || !(value is VerticalAlignment))
      {
        return;
      }

      VerticalAlignment alignment = (VerticalAlignment)value;
      // The current values are read first so that their x components can be written back
      // unchanged.
      Vector2 anchorMin = (Vector2)anchorMinAccessor.GetValue(source);
      Vector2 anchorMax = (Vector2)anchorMaxAccessor.GetValue(source);
      Vector2 pivot = (Vector2)pivotAccessor.GetValue(source);

      // Undefined, or any value without a case, writes nothing.
      switch (alignment)
      {
        case VerticalAlignment.Bottom:
          {
            anchorMinAccessor.SetValue(source, new Vector2(anchorMin.x, 0.0f));
            anchorMaxAccessor.SetValue(source, new Vector2(anchorMax.x, 0.0f));
            pivotAccessor.SetValue(source, new Vector2(pivot.x, 0.0f));
            break;
          }
        case VerticalAlignment.Middle:
          {
            anchorMinAccessor.SetValue(source, new Vector2(anchorMin.x, 0.5f));
            anchorMaxAccessor.SetValue(source, new Vector2(anchorMax.x, 0.5f));
            pivotAccessor.SetValue(source, new Vector2(pivot.x, 0.5f));
            break;
          }
        case VerticalAlignment.Top:
          {
            anchorMinAccessor.SetValue(source, new Vector2(anchorMin.x, 1.0f));
            anchorMaxAccessor.SetValue(source, new Vector2(anchorMax.x, 1.0f));
            pivotAccessor.SetValue(source, new Vector2(pivot.x, 1.0f));
            break;
          }
        // Stretch spans the full height with a centred pivot, and GetValue recognises it from the
        // anchors alone.
        case VerticalAlignment.Stretch:
          {
            anchorMinAccessor.SetValue(source, new Vector2(anchorMin.x, 0.0f));
            anchorMaxAccessor.SetValue(source, new Vector2(anchorMax.x, 1.0f));
            pivotAccessor.SetValue(source, new Vector2(pivot.x, 0.5f));
            break;
          }
      }
    }

    /// <summary>
    /// The returned token never signals, so listeners are not told when the anchors change.
    /// </summary>
    public IChangeToken CreateChangeToken(object source)
    {
      return ChangeToken.Never;
    }
  }
}
