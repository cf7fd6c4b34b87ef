/*
 * A Unity component that owns a serialized list of binding descriptions and turns each into a live
 * binding on its game object. It binds against a data context taken from a Unity object, a service
 * type name or inheritance. Initialize runs once from Start or Update, and again after
 * deserialization; it settles the data context and wraps the serialized descriptions in a
 * NotifyList. Assigning that list registers every description, which applies its binding and
 * subscribes to its property changes. ApplyBinding always clears the previous binding first and
 * records the target it used, so ClearBinding can remove it later. Both raise events that
 * BindingWatchEntry follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Diagnostics;
using Turbine.Collections;
using UnityEngine;

namespace Turbine.Unity.Bindings
{
    /// <summary>
    /// Defines a <see cref="NotificationMonoBehaviour"/> component that contains bindings between UI game
    /// objects and data context sources.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Turbine/Bindings/Bindings")]
    public class Bindings : NotificationMonoBehaviour, IBindable, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Profiler regions around apply, clear and update; Capture is reached through
        /// null-conditional calls, and a null result is allowed by the using statements.
        /// </summary>
        private static readonly ProfileRegionId ApplyBindingProfileId = ProfileRegionId.Create<Bindings>("ApplyBinding");
        private static readonly ProfileRegionId ClearBindingProfileId = ProfileRegionId.Create<Bindings>("ClearBinding");
        private static readonly ProfileRegionId UpdateBindingsProfileId = ProfileRegionId.Create<Bindings>("UpdateBindings");

        /// <summary>
        /// Gets the dependency property definition that is bound to the <see cref="DataContext"/> property.
        /// </summary>
        public static readonly IBindingTarget DataContextProperty = PropertyBindingTarget
            .Register<Bindings>("DataContext", BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// Persisted descriptions; Initialize and Refresh wrap this list in a NotifyList that
        /// becomes BindingDescriptions.
        /// </summary>
        [SerializeField]
        private List<BindingDescription> serializedBindingDescriptions = new List<BindingDescription>();

        private bool initialized;
        private bool isEnabled = true;
        /// <summary>
        /// Starts as BindingValue.Undefined, the value Initialize answers by switching to the
        /// Inherited source type.
        /// </summary>
        private object dataContext = BindingValue.Undefined;
        /// <summary>
        /// Holds the live bindings by target; created in the constructor so GetBinding and
        /// SetBinding work before Initialize, and disposed in OnDestroy.
        /// </summary>
        private BindingsCollection bindings;
        private bool isEditorAttached;

        [SerializeField]
        private DataContextSourceType sourceType;
        /// <summary>
        /// Not serialized: set by any DataContext assignment and reset in OnAfterDeserialize, so
        /// Initialize knows whether to restore the data context from the serialized fields.
        /// </summary>
        private bool hasDataContextBeenSet;
        [SerializeField]
        private UnityEngine.Object unityObjectDataContext;
        [SerializeField]
        private UnityEngine.Component unityObjectDataContextComponent;
        [SerializeField]
        private String serviceTypeName;
        private IList<BindingDescription> bindingDescriptions;
        /// <summary>
        /// Cached on first use by the handler properties below, so subscribing and unsubscribing
        /// use one delegate instance per handler.
        /// </summary>
        private NotifyCollectionChangedEventHandler onBindingDescriptionsChangedHandler;
        private EventHandler<EventArgs> onBindingDescriptionsClearingHandler;
        private PropertyChangingEventHandler onBindingDescriptionPropertyChangingHandler;
        private PropertyChangedEventHandler onBindingDescriptionPropertyChangedHandler;

        public bool IsEnabled
        {
            get => isEnabled;
            set => this.SetProperty(ref isEnabled, value, nameof(IsEnabled), OnIsEnabledChanged);
        }

        /// <summary>
        /// Enabling reapplies every description and disabling clears every binding; ApplyBinding
        /// also refuses to create bindings while disabled.
        /// </summary>
        private void OnIsEnabledChanged(bool oldValue, bool newValue)
        {
            if (newValue)
                ApplyBindings();
            else
                ClearBindings();
        }

        public bool IsEditorAttached
        {
            get => isEditorAttached;
            set => this.SetProperty(ref isEditorAttached, value, nameof(IsEditorAttached));
        }

        public DataContextSourceType SourceType
        {
            get => sourceType;
            set => this.SetProperty(ref sourceType, value, nameof(SourceType), OnSourceTypeChanged);
        }

        /// <summary>
        /// Switching to Inherited resets the data context to Undefined, and any other type resets
        /// it to null, then the service name is dropped.
        /// </summary>
        private void OnSourceTypeChanged(DataContextSourceType oldValue, DataContextSourceType newValue)
        {
            DataContext = newValue == DataContextSourceType.Inherited ? BindingValue.Undefined : null;
            ServiceTypeName = null;
        }

        public object DataContext
        {
            get => dataContext;
            set
            {
                // Marked even when the same reference is assigned, so an explicit assignment stops
                // Initialize from restoring the serialized data context.
                hasDataContextBeenSet = true;

                if (ReferenceEquals(dataContext, value))
                    return;
                dataContext = value;
                // The as casts leave these fields null when the new context isn't a Unity object
                // or component.
                unityObjectDataContext = dataContext as UnityEngine.Object;
                unityObjectDataContextComponent = dataContext as UnityEngine.Component;
                RaisePropertyChanged(nameof(DataContext));
                RaisePropertyChanged(nameof(UnityObjectDataContext));
                RaisePropertyChanged(nameof(UnityObjectDataContextComponent));
                // Reached only for a different reference; each change passes the game object to
                // UnityBindingsHierarchyUtils.UpdateHierarchy.
                OnDataContextChanged();
            }
        }

        protected virtual void OnDataContextChanged()
        {
            Logger.Trace("Updating game object hierarchy {0}", gameObject?.name ?? "(unnamed game object)");
            UnityBindingsHierarchyUtils.UpdateHierarchy(gameObject);
        }

        public UnityEngine.Object UnityObjectDataContext
        {
            // For a component context this returns the component's game object, otherwise the
            // context itself if it is a Unity object, else null.
            get
            {
                var component = dataContext as UnityEngine.Component;
                return component != null ? component.gameObject : dataContext as UnityEngine.Object;
            }
            set
            {
                // Compared with the getter, so assigning the game object of a current component
                // context counts as no change and keeps the component.
                if (UnityObjectDataContext == value)
                    return;
                DataContext = value;
            }
        }

        public UnityEngine.Component UnityObjectDataContextComponent
        {
            get => dataContext as UnityEngine.Component;
            set
            {
                if (UnityObjectDataContextComponent == value)
                    return;
                DataContext = value;
            }
        }

        public String ServiceTypeName
        {
            get => serviceTypeName;
            set
            {
                // The service is resolved again only when the name actually changes.
                if (this.SetProperty(ref serviceTypeName, value, nameof(ServiceTypeName)))
                    DataContext = GetServiceFromName();
            }
        }

        /// <summary>
        /// Returns Undefined for a null or empty name and null when Type.GetType can't resolve the
        /// name. Otherwise it returns the service from ServiceProvider.Current, or null when there
        /// is no current provider.
        /// </summary>
        private object GetServiceFromName()
        {
            if (String.IsNullOrEmpty(serviceTypeName))
            {
                return BindingValue.Undefined;
            }
            var serviceType = Type.GetType(serviceTypeName);
            if (serviceType != null)
            {
                return ServiceProvider.Current?.GetService(serviceType);
            }
            return null;
        }

        public IList<BindingDescription> BindingDescriptions
        {
            get => bindingDescriptions;
            // Unregisters every old description, clearing its binding, before detaching the old
            // collection's handlers. It then registers the new list's descriptions, applying their
            // bindings, before attaching its handlers. Assigning the same reference does nothing,
            // and null is accepted on either side.
            private set
            {
                if (ReferenceEquals(bindingDescriptions, value))
                    return;

                UnregisterBindingDescriptions();
                if (bindingDescriptions is INotifyCollectionChanged oldNotifyCollection)
                    oldNotifyCollection.CollectionChanged -= OnBindingDescriptionsChangedHandler;
                if (bindingDescriptions is INotifyCollectionClearing oldNotifyCollectionClearing)
                    oldNotifyCollectionClearing.CollectionClearing -= OnBindingDescriptionsClearingHandler;
                bindingDescriptions = value;
                RegisterBindingDescriptions();
                if (bindingDescriptions is INotifyCollectionChanged newNotifyCollection)
                    newNotifyCollection.CollectionChanged += OnBindingDescriptionsChangedHandler;
                if (bindingDescriptions is INotifyCollectionClearing newNotifyCollectionClearing)
                    newNotifyCollectionClearing.CollectionClearing += OnBindingDescriptionsClearingHandler;
            }
        }

        /// <summary>
        /// Remove and Replace unregister old items before Add and Replace register new ones, so a
        /// replaced description's binding is cleared before its successor is applied; Reset isn't
        /// handled here, clearing goes through the CollectionClearing handler.
        /// </summary>
        private void OnBindingDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                for (var i = 0; i < e.OldItems.Count; ++i)
                    UnregisterBindingDescription(e.OldItems[i] as BindingDescription);
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                for (var i = 0; i < e.NewItems.Count; ++i)
                    RegisterBindingDescription(e.NewItems[i] as BindingDescription);
            }
        }

        private void OnBindingDescriptionsClearing(object sender, EventArgs e)
        {
            UnregisterBindingDescriptions();
        }

        public event EventHandler<BindingDescriptionPropertyChangedEventArgs> BindingDescriptionChanging;

        private void OnBindingDescriptionPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            BindingDescriptionChanging?.Invoke(this, new BindingDescriptionPropertyChangedEventArgs((BindingDescription)sender, e.PropertyName));
        }

        public event EventHandler<BindingDescriptionPropertyChangedEventArgs> BindingDescriptionChanged;

        /// <summary>
        /// A DebugWatch change only adds or removes the description from the bindings debugger. A
        /// DebugFlags change only copies the flags onto the active binding, if one exists. Every
        /// other property, and DebugFlags with no active binding, reapplies the binding.
        /// BindingDescriptionChanged is raised in every case, after any reapply.
        /// </summary>
        private void OnBindingDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var bindingDescription = (BindingDescription)sender;
            var shouldApplyBinding = true;
            if (e.PropertyName.Equals(nameof(BindingDescription.DebugWatch)))
            {
                if (bindingDescription.DebugWatch)
                {
                    UnityBindingSystem.Current.BindingsDebugger?.Watch(this, bindingDescription);
                }
                else
                {
                    UnityBindingSystem.Current.BindingsDebugger?.Unwatch(this, bindingDescription);
                }
                shouldApplyBinding = false;
            }
            if (e.PropertyName.Equals(nameof(BindingDescription.DebugFlags)))
            {
                var binding = GetActiveBinding(bindingDescription);
                if (binding != null)
                {
                    binding.DebugFlags = bindingDescription.DebugFlags;
                    shouldApplyBinding = false;
                }
            }
            if (shouldApplyBinding)
            {
                ApplyBinding(bindingDescription);
            }
            BindingDescriptionChanged?.Invoke(this, new BindingDescriptionPropertyChangedEventArgs((BindingDescription)sender, e.PropertyName));
        }

        private NotifyCollectionChangedEventHandler OnBindingDescriptionsChangedHandler => onBindingDescriptionsChangedHandler ?? (onBindingDescriptionsChangedHandler = OnBindingDescriptionsChanged);
        private EventHandler<EventArgs> OnBindingDescriptionsClearingHandler => onBindingDescriptionsClearingHandler ?? (onBindingDescriptionsClearingHandler = OnBindingDescriptionsClearing);
        private PropertyChangingEventHandler OnBindingDescriptionPropertyChangingHandler => onBindingDescriptionPropertyChangingHandler ?? (onBindingDescriptionPropertyChangingHandler = OnBindingDescriptionPropertyChanging);
        private PropertyChangedEventHandler OnBindingDescriptionPropertyChangedHandler => onBindingDescriptionPropertyChangedHandler ?? (onBindingDescriptionPropertyChangedHandler = OnBindingDescriptionPropertyChanged);

        public Bindings()
        {
            bindings = new BindingsCollection(this);
        }

        /// <summary>
        /// Start and Update both call Initialize, which does its work once; with ExecuteInEditMode,
        /// Update also covers the editor and the reset done by OnAfterDeserialize.
        /// </summary>
        private void Start()
        {
            Initialize();
        }

        private void Update()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes data binding in this component.
        /// </summary>
        /// <returns><b>true</b>, if data binding was initialized by this call; <b>false</b>, if it had
        /// already been initialized.</returns>
        public bool Initialize()
        {
            if (initialized)
            {
                return false;
            }
            initialized = true;
            // A stored source type outside the enum is replaced: Inherited when neither Unity
            // object field is set, otherwise UnityComponent with the component preferred over the
            // plain object; a changed SourceType also assigns DataContext, which marks it as set.
            if (!Enum.IsDefined(typeof(DataContextSourceType), sourceType))
            {
                if (!unityObjectDataContext && !unityObjectDataContextComponent)
                {
                    SourceType = DataContextSourceType.Inherited;
                }
                else
                {
                    SourceType = DataContextSourceType.UnityComponent;
                    DataContext = unityObjectDataContextComponent ?? unityObjectDataContext;
                }
            }
            // Unless DataContext was assigned since the last deserialization, it is restored from
            // the serialized component, then the Unity object, then the service type name; with
            // all of them empty, GetServiceFromName yields Undefined.
            if (!hasDataContextBeenSet)
            {
                if (unityObjectDataContextComponent)
                {
                    DataContext = unityObjectDataContextComponent;
                }
                else if (unityObjectDataContext)
                {
                    DataContext = unityObjectDataContext;
                }
                else
                {
                    DataContext = GetServiceFromName();
                }
            }
            // An Undefined context here forces the Inherited source type, and if the type changes
            // its handler assigns Undefined to DataContext again.
            if (DataContext == BindingValue.Undefined)
            {
                SourceType = DataContextSourceType.Inherited;
            }
            // Assigning the list registers and applies every description.
            CreateBindingDescriptionsList();
            return true;
        }

        protected override void OnDestroy()
        {
            // The list field is nulled directly after every description is unregistered and its
            // binding cleared; the bindings collection is then disposed and nulled.
            base.OnDestroy();
            if (BindingDescriptions != null)
            {
                UnregisterBindingDescriptions();
                bindingDescriptions = null;
            }
            if (bindings != null)
            {
                bindings.Dispose();
                bindings = null;
            }
        }

        private void CreateBindingDescriptionsList()
        {
            // After destruction no list is created, so no bindings are applied.
            if (IsDestroyed)
                return;
            BindingDescriptions = new NotifyList<BindingDescription>(serializedBindingDescriptions);
        }

        // Registers / unregisters binding descriptions

        private void RegisterBindingDescriptions()
        {
            if (BindingDescriptions == null)
                return;
            for (var i = 0; i < BindingDescriptions.Count; ++i)
                RegisterBindingDescription(BindingDescriptions[i]);
        }

        /// <summary>
        /// Initializes the description, applies its binding, then subscribes to its property
        /// notifications and, if DebugWatch is set, adds it to the bindings debugger; null entries
        /// are skipped.
        /// </summary>
        private void RegisterBindingDescription(BindingDescription bindingDescription)
        {
            if (bindingDescription == null)
                return;
            bindingDescription.Initialize(null);
            ApplyBinding(bindingDescription);
            bindingDescription.PropertyChanging += OnBindingDescriptionPropertyChangingHandler;
            bindingDescription.PropertyChanged += OnBindingDescriptionPropertyChangedHandler;
            if (bindingDescription.DebugWatch)
            {
                UnityBindingSystem.Current.BindingsDebugger?.Watch(this, bindingDescription);
            }
        }

        private void UnregisterBindingDescriptions()
        {
            if (BindingDescriptions == null)
                return;
            for (var i = 0; i < BindingDescriptions.Count; ++i)
                UnregisterBindingDescription(BindingDescriptions[i]);
        }

        /// <summary>
        /// Reverses RegisterBindingDescription: clears the binding, detaches both handlers and
        /// removes any debugger watch.
        /// </summary>
        private void UnregisterBindingDescription(BindingDescription bindingDescription)
        {
            if (bindingDescription == null)
                return;
            ClearBinding(bindingDescription);
            bindingDescription.PropertyChanging -= OnBindingDescriptionPropertyChangingHandler;
            bindingDescription.PropertyChanged -= OnBindingDescriptionPropertyChangedHandler;
            if (bindingDescription.DebugWatch)
            {
                UnityBindingSystem.Current.BindingsDebugger?.Unwatch(this, bindingDescription);
            }
        }

        // Applying / clearing bindings

        private void ApplyBindings()
        {
            if (BindingDescriptions == null)
                return;
            for (var i = 0; i < BindingDescriptions.Count; ++i)
            {
                var bindingDescription = BindingDescriptions[i];
                ApplyBinding(bindingDescription);
            }
        }

        /// <summary>
        /// Clears any previous binding first, so each description has at most one active binding
        /// and a reapply removes the binding at its old target. It then stops without binding if
        /// the description is invalid, the component is disabled, no target resolves, or
        /// CreateBinding returns null.
        /// </summary>
        private void ApplyBinding(BindingDescription bindingDescription)
        {
            using (BindingSystem.Current?.Profiler?.Capture(ApplyBindingProfileId))
            {
                try
                {
                    ClearBinding(bindingDescription);
                    if (!bindingDescription.IsValid(Logger))
                    {
                        Logger.Trace("Binding description \"{0}\" is not valid. Binding not created.",
                                     bindingDescription);
                        return;
                    }
                    if (!IsEnabled)
                    {
                        Logger.Trace("Binding description \"{0}\" is not enabled. Binding not created.",
                                     bindingDescription);
                        return;
                    }
                    var target = bindingDescription.GetBindingTarget();
                    if (target == null)
                    {
                        Logger.Trace("Binding description \"{0}\" does not have a valid target. Binding not created.",
                            bindingDescription);
                        return;
                    }
                    var binding = bindingDescription.CreateBinding(gameObject, Logger);
                    if (binding == null)
                    {
                        Logger.Error("Binding description \"{0}\" failed to create a binding. Binding not set.",
                                     bindingDescription);
                        return;
                    }
                    SetBinding(target, binding);
                    // Recorded so ClearBinding removes the binding at this target even if the
                    // description's target settings change later.
                    bindingDescription.ActiveBindingTarget = target;
                    Logger.Trace("Applied binding for \"{0}\".", bindingDescription);
                    OnBindingApplied(new BindingDescriptionAppliedEventArgs(bindingDescription, binding));
                }
                catch (BindingPathParseException e)
                {
                    // Always fail silently in editor mode if path is invalid
                    if (!IsEditorAttached)
                    {
                        Logger.Error("Failed to apply binding for \"{0}.{1}\", path \"{2}\": {3}",
                            bindingDescription.TargetComponent?.GetType().FullName,
                            bindingDescription.TargetComponentProperty,
                            bindingDescription.Path,
                            e);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception is logged regardless of the editor state and, like a
                    // parse failure, is not rethrown.
                    Logger.Error("Failed to apply binding for \"{0}.{1}\", path \"{2}\": {3}",
                        bindingDescription.TargetComponent?.GetType().FullName,
                        bindingDescription.TargetComponentProperty,
                        bindingDescription.Path,
                        e);
                }
            }
        }

        private void ClearBindings()
        {
            if (BindingDescriptions == null)
                return;
            for (var i = 0; i < BindingDescriptions.Count; ++i)
            {
                var bindingDescription = BindingDescriptions[i];
                ClearBinding(bindingDescription);
            }
        }

        /// <summary>
        /// Uses the target recorded by ApplyBinding instead of resolving it again; with no recorded
        /// target it returns without raising BindingCleared.
        /// </summary>
        private void ClearBinding(BindingDescription bindingDescription)
        {
            using (BindingSystem.Current?.Profiler?.Capture(ClearBindingProfileId))
            {
                var target = bindingDescription.ActiveBindingTarget;
                if (target == null)
                    return;
                bindings.ClearBinding(target);
                bindingDescription.ActiveBindingTarget = null;
                Logger.Trace("Clearing binding for \"{0}\".", bindingDescription);
                OnBindingCleared(new BindingDescriptionEventArgs(bindingDescription));
            }
        }

        /// <summary>
        /// Refresh all bindings.
        /// </summary>
        public void Refresh()
        {
            // Setting null unregisters and clears every current description; after each serialized
            // description refreshes, a new NotifyList is assigned, which registers and applies
            // them again.
            BindingDescriptions = null;
            foreach (var serializedBindingDescription in serializedBindingDescriptions)
            {
                serializedBindingDescription.Refresh();
            }
            CreateBindingDescriptionsList();
        }

        /// <summary>
        /// Occurs when <see cref="UpdateBindings(UnityUpdateBindingsContext)"/> is called.
        /// </summary>
        public event EventHandler<BindingsUpdatedEventArgs> BindingsUpdated;

        /// <summary>
        /// Raises the <see cref="BindingsUpdated"/> event.
        /// </summary>
        protected virtual void OnBindingsUpdated(BindingsUpdatedEventArgs args)
        {
            BindingsUpdated?.Invoke(this, args);
        }

        /// <summary>
        /// The cast makes overload resolution pick UpdateBindings(UpdateBindingsContext), which
        /// forwards to the bindings collection; BindingsUpdated is raised afterwards, inside the
        /// profiler region.
        /// </summary>
        public void UpdateBindings(UnityUpdateBindingsContext context)
        {
            using (BindingSystem.Current?.Profiler?.Capture(UpdateBindingsProfileId))
            {
                UpdateBindings(context as UpdateBindingsContext);
                OnBindingsUpdated(new BindingsUpdatedEventArgs(context));
            }
        }

        /// <summary>
        /// Occurs when a binding is applied to the component property.
        /// </summary>
        public event EventHandler<BindingDescriptionAppliedEventArgs> BindingApplied;

        /// <summary>
        /// Raises the <see cref="BindingApplied"/> event.
        /// </summary>
        protected virtual void OnBindingApplied(BindingDescriptionAppliedEventArgs args)
        {
            BindingApplied?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when a binding is removed from the component property.
        /// </summary>
        public event EventHandler<BindingDescriptionEventArgs> BindingCleared;

        /// <summary>
        /// Raises the <see cref="BindingCleared"/> event.
        /// </summary>
        protected virtual void OnBindingCleared(BindingDescriptionEventArgs args)
        {
            BindingCleared?.Invoke(this, args);
        }

        /// <summary>
        /// Gets the <see cref="Binding"/> object for a specified <see cref="IBindingTarget"/>.
        /// </summary>
        /// <param name="target">The target to get the <see cref="Binding"/> object for. </param>
        /// <returns>The <see cref="Binding"/> object.</returns>
        public BindingBase GetBinding(IBindingTarget target)
        {
            return bindings.GetBinding(target);
        }

        /// <summary>
        /// Sets the <see cref="Binding"/> object for a specified <see cref="IBindingTarget"/>.
        /// </summary>
        /// <param name="target">The <see cref="IBindingTarget"/> to set the <see cref="Binding"/> object for.
        /// </param>
        /// <param name="binding">The <see cref="Binding"/> object.</param>
        public void SetBinding(IBindingTarget target, BindingBase binding)
        {
            bindings.SetBinding(target, binding);
        }

        public void UpdateBindings(UpdateBindingsContext context)
        {
            bindings.UpdateBindings(context);
        }

        /// <summary>
        /// Resolves the description's current target rather than its ActiveBindingTarget, returning
        /// null when it has none.
        /// </summary>
        public BindingBase GetActiveBinding(BindingDescription bindingDescription)
        {
            var target = bindingDescription.GetBindingTarget();
            if (target == null)
            {
                return null;
            }
            return GetBinding(target);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Unity calls this after loading serialized fields; resetting both flags makes the
            // next Start or Update run Initialize again and restore the data context from the
            // serialized fields.
            hasDataContextBeenSet = initialized = false;
        }
    }
}
