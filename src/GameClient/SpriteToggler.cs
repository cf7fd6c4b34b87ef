#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace GameClient
{
	/// <summary>
	/// Used to toggle sprites between 2
	/// could be modified to accept a list to toggle more sprites in and out
	/// </summary>
	public class SpriteToggler : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Image targetImage;

		[SerializeField]
		private Sprite onSprite;

		[SerializeField]
		private Sprite offSprite;

		[SerializeField]
		private bool isOn = true;

		#endregion

		#region Unity Methods

		private void Start()
		{
			// This falls back to an Image on the same object when none is assigned.
			if (targetImage == null)
			{
				targetImage = GetComponent<Image>();
			}

			if (isOn)
			{
				targetImage.sprite = onSprite;
			}
			else
			{
				targetImage.sprite = offSprite;
			}
		}

		#endregion

		#region Public methods

		public void Toggle()
		{
			if (isOn)
			{
				isOn = false;
				targetImage.sprite = offSprite;
			}
			else
			{
				isOn = true;
				targetImage.sprite = onSprite;
			}
		}

		#endregion
	}
}
