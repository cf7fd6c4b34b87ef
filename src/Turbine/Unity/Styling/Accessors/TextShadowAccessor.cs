/*
 * Maps a Text's Shadow component to a TextShadowParameters value holding its effect distance and
 * colour. Setting a value replaces shadows: a new Shadow is added when parameters are given, and
 * then the plain Shadow components already attached are destroyed, so a null value just removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.ComponentModel;
using Turbine.Reflection;

using UnityEngine;
using UnityEngine.UI;

namespace Turbine.Unity.Styling.Accessors
{
  using Text = UnityEngine.UI.Text;
  public class TextShadowAccessor : IPropertyAccessor
  {
    public IEnumerable<Attribute> GetAttributes(object source)
    {
      return Enumerable.Empty<Attribute>();
    }

    public bool CanGetValue(object source)
    {
      return source == null || source is Text;
    }

    public bool CanSetValue(object source)
    {
      return source == null || source is Text;
    }

    public IChangeToken CreateChangeToken(object source)
    {
      return ChangeToken.Never;
    }

    public object GetValue(object source)
    {
      Text text = source as Text;
      // Outline derives from Shadow in UnityEngine.UI, so this can return an Outline when one is
      // found before any plain Shadow.
      Shadow shadow = text.GetComponent<Shadow>();

      if (shadow == null)
      {
        return null;
      }

      return new TextShadowParameters(shadow.effectDistance, shadow.effectColor);
    }

    public Type GetValueType(object source)
    {
      return typeof(TextShadowParameters);
    }

    public void SetValue(object source, object value)
    {
      Text target = source as Text;
      var parameters = value as TextShadowParameters;
      // The existing shadows are captured before the new one is added, so the loop below removes
      // only older components.
      var existingShadows = target.GetComponents<Shadow>();
      var newShadow = parameters == null ? null : target.gameObject.AddComponent<Shadow>();
      if (newShadow != null)
      {
        newShadow.effectDistance = parameters.Distance;
        newShadow.effectColor = parameters.Color;
      }

      for (int i = 0; i < existingShadows.Length; i++)
      {
        var shadow = existingShadows[i];
        if (shadow == newShadow)
        {
          continue;
        }

        // This exact-type check leaves Outline components attached, even though
        // GetComponents<Shadow> also returns them.
        if (shadow.GetType() == typeof(Shadow))
        {
          // Destroy is not allowed in the editor outside play mode, so DestroyImmediate is used
          // there.
          if (!Application.isPlaying && Application.isEditor)
          {
            UnityEngine.Object.DestroyImmediate(shadow);
          }
          else
          {
            UnityEngine.Object.Destroy(shadow);
          }
        }
      }
    }
  }
}
