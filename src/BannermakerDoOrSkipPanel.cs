/*
 * Panel that offers the bannermaker. The do command hides the panel and passes HighlightBanner to
 * Hide, which loads the screen highlight and puts a gold highlight on the UI object tagged
 * BannermakerButton. The skip command only hides. A missing tagged object, or one without a
 * RectTransform, is logged as an error and nothing is highlighted.
 */
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using UnityEngine;

public class BannermakerDoOrSkipPanel : GameClient.PanelView
{
	/// <summary>
	/// The tag is looked up at highlight time, and FindGameObjectWithTag only finds active objects.
	/// </summary>
	private static readonly string ButtonTagName = "BannermakerButton";

    private ICommand doCommand;
    private ICommand skipCommand;

    public ICommand DoCommand
    {
        get
        {
            if (doCommand == null)
            {
                doCommand = new RelayCommand(args =>
                                                 {
                                                     HighlightBannerAndHide();
                                                 });
            }

            return doCommand;
        }
    }

    public ICommand SkipCommand
    {
        get
        {
            if (skipCommand == null)
            {
                skipCommand = new RelayCommand(args =>
                                                   {
                                                       Hide();
                                                   });
            }

            return skipCommand;
        }
    }

    private void HighlightBannerAndHide()
    {
        Hide(true, HighlightBanner);
    }

    private void HighlightBanner()
    {
        // The highlight arrives through a deferred, so targeting happens in the callback.
        ScreenHighlight.GetOrCreateDeferred().Then(OnScreenHighlightLoaded);
    }

    private void OnScreenHighlightLoaded(ScreenHighlight highlight)
    {
        var obj = GameObject.FindGameObjectWithTag(ButtonTagName);
        if (obj == null)
        {
            Logger.Error("Attempted to highlight bannermaker button. It's not tagged with " + ButtonTagName + " or doesn't exist.");
            return;
        }

        // The as-cast yields null for a plain Transform, which the next check rejects.
        var objTransform = obj.transform as RectTransform;
        if (objTransform == null)
        {
            Logger.Error("Attempted to highlight bannermaker button. Tagged object is not a RectTransform.");
            return;
        }

        highlight.SetHighlightTarget(objTransform, ScreenHighlight.HighlightType.Gold, false);
    }
}
