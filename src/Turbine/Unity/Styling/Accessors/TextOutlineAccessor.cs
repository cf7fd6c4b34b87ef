/*
 * Maps a Text's Outline component to a TextOutlineParameters value holding its effect distance and
 * colour. Setting a value replaces outlines: a new Outline is added when parameters are given, and
 * then the plain Outline components already attached are destroyed, so a null value just removes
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
  public class TextOutlineAccessor : IPropertyAccessor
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
      // GetComponent returns the first Outline found. With none attached, the value is null, which
      // SetValue also treats as removal.
      Outline outline = text.GetComponent<Outline>();

      if (outline == null)
      {
        return null;
      }

      return new TextOutlineParameters(outline.effectDistance, outline.effectColor);
    }

    public Type GetValueType(object source)
    {
      return typeof(TextOutlineParameters);
    }

    public void SetValue(object source, object value)
    {
      Text target = source as Text;
      var parameters = value as TextOutlineParameters;
      // The existing outlines are captured before the new one is added, so the loop below removes
      // only older components.
      var existingOutlines = target.GetComponents<Outline>();
      var newOutline = parameters == null ? null : target.gameObject.AddComponent<Outline>();
      if (newOutline != null)
      {
        newOutline.effectDistance = parameters.Distance;
        newOutline.effectColor = parameters.Color;
      }

      for (int i = 0; i < existingOutlines.Length; i++)
      {
        var outline = existingOutlines[i];
        if (outline == newOutline)
        {
          continue;
        }

        // Only exact Outline instances are removed, and components of derived types stay attached.
        if (outline.GetType() == typeof(Outline))
        {
          // Destroy is not allowed in the editor outside play mode, so DestroyImmediate is used
          // there.
          if (!Application.isPlaying && Application.isEditor)
          {
            UnityEngine.Object.DestroyImmediate(outline);
          }
          else
          {
            UnityEngine.Object.Destroy(outline);
          }
        }
      }
    }
  }
}
