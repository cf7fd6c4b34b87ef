/*
 * Writes the current fade directly into a float shader property, which defaults to "_Alpha" when
 * the component is reset.
 */
using UnityEngine;

namespace GameClient.Map
{
  public class FloatFader : MaterialPropertyFader
  {
    public void Reset()
    {
      PropertyName = "_Alpha";
    }

    protected override void UpdateMaterialProperty(MaterialPropertyBlock propertyBlock, FadeEventArgs eventArgs)
    {
      propertyBlock.SetFloat(PropertyID, eventArgs.CurrentFade);
    }
  }
}
