/*
 * Maps element names to Unity Component types by case-insensitive full type name. The
 * parameterless constructor scans every loaded assembly for subclasses of UnityEngine.Component;
 * if the scan fails, the map stays null and every lookup returns null. The static constructor
 * builds the shared Default instance that way, so the scan runs once, on first use of the class.
 * The other constructor takes a ready map.
 */
using System;
using System.Collections.Generic;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Unity.Styling
{
    public class UnityComponentStyleElementTypeResolver : IStyleElementTypeResolver
    {
        public UnityComponentStyleElementTypeResolver()
        {
            try
            {
                // With this comparer, "unityengine.ui.text" and "UnityEngine.UI.Text" are the same
                // key.
                var newList = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();

                foreach (var assembly in assemblies)
                {
                    try
                    {
                        var types = assembly.GetTypes();

                        foreach (var type in types)
                        {
                            // Only consider classes that are Unity components

                            if (type.IsSubclassOf(typeof(Component)))
                            {
                                // IsSubclassOf excludes Component itself. Indexer assignment lets
                                // a later type with the same full name replace an earlier one.
                                newList[type.FullName] = type;
                            }
                        }
                    }
                    catch (System.TypeLoadException ex)
                    {
                        // In the log text, {0} is this class name, {1} the assembly and {2} the
                        // exception. The rethrow reaches the outer TypeLoadException handler,
                        // which swallows it, so one failing assembly abandons the whole scan.
                        Logger.Warn("There was a problem enumerating all the Unity component types in \"{1}\" used to populate the {0}. This is caused by other compilation errors. Please fix these errors to fix the {0} cache:\n\n{2}", new object[] { GetType().Name, assembly.FullName, ex });
                        throw;
                    }
                }

                // The map is published only after every assembly was scanned; any failure leaves
                // it null.
                this.componentTypes = newList;
            }
            catch (TypeLoadException)
            {
                // This occurs when a compilation is being processed
            }
            catch (Exception e)
            {
                Logger.Warn("There was a problem enumerating all the Unity component types used to populate the {0}. This is caused by other compilation errors. Please fix these errors to fix the {0} cache:\n\n{1}", new object[] { GetType().Name, e });
            }
        }

        public UnityComponentStyleElementTypeResolver(IDictionary<string, Type> componentTypes)
        {
            Guard.Argument.IsNotNull(componentTypes, nameof(componentTypes));
            // The dictionary is stored as given, so its own comparer decides case sensitivity.
            this.componentTypes = componentTypes;
        }

        public Type ResolveElementType(string elementName)
        {
            // A null map, as left by a failed scan, resolves every name to null.
            if (componentTypes == null)
            {
                return null;
            }
            // A miss leaves type null. A null elementName makes Dictionary.TryGetValue throw
            // ArgumentNullException.
            componentTypes.TryGetValue(elementName, out var type);
            return type;
        }

        /// <summary>
        /// Property initializers run before the constructor body, so the logger is ready during the
        /// scan.
        /// </summary>
        ILogger Logger { get; } = LogManager.Current.GetLogger<UnityComponentStyleElementTypeResolver>();

        private IDictionary<string, Type> componentTypes;

        /// <summary>
        /// A public mutable field: the static constructor sets it, but callers may replace it.
        /// </summary>
        public static IStyleElementTypeResolver Default;

        private static UnityComponentStyleElementTypeResolver @default;

        /// <summary>
        /// This runs once, before the first static member access or instance creation, and performs
        /// the full assembly scan.
        /// </summary>
        static UnityComponentStyleElementTypeResolver()
        {
            @default = @default ?? new UnityComponentStyleElementTypeResolver();
            UnityComponentStyleElementTypeResolver.Default = @default;
        }
    }
}
