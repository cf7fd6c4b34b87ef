/*
 * Handles a feed event by turning on a red debug selector. After that, each left click logs the
 * styling of every UI object under the pointer. For each hit that has a Styles component, the
 * report lists the stylesheets found up the hierarchy and the object's sorted style names. It then
 * shows the active rules, grouped by component type, each with its selector, its origin and its
 * property definitions. Output builds in one StringWriter and is logged once, and only if some
 * object had styles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Turbine.Logging;
using FeedServiceClient;
using Turbine.Diagnostics;
using UnityEngine.EventSystems;
using Turbine.Unity.Styling;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using System.Linq;

namespace GameClient
{
    [FeedEventData("DebugLogStyleInfo")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class DebugLogStyleInfo : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<DebugLogStyleInfo>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, DebugLogStyleInfo eventData)
        {
            Log.Info("Log style information event received.");

            DebugSelector.Activate("Log Style Information", Color.red, true, OnLogStyleInformation);
        }

        private static void OnLogStyleInformation(PointerEventData args)
        {
            // Only left clicks produce a report.
            if (args.button != PointerEventData.InputButton.Left)
                return;

            bool foundStyles = false;

            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(args, raycastResults);
            var w = new StringWriter();
            // The stylesheet writer writes into the same StringWriter, so each selector appears
            // inline between the surrounding report text.
            var writer = new StyleSheetWriter(w, disposeBaseWriter: false);

            foreach (RaycastResult result in raycastResults)
            {
                GameObject gameObject = result.gameObject;

                Styles styles = gameObject.GetComponent<Styles>();
                if (styles == null)
                    continue;

                // The header is written on the first object that has Styles, so a click over
                // unstyled objects logs nothing.
                if (!foundStyles)
                {
                    foundStyles = true;
                    w.WriteLine("Style information for position {0}:", args.position);
                    w.WriteLine("--------------------------------------------------------------------------------");
                }

                w.WriteLine("{0}", gameObject.name);
                w.WriteLine("  Stylesheets:");

                // Lists each stylesheet the hierarchy helper finds for this object, together with
                // the source it came from.
                var styleSheetInfo = UnityStylingHierarchyUtils.GetStyleSheetInfos(gameObject);
                foreach (var source in styleSheetInfo)
                {
                    w.WriteLine("    \"{0}\" from {1}", source.StyleSheet.Name, source.Source);
                }

                w.WriteLine();
                // Style names are sorted case-insensitively with the invariant culture, so
                // "button" and "Button" sit together whatever the locale is.
                w.WriteLine("  Styles: {0}", string.Join(", ", styles.StyleNames.OrderBy(sn => sn, StringComparer.InvariantCultureIgnoreCase).ToArray()));
                w.WriteLine();

                // Rule groups are ordered by the component's full type name, compared
                // case-insensitively in the current culture.
                var rules = styles.ActiveRules.OrderBy(activeRule => activeRule.Component.GetType().FullName, StringComparer.CurrentCultureIgnoreCase);

                foreach (var activeRule in rules)
                {
                    w.WriteLine("  {0}", activeRule.Component.GetType().FullName);
                    foreach (var matchedRule in activeRule.ActiveRules)
                    {
                        w.Write("    ");
                        writer.Write(matchedRule.MatchedSelector);
                        // Argument {1} is printed first, so the line reads the source object's
                        // name and then the stylesheet name, for example "(Panel > Main):".
                        w.WriteLine(" ({1} > {0}):", matchedRule.SourceStyleSheet.Name, matchedRule.SourceObject.name);
                        foreach (var ruleDef in matchedRule.Rule.Definitions)
                        {
                            // Each definition prints its property name and its RawValue.
                            w.WriteLine("      {0}: {1}", ruleDef.PropertyName, ruleDef.RawValue);
                        }
                    }
                }
            }

            if (foundStyles)
            {
                w.WriteLine("--------------------------------------------------------------------------------");
                w.WriteLine();
                Log.Info(w.ToString());
            }
        }
    }
}
