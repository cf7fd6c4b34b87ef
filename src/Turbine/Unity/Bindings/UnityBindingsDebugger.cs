namespace Turbine.Unity.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Turbine.Collections;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Bindings;

    /// <summary>
    /// Debugger for the Unity bindings engine. This class should not be accessed directly from application code; it is designed to be accessed internally by Unity.
    /// </summary>
    public class UnityBindingsDebugger : DisposableNotificationObject, IUnityBindingsDebugger
    {
        #region IDisposable

        /// <inheritdoc/>
        protected override void OnDisposed()
        {
            // Empty out the watched bindings list. This will unregister the handlers registered on the watched entries.
            this.WatchedBindings = null;
            
            // The watch list is cleared before base disposal so the entry handlers are detached
            // while this object is still intact.
            base.OnDisposed();
        }

        #endregion

        #region BindingWatchEntryComparer

        /// <summary>
        /// Comparer for comparing one <see cref="BindingWatchEntry"/> to another to determine ordering.
        /// </summary>
        public class BindingWatchEntryComparer : IComparer<BindingWatchEntry>
        {
            /// <summary>
            /// Gets the default comparer instance.
            /// </summary>
            public static readonly IComparer<BindingWatchEntry> Instance = new BindingWatchEntryComparer();

            /// <summary>
            /// Compares <paramref name="x"/> and <paramref name="y"/> using the name of the target component and then the target property.
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(BindingWatchEntry x, BindingWatchEntry y)
            {
                // First, Order the list bindings based on the name of the component and then on the target property.
                var componentNameComparison = x.BindingDescription.TargetComponent.name.CompareTo(y.BindingDescription.TargetComponent.name);
                // Comparison is by component name first, and it throws if either target component
                // is null. Entries with equal names and properties compare as 0.
                if (componentNameComparison != 0)
                    return componentNameComparison;

                // Second order the list of bindings based on the name of the target property.
                return x.BindingDescription.TargetComponentProperty.CompareTo(y.BindingDescription.TargetComponentProperty);
            }
        }

        #endregion
        
        #region WatchedBindings

        /// <summary>
        /// Gets the set of <see cref="BindingWatchEntry"/> instances corresponding to the watched bindings of the bindings engine.
        /// </summary>
        public IList<BindingWatchEntry> WatchedBindings
        {
            get
            {
                return this.watchedBindings;
            }
            private set
            {
                this.SetProperty(ref this.watchedBindings, value, nameof(WatchedBindings), this.OnWatchedBindingsChanged);
            }
        }

        /// <summary>
        /// Called when the <see cref="WatchedBindings"/> instance has changed.
        /// </summary>
        private void OnWatchedBindingsChanged(IList<BindingWatchEntry> oldValue, IList<BindingWatchEntry> newValue)
        {
            // First, Unregister collection change notification handlers and downstream registration handling functions.
            if (oldValue != null)
            {
                // Remove the collection changed handler; this will stop handling insertion and removals.
                if (oldValue is INotifyCollectionChanged incc)
                    incc.CollectionChanged -= this.OnWatchedBindingsCollectionChanged;

                // Remove the collection clearing handler; this will stop handling full collection clears.
                if (oldValue is INotifyCollectionClearing incs)
                    incs.CollectionClearing -= this.OnWatchedBindingsCollectionClearing;
                  
                // Also unregister the binding watch disposal handling function.
                this.UnregisterBindingWatchEntries(oldValue);
            }

            // Next, register collection change notification handlers and downstream registration handling functions.
            if (newValue != null)
            {
                // Add the collection changed handler; this will start handling insertion and removals.
                if (newValue is INotifyCollectionChanged incc)
                    incc.CollectionChanged += this.OnWatchedBindingsCollectionChanged;

                // Add the collection clearing handler; this will start handling full collection clears.
                if (newValue is INotifyCollectionClearing incs)
                    incs.CollectionClearing += this.OnWatchedBindingsCollectionClearing;
                
                // Register each of the new items.
                this.RegisterBindingWatchEntries(newValue);
            }
        }

        /// <summary>
        /// Called when the <see cref="UnityBindingsDebugger.WatchedBindings"/> collection has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWatchedBindingsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // First unregister each old item.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.Cast<BindingWatchEntry>())
                    this.UnregisterBindingWatchEntry(item);
            }

            // Next, register each new item.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.Cast<BindingWatchEntry>())
                    this.RegisterBindingWatchEntry(item);
            }
        }

        /// <summary>
        /// Called when the <see cref="UnityBindingsDebugger.WatchedBindings"/>is about to be cleared.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWatchedBindingsCollectionClearing(object sender, EventArgs e)
        {
            // The handlers are detached before the list empties, because a clear does not report
            // the removed items through CollectionChanged.
            this.UnregisterBindingWatchEntries(this.WatchedBindings);
        }

        /// <summary>
        /// Called when a watched binding entry has been disposed.
        /// </summary>
        private void OnBindingWatchEntryDisposed(object sender, EventArgs e)
        {
            // Disposed entries take themselves off the list, and the removal notification then
            // unregisters their handler.
            this.WatchedBindings.Remove((BindingWatchEntry)sender);
        }

        /// <summary>
        /// Registers the specified <paramref name="entry"/> for disposal notifications.
        /// </summary>
        private void RegisterBindingWatchEntry(BindingWatchEntry entry)
        {
            entry.Disposed += this.OnBindingWatchEntryDisposed;
        }

        /// <summary>
        /// Registers each <see cref="BindingWatchEntry"/> in the given <paramref name="watchedBindings"/> for disposal notifications.
        /// </summary>
        private void RegisterBindingWatchEntries(IList<BindingWatchEntry> watchedBindings)
        {
            foreach (var item in watchedBindings)
                this.RegisterBindingWatchEntry(item);
        }

        /// <summary>
        /// Unregister the specified <paramref name="entry"/> for disposal notifications.
        /// </summary>
        private void UnregisterBindingWatchEntry(BindingWatchEntry entry)
        {
            entry.Disposed -= this.OnBindingWatchEntryDisposed;
        }

        /// <summary>
        /// Unregister each <see cref="BindingWatchEntry"/> in the given <paramref name="watchedBindings"/> for disposal notifications.
        /// </summary>
        private void UnregisterBindingWatchEntries(IList<BindingWatchEntry> watchedBindings)
        {
            // The list is not checked for null here. The call sites guard or pass the current
            // list.
            foreach (var item in watchedBindings)
                this.UnregisterBindingWatchEntry(item);
        }
        
        /// <summary>
        /// Backing field for <see cref="UnityBindingsDebugger.WatchedBindings"/> property.
        /// </summary>
        private IList<BindingWatchEntry> watchedBindings = new NotifyList<BindingWatchEntry>();

        #endregion

        #region UnityBindingsDebugger

        /// <summary>
        /// Watches the specified binding. The watch is based on the equality comparisons of the given <see cref="KeyValuePair{TKey, TValue}"/> of <see cref="UnityEngine.Component"/> and <see cref="BindingDescription"/>.
        /// </summary>
        public void Watch(Bindings bindingsComponent, BindingDescription bindingDescription)
        {
            var watchEntry = new BindingWatchEntry(bindingsComponent, bindingDescription);
            // Duplicate detection relies on BindingWatchEntry equality, so a fresh entry matches
            // an existing one for the same pair.
            if (this.WatchedBindings.Contains(watchEntry))
                return;

            // Inserts into a sorted list
            var lastEntry = this.WatchedBindings.Select((value, index) => new { value, index }).FirstOrDefault(e => BindingWatchEntryComparer.Instance.Compare(e.value, watchEntry) > 0);
            // No existing entry sorts after the new one, so it belongs at the end. An empty list
            // also lands here.
            if (lastEntry == null)
            {
                this.WatchedBindings.Add(watchEntry);
            }
            else
            {
                // The entry is inserted before the first greater entry, so among equal keys the
                // newer entry goes last. Example: with names [A, C], a B entry goes in at index 1.
                this.WatchedBindings.Insert(lastEntry.index, watchEntry);
            }
        }

        /// <summary>
        /// Unwatches the specified binding. The watch is based on the equality comparisons of the given <see cref="KeyValuePair{TKey, TValue}"/> of <see cref="UnityEngine.Component"/> and <see cref="BindingDescription"/>.
        /// </summary>
        public void Unwatch(Bindings bindingsComponent, BindingDescription bindingDescription)
        {
            var entry = new BindingWatchEntry(bindingsComponent, bindingDescription);
            // Removal matches by equality, and the resulting change event unhooks the Disposed
            // handler from the stored entry.
            this.WatchedBindings.Remove(entry);
        }

        #endregion
    }
}
