/*
 * Finds and caches the Facebook social plugin for the view. On first access it scans the current
 * social manager's plugins and keeps the first FaceboookPlugin it finds.
 */
using UnityEngine;

public class FacebookPluginView : MonoBehaviour {

    private GameClient.FaceboookPlugin plugin;
    public GameClient.FaceboookPlugin Plugin
    {
        get
        {
            // If no Facebook plugin is registered, the cache stays null and the scan runs again on
            // the next access.
            if(plugin == null)
            {
                foreach (var inPlugin in GameClient.SocialManagerService.Current.Plugins)
                {
                    if (inPlugin is GameClient.FaceboookPlugin)
                    {
                        plugin = inPlugin as GameClient.FaceboookPlugin;
                        break;
                    }
                }
            }
            return plugin;
        }
    }
}
