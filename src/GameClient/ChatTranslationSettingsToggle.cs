/*
 * Shows and flips the translation setting for either kingdom or allegiance chat, chosen by
 * isKingdomChat. Toggle inverts the ChatModel flag, saves it to PlayerPrefs and updates the image,
 * and mouse down and up only switch to the pressed look. One of four sprites is picked from the on
 * and pressed states.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
	public class ChatTranslationSettingsToggle : MonoBehaviour 
	{
		[SerializeField]
		private bool isKingdomChat = true;
		
		[SerializeField]
		private Image targetImage;
		
		[SerializeField] private Sprite onSprite;
		[SerializeField] private Sprite onPressedSprite;
		[SerializeField] private Sprite offSprite;
		[SerializeField] private Sprite offPressedSprite;
		
		/// <summary>
		/// isOn copies the model value at Start and after each Toggle; changes made to the model
		/// elsewhere are not picked up.
		/// </summary>
		private bool isPressed;
		private bool isOn;
		
		private void Start()
		{
			ChatModel chatModel = ChatModel.Current;
			if(isKingdomChat)
			{
				isOn = chatModel.KingdomChatTranslationEnabled;
				UpdateGraphic(isOn);
			}
			else
			{
				isOn = chatModel.AllegianceChatTranslationEnabled;
				UpdateGraphic(isOn);
			}
		}

		/// <summary>
		/// Unity calls this for a mouse press on this object's collider; it changes only the look,
		/// not the setting.
		/// </summary>
		private void OnMouseDown()
		{
			isPressed = true;
			UpdateGraphic(isOn);
		}
		
		private void OnMouseUp()
		{
			isPressed = false;
			UpdateGraphic(isOn);
		}
		
		public void Toggle()
		{
			ChatModel chatModel = ChatModel.Current;
			
			if(isKingdomChat)
			{
				// The flag is flipped, saved under its preference key, and then read back so isOn
				// matches the model.
				chatModel.KingdomChatTranslationEnabled = !chatModel.KingdomChatTranslationEnabled;
				PlayerPrefsExtensions.SetBool(ChatModel.KingdomChatTranslationPref, chatModel.KingdomChatTranslationEnabled);
				isOn = chatModel.KingdomChatTranslationEnabled;
				UpdateGraphic(isOn);
			}
			else
			{
				chatModel.AllegianceChatTranslationEnabled = !chatModel.AllegianceChatTranslationEnabled;
				PlayerPrefsExtensions.SetBool(ChatModel.AllegianceChatTranslationPref, chatModel.AllegianceChatTranslationEnabled);
				isOn = chatModel.AllegianceChatTranslationEnabled;
				UpdateGraphic(isOn);
			}
		}
		
		/// <summary>
		/// Picks one of four sprites; for example, on and pressed gives onPressedSprite.
		/// </summary>
		private void UpdateGraphic(bool on)
		{
			if(on)
			{
				if(isPressed)
				{
					targetImage.sprite = onPressedSprite;
				}
				else
				{
					targetImage.sprite = onSprite;
				}
			}
			else
			{
				if(isPressed)
				{
					targetImage.sprite = offPressedSprite;
				}
				else
				{
					targetImage.sprite = offSprite;
				}
			}
		}
	}
}
