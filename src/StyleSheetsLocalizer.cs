/*
 * On Awake, requests the style sheet for the current locale from the cache service and, once that
 * promise resolves, appends the returned text asset to the sibling StyleSheets component's asset
 * list.
 */
using GameClient;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Styling;
using UnityEngine;

[RequireComponent(typeof(StyleSheets))]
public class StyleSheetsLocalizer : MonoBehaviour
{
    StyleSheets styleSheets;

    void Awake()
    {
        styleSheets = GetComponent<StyleSheets>();

        StyleSheetLocalizerCacheService.Current.LoadStyleSheetDeferred(LocalizationService.Current.CurrentLocale)
            .Then(textAsset =>
        {
            styleSheets.StyleSheetAssets.Add(textAsset);
        });
    }
}
