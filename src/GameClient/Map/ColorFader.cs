/*
 * Fades a material color property by replacing only its alpha with the current fade value. The RGB
 * comes from the renderer's shared material and is read once at Init.
 */
using UnityEngine;

namespace GameClient.Map
{
  public class ColorFader : MaterialPropertyFader
  {
    private Color colorToFade;

    protected override void Init()
    {
      base.Init();
      InitMaterialColors();
    }

    protected override void UpdateMaterialProperty(MaterialPropertyBlock propertyBlock, FadeEventArgs eventArgs)
    {
      colorToFade.a = eventArgs.CurrentFade;
      propertyBlock.SetColor(PropertyID, colorToFade);
    }

    private void InitMaterialColors()
    {
      InitMaterialColors(ObjectRenderer.sharedMaterial);
    }

    private void InitMaterialColors(Material material)
    {
      // Without a shared material, colorToFade keeps its default of all zeros.
      if (null == material)
      { return; }

      colorToFade = material.GetColor(PropertyID);
    }
  }
}
