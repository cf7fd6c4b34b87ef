/*
 * Holds a selector, a target component type and a list of definitions. It raises Changed when that
 * list changes, or when one of its definitions changes any property other than IsEnabled. The
 * Definitions setter subscribes to the list's change and clearing notifications and to each
 * definition's PropertyChanged, and it undoes all of these for the previous list. The collection
 * handlers keep the per-item subscriptions in step as items are added and removed. Disposing sets
 * the list to null, which drops every subscription.
 */
using Turbine.ComponentModel;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Turbine;
using System.Collections.Specialized;
using System;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Captures a style rule.
    /// </summary>
    public class StyleRule : DisposableObject, IStyleRule
    {
        public StyleRule(ISelectorBase selectorBase, Type targetType, IList<IStyleRuleDefinition> definitions)
        {
            Guard.Argument.IsNotNull(selectorBase, "selectorBase");
            Guard.Argument.IsNotNull(targetType, "targetType");
            Guard.Argument.IsNotNull(definitions, "definitions");

            this.SelectorBase = selectorBase;
            this.TargetType = targetType;
            // Assigned through the property setter so that the event subscriptions are in place
            // from the start.
            this.Definitions = definitions;
        }

        /// <summary>
        /// Gets the selectorBase.
        /// </summary>
        public ISelectorBase SelectorBase { get; private set; }


        /// <summary>
        /// Gets the target type.
        /// </summary>
        public Type TargetType { get; private set; }


        /// <summary>
        /// Gets or sets the collection of definitions.
        /// </summary>
        public IList<IStyleRuleDefinition> Definitions
        {
            get { return this.definitions; }
            private set
            {
                this.CheckDisposed();
                // Assigning the list that is already held does nothing, and its subscriptions stay
                // as they are.
                if (ReferenceEquals(this.definitions, value))
                    return;

                // Handlers on the old list and its items are removed before the swap, so a
                // replaced list no longer raises Changed on this rule.
                if (this.definitions != null)
                    this.UnregisterRuleDefintions(this.definitions);

                var clearing = this.definitions as Turbine.Collections.INotifyCollectionClearing;
                if (clearing != null)
                    clearing.CollectionClearing -= OnDefinitionsClearing;

                var observable = this.definitions as INotifyCollectionChanged;
                if (observable != null)
                    observable.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnDefinitionsChanged);

                this.definitions = value;

                // A null list, as set on dispose, leaves nothing subscribed.
                if (this.definitions != null)
                    this.RegisterRuleDefinitions(this.definitions);

                clearing = this.definitions as Turbine.Collections.INotifyCollectionClearing;
                if (clearing != null)
                    clearing.CollectionClearing += OnDefinitionsClearing;

                observable = this.definitions as INotifyCollectionChanged;
                if (observable != null)
                    observable.CollectionChanged += new NotifyCollectionChangedEventHandler(OnDefinitionsChanged);
            }
        }

        #region Changed Event
        /// <summary>
        /// Occurs when the <see cref="Definitions"/> collection or ones of its definitions changes.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        private void OnDefinitionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items lose the PropertyChanged handler and added ones gain it; a Reset
            // notification carries no OldItems, so this step alone cannot unsubscribe cleared
            // items.
            if (e.OldItems != null)
                this.UnregisterRuleDefintions(e.OldItems.OfType<IStyleRuleDefinition>());
            if (e.NewItems != null)
                this.RegisterRuleDefinitions(e.NewItems.OfType<IStyleRuleDefinition>());

            // Move is not listed, so reordering definitions does not raise Changed.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Replace:
                    // Collection changed
                    this.OnChanged();
                    return;

            }
        }

        /// <summary>
        /// Unsubscribes from every item still in the list, which covers clearing: the Reset
        /// notification that follows names no old items to unregister.
        /// </summary>
        private void OnDefinitionsClearing(object sender, EventArgs e)
        {
            // Unregister all
            this.UnregisterRuleDefintions(this.definitions);
        }

        private void RegisterRuleDefinitions(IEnumerable<IStyleRuleDefinition> definitions)
        {
            foreach (var item in definitions)
            {
                // Subscribe to property changes of the individual definitions
                if (item is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)item).PropertyChanged += this.OnRuleDefinitionPropertyChanged;
            }
        }

        private void UnregisterRuleDefintions(IEnumerable<IStyleRuleDefinition> definitions)
        {
            foreach (var item in definitions)
            {
                // Unsubscribe from property changes of the individual definitions
                if (item is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)item).PropertyChanged -= this.OnRuleDefinitionPropertyChanged;
            }
        }

        /// <summary>
        /// Toggling IsEnabled is filtered out and does not raise Changed; a change to any other
        /// property does.
        /// </summary>
        private void OnRuleDefinitionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Filter
            if (e.PropertyName.Equals("IsEnabled"))
                return;
            
            this.OnChanged();
        }

        /// <summary>
        /// The definitions.
        /// </summary>
        private IList<IStyleRuleDefinition> definitions;

        /// <summary>
        /// Raises the <see cref="Changed"/> event.
        /// </summary>
        private void OnChanged()
        {
            // Copying the delegate to a local means that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var changed = this.Changed;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }
        #endregion

        #region DisposableObject methods
        protected override void OnDisposed()
        {
            // Going through the setter detaches this rule from the list and from every item, so
            // their event handlers no longer refer to it.
            Definitions = null;
            base.OnDisposed();
        }
        #endregion
    }
}
