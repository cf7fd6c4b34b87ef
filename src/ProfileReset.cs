/*
 * Unity UI handlers that reset or recreate the local profile, tinting an image red or blue to show
 * which one ran.
 */
using System;
using UnityEngine;
using UnityEngine.UI;



using ServiceProvider = Turbine.ServiceProvider;
using ServiceProviderExtensions = Turbine.ServiceProviderExtensions;
using IRsaKeyProvider = Turbine.Security.Cryptography.IRsaKeyProvider;

public class ProfileReset : MonoBehaviour {

	[SerializeField]
	private Image image;

	public void ExecuteProfileReset()
	{
		image.color = Color.red;
		var keyProvider = ServiceProviderExtensions.GetRequiredService<IRsaKeyProvider>(ServiceProvider.Current);
		keyProvider.DeleteKey("GoTConquest");
		PlayerPrefs.DeleteKey("profile");
	}

	public void ExecuteNewProfile()
	{
		image.color = Color.blue;
		if(!PlayerPrefs.HasKey("profile"))
		{
			PlayerPrefs.SetString("profile", "new_profile");
		}
		
		// The "profile" pref holds a key name, and a fresh GUID is stored under that name
		// ("new_profile" when just created), replacing any earlier GUID on each call.
		PlayerPrefs.SetString(PlayerPrefs.GetString("profile"), Guid.NewGuid().ToString());
	}

}
