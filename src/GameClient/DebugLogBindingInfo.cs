/*
 * Handles a feed event by turning on a blue debug selector. After that, each left click logs a
 * report of the data bindings on every UI object under the pointer. For each hit that has a
 * Bindings component, the report lists the component's own data context and the inherited one,
 * then each binding description. Active bindings show their value and the chain of source bindings
 * behind it, and inactive ones are marked as such. The report is built in memory and logged as one
 * entry, and only when at least one object had bindings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Turbine.Logging;
using FeedServiceClient;
using Turbine.Diagnostics;
using UnityEngine.EventSystems;
using Turbine.Unity.Bindings;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Bindings;

namespace GameClient
{
    [FeedEventData("DebugLogBindingInfo")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class DebugLogBindingInfo : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<DebugLogBindingInfo>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, DebugLogBindingInfo eventData)
        {
            Log.Info("Log style information event received.");

            // This only registers the selector. The report is built later, when the user clicks,
            // by OnLogStyleInformation.
            DebugSelector.Activate("Log Binding Information", Color.blue, true, OnLogStyleInformation);
        }

        private static void OnLogStyleInformation(PointerEventData args)
        {
            // Only left clicks produce a report, and other buttons are ignored.
            if (args.button != PointerEventData.InputButton.Left)
                return;

            // Records whether the header has been written, so a click over objects without
            // Bindings adds no output and logs nothing.
            bool foundBindings = false;

            var raycastResults = new List<RaycastResult>();
            // Collects every UI object under the pointer, not just the topmost, in the order the
            // event system returns them.
            EventSystem.current.RaycastAll(args, raycastResults);
            // Everything is written into one StringWriter so the whole report goes out in a single
            // log call at the end.
            var w = new StringWriter();

            foreach (RaycastResult result in raycastResults)
            {
                GameObject gameObject = result.gameObject;

                Bindings bindings = gameObject.GetComponent<Bindings>();
                if (bindings == null)
                    continue;

                if (!foundBindings)
                {
                    foundBindings = true;
                    w.WriteLine("Binding information for position {0}:", args.position);
                    w.WriteLine("--------------------------------------------------------------------------------");
                }

                // The inherited context comes from the hierarchy helper, which also reports the
                // object it came from; a null source object prints as (unnamed).
                var dataContextInfo = UnityBindingsHierarchyUtils.GetDataContextInfo(gameObject);

                w.WriteLine("{0}", gameObject.name);
                w.WriteLine("  Component Data Context: {0} ({1})", bindings.DataContext, bindings.DataContext != null ? bindings.DataContext.GetType().FullName : "null");
                w.WriteLine("  Inheritted Data Context: {0} ({1}) from {2}", dataContextInfo.DataContext, dataContextInfo.DataContext != null ? dataContextInfo.DataContext.GetType().FullName : "null", dataContextInfo.SourceObject != null ? dataContextInfo.SourceObject.name : "(unnamed)");

                w.WriteLine();

                foreach (var bindingDescription in bindings.BindingDescriptions)
                {
                    // A description without a target component is skipped and adds no line.
                    if (bindingDescription.TargetComponent == null)
                    {
                        continue;
                    }

                    string targetComponentName = bindingDescription.TargetComponent.name;
                    // If the target component's name is empty, its full type name is shown
                    // instead.
                    if (string.IsNullOrEmpty(targetComponentName))
                    {
                        targetComponentName = bindingDescription.TargetComponent.GetType().FullName;
                    }

                    var binding = bindings.GetActiveBinding(bindingDescription);
                    if (binding != null)
                    {
                        w.WriteLine("  (Active) {0}.{1} <= {2}", targetComponentName, bindingDescription.TargetComponentProperty, binding.GetValue());

                        var innerBinding = binding;

                        // Walks down the source chain. The next binding is fetched before the
                        // current one is printed, and the walk stops at null or at a binding that
                        // is not a SingleSourceDataBinding. For example, if the active binding is
                        // a PropertyBinding for "Name" whose source binding is an ElementBinding
                        // with index 2, it prints a "Name" line and then a [2] line.
                        while (innerBinding != null)
                        {
                            SingleSourceDataBinding dataBinding = innerBinding as SingleSourceDataBinding;
                            if (dataBinding == null)
                                break;

                            innerBinding = dataBinding.GetBinding(SingleSourceDataBinding.SourceProperty);

                            PropertyBinding propertyBinding = dataBinding as PropertyBinding;
                            if (propertyBinding != null)
                            {
                                w.Write("    \"{0}\"", propertyBinding.PropertyName);
                            }
                            else
                            {
                                var elementBinding = dataBinding as ElementBinding;
                                if (elementBinding != null)
                                {
                                    w.Write("    [{0}]", elementBinding.Index);
                                }
                            }
                            // For a SingleSourceDataBinding that is neither a property nor an
                            // element binding, only this from-part is written, with no indent.
                            w.WriteLine(" from \"{0}\", {1}", dataBinding.Source, dataBinding.Source == null ? "(no type info)" : dataBinding.Source.GetType().FullName);
                        }
                    }
                    else
                    {
                        // An inactive binding shows only its target and property, with no value or
                        // chain.
                        w.WriteLine("  (Inactive) {0}.{1}", targetComponentName, bindingDescription.TargetComponentProperty);
                    }
                }
            }

            // The closing rule is added only if a header was written, which keeps the report
            // balanced.
            if (foundBindings)
            {
                w.WriteLine("--------------------------------------------------------------------------------");
                w.WriteLine();
                Log.Info(w.ToString());
            }
        }
    }
}
