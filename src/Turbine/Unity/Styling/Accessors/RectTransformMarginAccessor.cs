/*
 * Exposes a RectTransform's offsets as a Thickness margin. Left and Bottom come from offsetMin,
 * while Right and Top come from offsetMax with their signs flipped, so positive margins move each
 * edge inward from its anchor.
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
  public class RectTransformMarginAccessor : IPropertyAccessor
  {
    private IPropertyAccessor offsetMinAccessor;
    private IPropertyAccessor offsetMaxAccessor;

    public RectTransformMarginAccessor(IAccessorProvider accessorProvider)
    {
      Type type = typeof(RectTransform);
      offsetMinAccessor = accessorProvider.GetPropertyAccessorByType(type, "offsetMin", BindingFlags.Public | BindingFlags.Instance);
      offsetMaxAccessor = accessorProvider.GetPropertyAccessorByType(type, "offsetMax", BindingFlags.Public | BindingFlags.Instance);
    }

    public IEnumerable<Attribute> GetAttributes(object source)
    {
      return Enumerable.Empty<Attribute>();
    }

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
      return typeof(Thickness);
    }

    public object GetValue(object source)
    {
      // A null or non-RectTransform source reads as Thickness.Empty instead of failing.
      if ((source as RectTransform) == null)
      {
        return Thickness.Empty;
      }

      Vector2 offsetMin = (Vector2)offsetMinAccessor.GetValue(source);
      Vector2 offsetMax = (Vector2)offsetMaxAccessor.GetValue(source);
      // Worked example: offsetMin (10, 20) and offsetMax (-30, -40) give Left 10, Top 40, Right 30
      // and Bottom 20, since the Thickness arguments are in Left, Top, Right, Bottom order.
      return new Thickness(offsetMin.x, -offsetMax.y, -offsetMax.x, offsetMin.y);
    }

    public void SetValue(object source, object value)
    {
      if ((source as RectTransform) == null || !(value is Thickness))
      {
        return;
      }

      // This reverses GetValue's mapping, so writing a Thickness and reading it back returns the
      // same four values.
      Thickness thickness = (Thickness)value;
      offsetMinAccessor.SetValue(source, new Vector2(thickness.Left, thickness.Bottom));
      offsetMaxAccessor.SetValue(source, new Vector2(-thickness.Right, -thickness.Top));
    }

    public IChangeToken CreateChangeToken(object source)
    {
      return ChangeToken.Never;
    }
  }
}
