/*
 * Darkens every child Image by replacing the HSV value (brightness) of its color while keeping hue
 * and saturation. Awake records each image's original brightness by index. UpdateValue runs on
 * enable and whenever IsDarkened changes, and writes back either darkenAmount or the saved
 * brightness.
 */
using UnityEngine;
using Turbine.Unity;
using System.Collections.Generic;
using UnityEngine.UI;

namespace GameClient
{
	/// <summary>
	///  Extending this class allows you to darken all the images from its transform down.
	/// </summary>
	public class DarkenImage : NotificationMonoBehaviour
	{
		[Tooltip("A value between 0 and 1")]
		[SerializeField]
		protected float darkenAmount;
		protected bool isDarkened;
		private Image[] images;
		private List<float> originalValue;

		public bool IsDarkened
		{
			get
			{
				return isDarkened;
			}

			set
			{
				if (this.SetProperty(ref isDarkened, value, () => IsDarkened))
				{
					UpdateValue ();
				}
			}
		}

		// Use this for initialization
		void Awake()
		{
			// Collected once, so originalValue indices stay aligned with this array and images
			// added later are not touched.
			images = this.gameObject.GetComponentsInChildren<Image> ();

			// Save values
			originalValue = new List<float>();
			for (int i = 0; i < images.Length; i++) {
				float h, s, v;
				Color.RGBToHSV(images[i].color, out h, out s, out v);
				originalValue.Add(v);
			}
		}

		void OnEnable()
		{
			UpdateValue ();
		}

		protected void UpdateValue()
		{
			for (int i = 0; i < images.Length; i++) 
			{
				float h, s, v;
				Color.RGBToHSV(images[i].color, out h, out s, out v);
				// darkenAmount is an absolute brightness, not a factor: with 0.3, every darkened
				// image gets V = 0.3 whatever its original brightness.
				v = isDarkened ? darkenAmount : originalValue[i];
				images[i].color = Color.HSVToRGB(h, s, v);
			}
		}
	}
}
