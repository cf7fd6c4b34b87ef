/*
 * Turns the child buttons of this object into a star rating. Tapping a button fills it and every
 * earlier one, then stores its one-based position as the app rating on the shared RateAppModel.
 * Buttons are collected and wired once in Awake, in hierarchy order. Each time the object is
 * enabled, the stars reset to initialFillStars filled ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Turbine;

namespace GameClient
{
	public class InternalRatingController : MonoBehaviour
	{
		#region Variables

		[SerializeField]
		private Color defaultColor = new Color(1f,1f,1f,0.5f);

		[SerializeField]
		private Sprite filledSprite;

		[SerializeField]
		private Sprite emptySprite;

		[SerializeField]
		private int initialFillStars;

		private RateAppModel model;
		private List<Button> buttons = new List<Button>();

		private Color colorFullAlpha = new Color(1f,1f,1f,1f);

		#endregion

		#region Private Methods

		private void Awake()
		{
			model = ServiceProvider.Current.GetRequiredService<RateAppModel>();

			int buttonIndex = 0;
			buttons = new List<Button>(GetComponentsInChildren<Button>());
			foreach(Button button in buttons)
			{
				// Copy the index so each lambda captures its own value; capturing buttonIndex
				// directly would give every listener the final count.
				int buttonValue = buttonIndex;
				button.onClick.AddListener(()=>
				{
					ButtonTapped(buttonValue);
				});

				buttonIndex++;
			}
		}

		private void OnEnable()
		{
			for(int i=0; i<buttons.Count; i++)
			{
				if(i < initialFillStars)
				{
					// fill the button
					buttons[i].image.sprite = filledSprite;
					buttons[i].image.color = defaultColor;
				}
				else
				{
					// set it to not filled
					buttons[i].image.sprite = emptySprite;
					buttons[i].image.color = colorFullAlpha;
				}
			}
		}

		private void ButtonTapped(int buttonIndex)
		{
			UpdateButtonAppearances(buttonIndex);
			// Example: tapping the third button (index 2) fills indices 0 to 2 and stores a rating
			// of 3.
			model.InternalAppRating = buttonIndex + 1;
		}

		private void UpdateButtonAppearances(int buttonIndex)
		{
			for(int i=0; i<buttons.Count; i++)
			{
				if(i > buttonIndex)
				{
					// set it to not filled
					buttons[i].image.sprite = emptySprite;
					buttons[i].image.color = colorFullAlpha;
				}
				else
				{
					// fill the button
					buttons[i].image.sprite = filledSprite;
					buttons[i].image.color = colorFullAlpha;
				}

			}
		}
	}
	#endregion
}
