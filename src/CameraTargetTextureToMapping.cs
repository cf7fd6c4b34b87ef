/*
 * In Awake, registers the attached camera's target texture with the lookup service under the
 * serialized lookupName; the attribute ensures a Camera component is present.
 */
using UnityEngine;
using Turbine;

[RequireComponent(typeof(Camera))]
public class CameraTargetTextureToMapping : MonoBehaviour
{
	[SerializeField]
	private string lookupName = string.Empty;

	void Awake()
	{
		Texture renderTexture = GetComponent<Camera>().targetTexture;
		var service = ServiceProvider.Current.GetRequiredService<CameraTargetTextureLookupService>();
		service.MapTexture (lookupName, renderTexture);
	}
}
