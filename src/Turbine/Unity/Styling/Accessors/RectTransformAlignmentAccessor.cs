/*
 * Reads and writes a RectTransform's horizontal alignment as a HorizontalAlignment value, using
 * the x components of anchorMin, anchorMax and pivot. The constructor fetches three property
 * accessors from the given provider once, and GetValue and SetValue then go through them instead
 * of touching the RectTransform directly. Reading classifies the anchor pair. Writing sets the
 * anchors and the pivot together and keeps every y component.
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
  public class RectTransformAlignmentAccessor : IPropertyAccessor
  {
    /// <summary>
    /// Accessors for anchorMin, anchorMax and pivot, looked up by name on RectTransform in the
    /// constructor and reused on every call.
    /// </summary>
    private IPropertyAccessor anchorMinAccessor;
    private IPropertyAccessor anchorMaxAccessor;
    private IPropertyAccessor pivotAccessor;

    public RectTransformAlignmentAccessor(IAccessorProvider accessorProvider)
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
      return typeof(HorizontalAlignment);
    }

    public object GetValue(object source)
    {
      // A null or non-RectTransform source returns HorizontalAlignment.Undefined.
      if ((source as RectTransform) == null)
      {
        return HorizontalAlignment.Undefined;
      }

      Vector2 anchorMin = (Vector2)anchorMinAccessor.GetValue(source);
      Vector2 anchorMax = (Vector2)anchorMaxAccessor.GetValue(source);

      // The comparisons are exact, so only the pairs (0,0), (0.5,0.5), (1,1) and (0,1) map to a
      // value. For example, anchors at 0.25 and 0.75 fall through to Undefined.
      if (anchorMin.x == 0.0f && anchorMax.x == 0.0f)
      {
        return HorizontalAlignment.Left;
      }
      if (anchorMin.x == 0.5f && anchorMax.x == 0.5f)
      {
        return HorizontalAlignment.Center;
      }
      if (anchorMin.x == 1.0f && anchorMax.x == 1.0f)
      {
        return HorizontalAlignment.Right;
      }
      // The pivot is never consulted, so a Stretch written by SetValue reads back as Stretch
      // whatever the pivot later becomes.
      if (anchorMin.x == 0.0f && anchorMax.x == 1.0f)
      {
        return HorizontalAlignment.Stretch;
      }

      return HorizontalAlignment.Undefined;
    }

    public void SetValue(object source, object value)
    {
      if ((source as RectTransform) == null || !(value is HorizontalAlignment))
      {
        return;
      }

      HorizontalAlignment alignment = (HorizontalAlignment)value;
      // The current values are read first so that their y components can be written back
      // unchanged.
      Vector2 anchorMin = (Vector2)anchorMinAccessor.GetValue(source);
      Vector2 anchorMax = (Vector2)anchorMaxAccessor.GetValue(source);
      Vector2 pivot = (Vector2)pivotAccessor.GetValue(source);

      // Undefined, or any value without a case, writes nothing.
      switch (alignment)
      {
        case HorizontalAlignment.Left:
          {
            anchorMinAccessor.SetValue(source, new Vector2(0.0f, anchorMin.y));
            anchorMaxAccessor.SetValue(source, new Vector2(0.0f, anchorMax.y));
            pivotAccessor.SetValue(source, new Vector2(0.0f, pivot.y));
            break;
          }
        case HorizontalAlignment.Center:
          {
            anchorMinAccessor.SetValue(source, new Vector2(0.5f, anchorMin.y));
            anchorMaxAccessor.SetValue(source, new Vector2(0.5f, anchorMax.y));
            pivotAccessor.SetValue(source, new Vector2(0.5f, pivot.y));
            break;
          }
        case HorizontalAlignment.Right:
          {
            anchorMinAccessor.SetValue(source, new Vector2(1.0f, anchorMin.y));
            anchorMaxAccessor.SetValue(source, new Vector2(1.0f, anchorMax.y));
            pivotAccessor.SetValue(source, new Vector2(1.0f, pivot.y));
            break;
          }
        // Stretch spans the full width with a centred pivot, and GetValue later recognises it from
        // the anchors alone.
        case HorizontalAlignment.Stretch:
          {
            anchorMinAccessor.SetValue(source, new Vector2(0.0f, anchorMin.y));
            anchorMaxAccessor.SetValue(source, new Vector2(1.0f, anchorMax.y));
            pivotAccessor.SetValue(source, new Vector2(0.5f, pivot.y));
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
