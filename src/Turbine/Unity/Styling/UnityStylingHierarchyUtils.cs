/*
 * Collects the style sheets that apply to a GameObject from itself and its ancestors, ordered
 * outermost ancestor first, with each StyleSheets component's sheets kept in their own order. Both
 * collecting overloads first count the sheets, fill the result with Empty placeholders, then walk
 * upward from the object writing backward from the end. The GameObject overload uses
 * GetComponentsInParent and returns a new list. The third overload reuses a caller list and looks
 * components up through the IComponentLookup given as context.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    public class UnityStylingHierarchyUtils
    {
        #region Public API

        public static IList<StyleSheetHierarchyInfo> GetStyleSheetInfos(UnityEngine.Component component)
        {
            Guard.Argument.IsNotNull(component, nameof(component));

            return GetStyleSheetInfos(component.gameObject);
        }

        public static IList<StyleSheetHierarchyInfo> GetStyleSheetInfos(GameObject gameObject)
        {
            Guard.Argument.IsNotNull(gameObject, nameof(gameObject));

            // GetComponentsInParent starts at the object itself and goes up, which the backward
            // filling below relies on.
            var styleSheets = gameObject.GetComponentsInParent<StyleSheets>();

            var totalStyleSheets = 0;

            for (var i = 0; i < styleSheets.Length; ++i)
            {
                StyleSheets styleSheetsComponent = styleSheets[i];
                totalStyleSheets += styleSheetsComponent.LoadedStyleSheets.Count;
            }

            // For example, a root with sheets [A,B] and a child with [C] count 3. Visiting the
            // child writes C at index 2, then the root writes B at 1 and A at 0, giving [A,B,C].
            var loadedStyleSheets = new List<StyleSheetHierarchyInfo>(totalStyleSheets);

            // The placeholders allow writing by index. Null sheets are counted but skipped, so
            // their slots stay Empty and gather at the front of the list.
            for (int i = 0; i < totalStyleSheets; ++i)
            {
                loadedStyleSheets.Add(StyleSheetHierarchyInfo.Empty);
            }

            for (int i = 0; i < styleSheets.Length; ++i)
            {
                StyleSheets styleSheet = styleSheets[i];

                for (int j = styleSheet.LoadedStyleSheets.Count - 1; j >= 0; --j)
                {
                    var styleSheetInstance = styleSheet.LoadedStyleSheets[j];

                    if (styleSheetInstance == null)
                    {
                        continue;
                    }

                    // The nearest component's last sheet lands in the last slot.
                    loadedStyleSheets[--totalStyleSheets] = new StyleSheetHierarchyInfo(styleSheet.gameObject, styleSheetInstance);
                }
            }

            return loadedStyleSheets;
        }

        public static void GetStyleSheetInfos(GameObject gameObject, IList<StyleSheetHierarchyInfo> styleSheets, object context)
        {
            Guard.Argument.IsNotNull(gameObject, nameof(gameObject));
            Guard.Argument.IsNotNull(styleSheets, nameof(styleSheets));

            // Any context that is not an IComponentLookup, including null, falls back to
            // ComponentLookup.Instance.
            IComponentLookup lookup = context as IComponentLookup ?? ComponentLookup.Instance;

            var totalStyleSheets = 0;

            Transform transform = gameObject.transform;

            while (transform != null)
            {
                var currentStyleSheets = lookup.GetComponent<StyleSheets>(transform);

                if (currentStyleSheets != null)
                {
                    totalStyleSheets += currentStyleSheets.LoadedStyleSheets.Count;
                }

                transform = transform.parent;
            }

            // The caller's previous contents are discarded, which lets StyleUpdaterBase pass its
            // reused buffer.
            styleSheets.Clear();

            for (var i = 0; i < totalStyleSheets; ++i)
            {
                styleSheets.Add(StyleSheetHierarchyInfo.Empty);
            }

            // The second walk must see the same components and sheet counts as the counting walk,
            // or the indices stop lining up.
            transform = gameObject.transform;

            while (transform != null)
            {
                var currentStyleSheets = lookup.GetComponent<StyleSheets>(transform);

                if (currentStyleSheets != null)
                {
                    for (int j = currentStyleSheets.LoadedStyleSheets.Count - 1; j >= 0; --j)
                    {
                        var styleSheetInstance = currentStyleSheets.LoadedStyleSheets[j];

                        if (styleSheetInstance == null)
                        {
                            continue;
                        }

                        // Sheets are placed exactly as in the GameObject overload, so the result
                        // is again outermost first.
                        styleSheets[--totalStyleSheets] = new StyleSheetHierarchyInfo(transform.gameObject, styleSheetInstance);
                    }
                }

                transform = transform.parent;
            }

        }

        #endregion
    }
}
