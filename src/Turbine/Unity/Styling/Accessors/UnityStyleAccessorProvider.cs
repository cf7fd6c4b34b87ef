/*
 * Wraps a CustomAccessorProvider holding five style-only properties: margin, align and
 * vertical-align on RectTransform, and text-shadow and text-outline on Text. Every lookup is
 * forwarded to it. The RectTransform accessors receive the base provider so they can reach the
 * real anchor, pivot and offset properties. A property lookup on an instance that finds nothing is
 * retried by the instance's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Turbine.Reflection;

using UnityEngine;
using UnityEngine.UI;

namespace Turbine.Unity.Styling.Accessors
{
  using Text = UnityEngine.UI.Text;
  public class UnityStyleAccessorProvider : IAccessorProvider
  {
    /// <summary>
    /// Holds the registrations made in the constructor, and every public method delegates to it.
    /// </summary>
    private CustomAccessorProvider customAccessorProvider = new CustomAccessorProvider();

    public UnityStyleAccessorProvider(IAccessorProvider baseAccessorProvider)
    {
      customAccessorProvider.RegisterPropertyAccessor(typeof(RectTransform), "margin", BindingFlags.Public | BindingFlags.Instance, new RectTransformMarginAccessor(baseAccessorProvider));
      customAccessorProvider.RegisterPropertyAccessor(typeof(RectTransform), "align", BindingFlags.Public | BindingFlags.Instance, new RectTransformAlignmentAccessor(baseAccessorProvider));
      customAccessorProvider.RegisterPropertyAccessor(typeof(RectTransform), "vertical-align", BindingFlags.Public | BindingFlags.Instance, new RectTransformVerticalAlignmentAccessor(baseAccessorProvider));
      customAccessorProvider.RegisterPropertyAccessor(typeof(Text), "text-shadow", BindingFlags.Public | BindingFlags.Instance, new TextShadowAccessor());
      customAccessorProvider.RegisterPropertyAccessor(typeof(Text), "text-outline", BindingFlags.Public | BindingFlags.Instance, new TextOutlineAccessor());
    }

    public IElementAccessor GetElementAccessor(object instance)
    {
      return customAccessorProvider.GetElementAccessor(instance);
    }

    public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
    {
      IPropertyAccessor result = customAccessorProvider.GetPropertyAccessor(instance, propertyName, flags);

      // When the instance lookup finds no match, a null instance cannot supply a type, so null is
      // returned. Otherwise the lookup is retried by the runtime type, which also goes to the
      // custom provider.
      if (result == null)
      {
        if (instance == null)
        {
          return null;
        }

        result = GetPropertyAccessorByType(instance.GetType(), propertyName, flags);
      }

      return result;
    }

    public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
    {
      return customAccessorProvider.GetPropertyAccessorByType(instanceType, propertyName, flags);
    }

    public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
    {
      return customAccessorProvider.GetProperties(instance, flags);
    }

    public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
    {
      return customAccessorProvider.GetPropertiesByType(instanceType, flags);
    }
  }
}
