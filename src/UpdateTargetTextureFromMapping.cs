/*
 * Puts a camera render texture, looked up by lookupName, on every material of this object's
 * Renderer. If the texture is not mapped yet at Awake, the component subscribes to TextureMapped.
 * It applies the texture on the first matching name and then unsubscribes.
 */
using System;
using GameClient;
using Turbine;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class UpdateTargetTextureFromMapping : MonoBehaviour {

	[SerializeField]
	private string lookupName = string.Empty;

	private CameraTargetTextureLookupService lookupService;
	
	private void Awake()
	{
		lookupService = ServiceProvider.Current.GetRequiredService<CameraTargetTextureLookupService>();

		Texture textureToAssign = null;
		textureToAssign = lookupService.GetTexture(lookupName);

		if(null == textureToAssign){
			lookupService.TextureMapped += OnTextureMapped;
		}
		else{
			UpdateTexture(textureToAssign);
		}
	}

	private void OnTextureMapped(string name){
		// Names are compared without regard to case.
		if(name.Equals(lookupName, StringComparison.OrdinalIgnoreCase))
		{
			UpdateTexture(lookupService.GetTexture(lookupName));
			lookupService.TextureMapped -= OnTextureMapped;
		}
	}

	private void OnDestroy()
	{
		if(null != lookupService){
			lookupService.TextureMapped -= OnTextureMapped;
		}
	}

	private void UpdateTexture( Texture texture )
	{
		Renderer rendererToUpdate = GetComponent<Renderer>();

		//Loop through all materials since we don't know which index this is expecting to be on
		foreach(Material material in rendererToUpdate.materials){
			// Renderer.materials returns per-renderer material instances, so other objects sharing
			// these materials are not changed.
			material.mainTexture = texture;
		}
	}
}
