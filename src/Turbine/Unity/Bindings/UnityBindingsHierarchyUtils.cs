namespace Turbine.Unity.Bindings
{
    using Turbine.Diagnostics;
    using Turbine.Bindings;
    using UnityEngine;
    using static Turbine.Guard;
    /// <summary>
    /// Utilities for dealing with the GameObject binding hierarchy.
    /// </summary>
    public class UnityBindingsHierarchyUtils
    {
        #region const

        /// <summary>
        /// Profile region.
        /// </summary>
        private static readonly ProfileRegionId UpdateHierarchyProfileId = ProfileRegionId.Create<UnityBindingsHierarchyUtils>("UpdateHierarchy");

        #endregion

        #region DataContextInfo

        /// <summary>
        /// Encapsulates result meta data of <see cref="UnityBindingsHierarchyUtils.GetDataContextInfo(UnityEngine.Component)"/>.
        /// </summary>
        public struct DataContextInfo
        {
            /// <summary>
            /// Gets the source <see cref="GameObject"/> of the data context.
            /// </summary>
            public GameObject SourceObject { get; }

            /// <summary>
            /// Gets the data context of the <see cref="DataContextInfo"/> instance.
            /// </summary>
            public object DataContext { get; }

            /// <summary>
            /// Gets an instance of <see cref="DataContextInfo"/> which represents a missing data context.
            /// </summary>
            public static readonly DataContextInfo NotFound = new DataContextInfo(null, BindingValue.Undefined);

            /// <summary>
            /// Constructs a <see cref="DataContextInfo"/> instance.
            /// </summary>
            public DataContextInfo(GameObject sourceObject, object dataContext)
            {
                this.SourceObject = sourceObject;
                this.DataContext = dataContext;
            }
        }

        #endregion
        
        #region GetDataContext

        /// <summary>
        /// Gets the closest parent <see cref="GameObject"/> of the specified <paramref name="component"/> which has a defined data context.
        /// </summary>
        public static DataContextInfo GetDataContextInfo(Component component)
        {
            Argument.IsNotNull(component, "component");
            
            return UnityBindingsHierarchyUtils.GetDataContextInfo(component.gameObject);
        }

        /// <summary>
        /// Gets the closest parent <see cref="GameObject"/> of the specified <paramref name="gameObject"/> which has a defined data context.
        /// </summary>
        public static DataContextInfo GetDataContextInfo(GameObject gameObject)
        {
            Argument.IsNotNull(gameObject, "gameObject");

            // Traverses the hierarchy upward and checks the bindings component on each game object.
            for (var next = gameObject; next != null; next = next.transform?.parent?.gameObject)
            {
                // Skip game objects without a bindings component
                var bindings = next.GetComponent<Bindings>();
                // An object whose Bindings holds an Undefined data context is passed over, so the
                // search moves on to its ancestors.
                if (bindings == null || bindings.DataContext == BindingValue.Undefined)
                    continue;

                // Return the found game object and the data context
                return new DataContextInfo(next, bindings.DataContext);
            }

            // A data context was not found and undefined value is returned
            return DataContextInfo.NotFound;
        }

        #endregion

        #region UpdateHierarchy

        /// <summary>
        /// Updates the bindings of <paramref name="gameObject"/> and all child game objects that have bindings.
        /// </summary>
        /// <param name="gameObject"></param>
        public static void UpdateHierarchy(GameObject gameObject)
        {
            // A fresh context starts with empty stacks, so the data context is worked out from the
            // ancestors inside the overload.
            var context = new UnityUpdateBindingsContext();
            UnityBindingsHierarchyUtils.UpdateHierarchy(gameObject, context);
        }

        /// <summary>
        /// Updates the bindings of <paramref name="gameObject"/> and all child game objects that have bindings with the given <paramref name="context"/>.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="context"></param>
        public static void UpdateHierarchy(GameObject gameObject, UnityUpdateBindingsContext context)
        {
            using (BindingSystem.Current?.Profiler?.Capture(UpdateHierarchyProfileId))
            {
                // First resolve the data context for the game object
                var bindings = gameObject.GetComponent<Bindings>();
                var hasDataContext = false;
                // An ancestor's context is only needed when this object does not supply its own.
                // The helper pushes the object's own context.
                if (bindings == null || bindings.DataContext == BindingValue.Undefined)
                {
                    // Figure out what the data context is before processing this object's bindings
                    var dataContextInfo = UnityBindingsHierarchyUtils.GetDataContextInfo(gameObject);
                    // When no ancestor context is found, nothing is pushed and
                    // DataContextSourceBinding sees an empty stack, which means Undefined.
                    if (dataContextInfo.DataContext != BindingValue.Undefined)
                    {
                        context.DataContextSourceStack.Push(dataContextInfo.SourceObject);
                        context.DataContextStack.Push(dataContextInfo.DataContext);
                        hasDataContext = true;
                    }
                }

                // Next update the hierarchy
                UnityBindingsHierarchyUtils.UpdateHierarchyHelper(gameObject, context);

                // Restore the datacontext stack if we had to push it on because the main object didn't have a valid data context
                if (hasDataContext)
                {
                    // The pops mirror the pushes above and keep both stacks the same depth for a
                    // caller that reuses the context.
                    context.DataContextSourceStack.Pop();
                    context.DataContextStack.Pop();
                }
            }
        }

        /// <summary>
        /// Helper function for <see cref="UnityBindingsHierarchyUtils.UpdateHierarchy(UnityEngine.GameObject, UnityUpdateBindingsContext)"/>.
        /// </summary>
        /// <remarks>
        /// This function pushes the object onto the <see cref="UpdateBindingsContext.ObjectStack"/> and if it appears to have its own <see cref="Bindings.DataContext"/>, then pushes that onto <see cref="UnityUpdateBindingsContext.DataContextStack"/>. Then the object's bindings are updated via a call to <see cref="Bindings.UpdateBindings(UpdateBindingsContext)"/>. All <see cref="Transform.childCount"/> children are iterated and <see cref="UpdateHierarchyHelper(GameObject, UnityUpdateBindingsContext)"/> is recursively called on each. Lastly any pushes that happened on the object are popped from the contexts.
        /// </remarks>
        /// <param name="gameObject">The current <see cref="GameObject"/> being processed.</param>
        /// <param name="context">The current <see cref="UnityUpdateBindingsContext"/> containing the object stack.</param>
        private static void UpdateHierarchyHelper(GameObject gameObject, UnityUpdateBindingsContext context)
        {
            // Push the game object onto the stack first
            context.ObjectStack.Push(gameObject);

            // First look for a bindings component and push any data context before processing the current game object
            var bindings = gameObject.GetComponent<Bindings>();
            var hasDataContext = false;
            if (bindings != null)
            {
                // If the binding is setting a data context to be used by downstream bindings (or itself) then push the data context onto the stack.
                if (bindings.DataContext != BindingValue.Undefined)
                {
                    context.DataContextSourceStack.Push(gameObject);
                    // The source and the value stacks are always pushed and popped together, so
                    // their tops belong to the same object.
                    context.DataContextStack.Push(bindings.DataContext);
                    hasDataContext = true;
                }

                // Then process any bindings in the current game object which is always sequenced before any children in the hierarchy.
                bindings.UpdateBindings(context);
            }

            // Process any child objects, filter out ones that don't have a transform
            var transform = gameObject.GetComponent<Transform>();
            if (transform != null)
            {
                // childCount is read on every pass, so children added or removed by a binding
                // update during the walk change how many are visited.
                for (var i = 0; i < transform.childCount; ++i)
                {
                    UpdateHierarchyHelper(transform.GetChild(i).gameObject, context);
                }
            }

            // Finally restore the contexts if needed
            if (hasDataContext)
            {
                // The pop happens after the children, so the context covers the whole subtree but
                // not the siblings that follow.
                context.DataContextSourceStack.Pop();
                context.DataContextStack.Pop();
            }

            // Pop the stack before exiting so that sibling objects don't reference sibling's parents
            context.ObjectStack.Pop();
        }

        #endregion
    }
}
