/*
 * Keeps LocalizedText equal to the localized text of UnlocalizedKey, refreshing it whenever the
 * key changes. On each enable it waits for the end of the frame and then takes the key from
 * SourceText's current text when SourceText is set, or otherwise re-localizes the key it already
 * has.
 */
using System.Collections;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationKeyToTextConversion : NotificationMonoBehaviour
{
    public Text SourceText;

	private string unlocalizedKey;
	public string UnlocalizedKey
	{
		get { return unlocalizedKey; }
		set
		{
            // The text is refreshed only when SetProperty reports a change, so assigning the same
            // key does nothing.
            if (SetProperty(ref unlocalizedKey, value, "UnlocalizedKey"))
            {
                UpdateLocalizedText();
            }            
		}
	}

    private void OnEnable()
    {
        StartCoroutine(DelayedTextUpdate());
    }

    IEnumerator DelayedTextUpdate()
    {
        // Waiting until the end of the frame reads SourceText after this frame's updates have set
        // it.
        yield return new WaitForEndOfFrame();
        if (SourceText != null)
        {
            UnlocalizedKey = SourceText.text;
        }
        else
        {
            // Without a source text the key cannot change, so the lookup runs directly to pick up
            // the current locale.
            UpdateLocalizedText();
        }
    }

    void UpdateLocalizedText()
    {
        LocalizedText = GameClient.LocalizationService.Current.Get(UnlocalizedKey);
    }

    private string localizedText;
	public string LocalizedText
	{
		get { return localizedText; }
		set
		{
			SetProperty(ref localizedText, value, "LocalizedText");
		}
	}
}
