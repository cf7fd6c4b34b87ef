/*
 * Tracks one binding description on a Bindings component and exposes its active binding as a chain
 * of segments. The entry listens to the component's BindingApplied and BindingCleared events.
 * Those events swap ActiveBinding, and each swap rebuilds Segments. The entry disposes itself when
 * its description is removed or replaced, or when the collection is reset or cleared. Replacing
 * Segments disposes the previous segments, so each BindingSegment drops its ValueChanged
 * subscription when it leaves the chain. Two entries are equal when they refer to the same
 * component and description.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Turbine.Bindings;
using Turbine.ComponentModel;

namespace Turbine.Unity.Bindings
{
    public class BindingWatchEntry : DisposableNotificationObject, IEquatable<BindingWatchEntry>
    {
        /// <summary>
        /// Common base of the chain's entries; each keeps the entry that created it and is disposed
        /// by that entry when Segments is replaced.
        /// </summary>
        public class BindingSegmentBase : DisposableNotificationObject
        {
            public BindingWatchEntry BindingWatchEntry { get; }

            public BindingSegmentBase(BindingWatchEntry bindingWatchEntry)
            {
                BindingWatchEntry = bindingWatchEntry;
            }
        }

        /// <summary>
        /// Terminal segment holding the source object of the innermost single-source binding; Value
        /// is captured once at construction, so a different source only shows after the chain is
        /// rebuilt.
        /// </summary>
        public class BindingSourceSegment : BindingSegmentBase
        {
            public object Value { get; }

            public BindingSourceSegment(BindingWatchEntry bindingWatchEntry, object source)
                : base(bindingWatchEntry)
            {
                Value = source;
            }
        }

        /// <summary>
        /// Segment wrapping one binding of the chain; Value is read live from the binding on each
        /// access, and a ValueChanged notification stamps LastModified and raises a change for
        /// Value so observers re-read it.
        /// </summary>
        public class BindingSegment : BindingSegmentBase
        {
            public BindingBase Binding { get; }
            public object Value => Binding.GetValue();

            public DateTime LastModified
            {
                get => lastModified;
                private set => this.SetProperty(ref lastModified, value, nameof(LastModified));
            }

            /// <summary>
            /// Starts at construction time, so a segment that never sees a change reports when it
            /// was created.
            /// </summary>
            private DateTime lastModified = DateTime.Now;

            public BindingSegment(BindingWatchEntry bindingWatchEntry, BindingBase binding)
                : base(bindingWatchEntry)
            {
                Guard.Argument.IsNotNull(binding, nameof(binding));

                Binding = binding;
                // Unsubscribed in OnDisposed, which the entry triggers when it replaces Segments,
                // detaching the segment from a binding no longer in the chain.
                Binding.ValueChanged += OnBindingValueChanged;
            }

            protected override void OnDisposed()
            {
                Binding.ValueChanged -= OnBindingValueChanged;

                base.OnDisposed();
            }

            private void OnBindingValueChanged(object sender, EventArgs e)
            {
                LastModified = DateTime.Now;

                RaisePropertyChanged(nameof(Value));
            }
        }

        public Bindings BindingsComponent { get; }

        public BindingDescription BindingDescription { get; }

        /// <summary>
        /// Binding currently applied for BindingDescription on the component, or null when none is;
        /// every change rebuilds Segments.
        /// </summary>
        private BindingBase activeBinding;

        public BindingBase ActiveBinding
        {
            get => activeBinding;
            private set => this.SetProperty(ref activeBinding, value, nameof(ActiveBinding), OnActiveBindingChanged);
        }

        private void OnActiveBindingChanged()
        {
            RefreshSegments();
        }

        private IList<BindingSegmentBase> segments;
        public IList<BindingSegmentBase> Segments
        {
            get => segments;
            private set => this.SetProperty(ref segments, value, nameof(Segments), OnSegmentsChanged);
        }

        /// <summary>
        /// Receives the replaced and new lists; disposing the old segments releases their
        /// ValueChanged handlers, while a null old list, as on the first assignment, is skipped.
        /// </summary>
        private void OnSegmentsChanged(IList<BindingSegmentBase> oldValue, IList<BindingSegmentBase> newValue)
        {
            if (oldValue != null)
            {
                foreach (var segment in oldValue)
                {
                    segment.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the chain from the active binding inward, following the binding attached to
        /// SingleSourceDataBinding.SourceProperty at each step until none is found. If the
        /// innermost binding is a SingleSourceDataBinding, its Source is appended, and the list is
        /// reversed so it reads source first. Example: active binding A is sourced by binding B,
        /// and B is a SingleSourceDataBinding over object S with no further source binding. That
        /// gives [A, B, S], which reverses to [S, B, A].
        /// </summary>
        private void RefreshSegments()
        {
            if (ActiveBinding == null)
            {
                Segments = null;
                return;
            }
            var segmentsList = new List<BindingSegmentBase>();
            var currentBinding = ActiveBinding;
            BindingBase lastBinding = null;
            while (currentBinding != null)
            {
                segmentsList.Add(new BindingSegment(this, currentBinding));
                lastBinding = currentBinding;
                currentBinding = currentBinding.GetBinding(SingleSourceDataBinding.SourceProperty);
            }
            if (lastBinding is SingleSourceDataBinding sourceBinding)
            {
                segmentsList.Add(new BindingSourceSegment(this, sourceBinding.Source));
            }
            segmentsList.Reverse();
            Segments = segmentsList;
        }

        public BindingWatchEntry(Bindings bindingsComponent, BindingDescription bindingDescription)
        {
            Guard.Argument.IsNotNull(bindingsComponent, nameof(bindingsComponent));
            Guard.Argument.IsNotNull(bindingDescription, nameof(bindingDescription));

            BindingsComponent = bindingsComponent;
            BindingDescription = bindingDescription;
            // Reads any binding already applied, so Segments is built before any event arrives;
            // with no active binding, Segments stays null.
            ActiveBinding = BindingsComponent.GetActiveBinding(BindingDescription);
            BindingsComponent.BindingApplied += OnBindingApplied;
            BindingsComponent.BindingCleared += OnBindingCleared;
            if (BindingsComponent.BindingDescriptions is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged += OnBindingsCollectionChanged;
            }
            if (BindingsComponent.BindingDescriptions is Collections.INotifyCollectionClearing notifyCollectionClearing)
            {
                notifyCollectionClearing.CollectionClearing += OnBindingsCollectionClearing;
            }
        }

        protected override void OnDisposed()
        {
            // Clearing ActiveBinding first sets Segments to null, which disposes the current
            // segments before the event handlers are detached.
            ActiveBinding = null;
            BindingsComponent.BindingApplied -= OnBindingApplied;
            BindingsComponent.BindingCleared -= OnBindingCleared;
            if (BindingsComponent.BindingDescriptions is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged -= OnBindingsCollectionChanged;
            }
            if (BindingsComponent.BindingDescriptions is Collections.INotifyCollectionClearing notifyCollectionClearing)
            {
                notifyCollectionClearing.CollectionClearing -= OnBindingsCollectionClearing;
            }

            base.OnDisposed();
        }

        private void OnBindingApplied(object sender, BindingDescriptionAppliedEventArgs e)
        {
            // The component raises this for every description it holds; only events for this
            // entry's description are acted on.
            if (e.BindingDescription != BindingDescription)
                return;
            ActiveBinding = e.Binding;
        }

        private void OnBindingCleared(object sender, BindingDescriptionEventArgs e)
        {
            if (e.BindingDescription != BindingDescription)
                return;
            ActiveBinding = null;
        }

        /// <summary>
        /// Disposes the entry when its description leaves the collection through Remove or Replace,
        /// or on Reset; OldItems is only read for Remove and Replace.
        /// </summary>
        private void OnBindingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems.Contains(BindingDescription))
                {
                    Dispose();
                    return;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Dispose();
                return;
            }
        }

        private void OnBindingsCollectionClearing(object sender, EventArgs e)
        {
            Dispose();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BindingWatchEntry);
        }

        /// <summary>
        /// Built from the same two members Equals compares, so equal entries hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return Turbine.HashUtils.Generate(BindingsComponent, BindingDescription);
        }

        public override string ToString()
        {
            // Formats the target component and property, then the binding mode and the source
            // path.
            return $"{BindingDescription.TargetComponent}.{BindingDescription.TargetComponentProperty} <- ({BindingDescription.Mode}) {BindingDescription.Path}";
        }

        public bool Equals(BindingWatchEntry other)
        {
            return other != null && other.BindingsComponent == BindingsComponent && other.BindingDescription == BindingDescription;
        }
    }
}
