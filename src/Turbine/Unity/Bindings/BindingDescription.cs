/*
 * Holds a Unity-serialized description of one data binding: how to find the source, the path, mode
 * and string format, an optional value converter with per-property values, and the target
 * component property. Unity restores the [SerializeField] fields, and OnAfterDeserialize clears
 * the initialized flag. The next Initialize, called directly or lazily from the
 * ConverterProperties getter, passes the string fields through StringLookup.Current and parses
 * each converter property's raw string into a typed Value. Every property setter goes through the
 * overridden SetProperty, which drops the cached validity result. CreateBinding first checks
 * IsValid, then builds the source and converter and passes them to Binding.Create.
 */
namespace Turbine.Unity.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Turbine.Bindings;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Unity.TypeConverters;
    using UnityEngine;
    using ILogger = Turbine.Logging.ILogger;

    using Guard = Turbine.Guard;
    using Component = UnityEngine.Component;

    /// <summary>
    /// Unity's serializer stores only the [SerializeField] fields; ISerializationCallbackReceiver
    /// lets the object reset its one-time initialization after each load.
    /// </summary>
    [Serializable]
    public class BindingDescription : NotificationObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Not serialized, so it starts false after every load. It makes Initialize run its lookups
        /// and parsing once per load.
        /// </summary>
        private bool initialized;

        [SerializeField]
        private BindingSourceType sourceType;

        [SerializeField]
        private UnityEngine.Object sourceUnityObject;

        [SerializeField]
        private Component sourceUnityComponent;

        [SerializeField]
        private string serviceTypeName;

        [SerializeField]
        private string ancestorType;

        /// <summary>
        /// Only checked for RelativeSource, where CalculateIsValid rejects values below zero.
        /// </summary>
        [SerializeField]
        private int ancestorLevel;

        [SerializeField]
        private string path;

        [SerializeField]
        private BindingMode mode;

        [SerializeField]
        private string stringFormat;

        [SerializeField]
        private string converterTypeName;

        /// <summary>
        /// When built by RefreshConverterProperties, holds one entry per readable and writable
        /// public instance property of the converter type, sorted by lowercased name.
        /// </summary>
        [SerializeField]
        private List<ConverterProperty> converterProperties;
        
        [SerializeField]
        private Component targetComponent;

        [SerializeField]
        private string targetComponentProperty;

        [SerializeField]
        private BindingDebugFlags debugFlags;

        [SerializeField]
        private bool debugWatch;

        /// <summary>
        /// Cached result of CalculateIsValid; null means it must be recomputed. Every successful
        /// SetProperty resets it to null.
        /// </summary>
        private bool? isValid;

        public BindingSourceType SourceType
        {
            get { return sourceType; }
            set { SetProperty(ref sourceType, value, "SourceType", OnSourceTypeChanged); }
        }

        /// <summary>
        /// Clears the object, component and service source fields on any change of source kind.
        /// Each clear is another SetProperty call. AncestorType and AncestorLevel are left as they
        /// are.
        /// </summary>
        private void OnSourceTypeChanged(BindingSourceType oldValue, BindingSourceType newValue)
        {
            SourceUnityObject = null;
            SourceUnityComponent = null;
            ServiceTypeName = null;
        }

        public UnityEngine.Object SourceUnityObject
        {
            get { return sourceUnityObject; }
            set { SetProperty(ref sourceUnityObject, value, "SourceUnityObject"); }
        }

        public Component SourceUnityComponent
        {
            get { return sourceUnityComponent; }
            set { SetProperty(ref sourceUnityComponent, value, "SourceUnityComponent"); }
        }

        public string ServiceTypeName
        {
            get { return serviceTypeName; }
            set { SetProperty(ref serviceTypeName, value, "ServiceTypeName"); }
        }

        public string AncestorType
        {
            get { return ancestorType; }
            set { SetProperty(ref ancestorType, value, "AncestorType"); }
        }

        public int AncestorLevel
        {
            get { return ancestorLevel; }
            set { SetProperty(ref ancestorLevel, value, "AncestorLevel"); }
        }

        public string Path
        {
            get { return path; }
            set { SetProperty(ref path, value, "Path"); }
        }

        public BindingMode Mode
        {
            get { return mode; }
            set { SetProperty(ref mode, value, "Mode"); }
        }

        public string StringFormat
        {
            get { return stringFormat; }
            set { SetProperty(ref stringFormat, value, "StringFormat"); }
        }

        public string ConverterTypeName
        {
            get { return converterTypeName; }
            set { SetProperty(ref converterTypeName, value, "ConverterTypeName", OnConverterTypeNameChanged); }
        }

        /// <summary>
        /// Rebuilds the converter property list for the new type, keeping values of properties
        /// whose names still match.
        /// </summary>
        private void OnConverterTypeNameChanged(string oldValue, string newValue)
        {
            RefreshConverterProperties();
        }

        /// <summary>
        /// Rebuilds with no preserved values, so every entry gets the result of GetDefaultValue for
        /// its property type.
        /// </summary>
        public void ResetConverterProperties()
        {
            RefreshConverterProperties(false);
        }

        /// <summary>
        /// Sets the list to null when the type name is null or empty, or when Type.GetType cannot
        /// resolve it. Otherwise it rebuilds the list only if the property names no longer match
        /// the current entries.
        /// </summary>
        private void RefreshConverterProperties(bool preserveValues = true)
        {
            if (string.IsNullOrEmpty(ConverterTypeName))
            {
                ConverterProperties = null;
            }
            else
            {
                Type converterType = Type.GetType(ConverterTypeName);
                if (converterType == null)
                {
                    ConverterProperties = null;
                }
                else
                {
                    // Maps each existing entry's name to the entry. This is null when values are
                    // not preserved or no list exists, which forces a rebuild below.
                    var currentConverterProperties = preserveValues ? ConverterProperties?.ToLookup(p => p.PropertyName) : null;


                    var properties = converterType
                            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .ToList();
                    // This list also counts read-only properties, which the built list leaves out.
                    // So a converter with any such property always fails the count match and is
                    // rebuilt, with values still carried over by name. Example: entries {A, B}
                    // against type properties {A, B, C} gives 3 != 2, so the list is rebuilt; A
                    // and B keep their values and C gets a default.
                    bool needsRefresh = currentConverterProperties == null || properties.Count != currentConverterProperties.Count;
                    if (!needsRefresh)
                    {
                        foreach (PropertyInfo i in properties)
                        {
                            // Counts match but a name differs (for example {A, B} against {A, X}),
                            // so the list is rebuilt.
                            if (!currentConverterProperties.Contains(i.Name))
                            {
                                needsRefresh = true;
                                break;
                            }
                        }
                    }

                    if (needsRefresh)
                    {
                        // Keeps only properties with both a getter and a setter. Sorting on the
                        // lowercased name makes the order case-insensitive: "Zoom", "alpha",
                        // "Beta" becomes alpha, Beta, Zoom.
                        ConverterProperties = converterType
                                                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                .Where(propertyInfo => propertyInfo.CanRead && propertyInfo.CanWrite)
                                                .Select(propertyInfo =>
                                                {
                                                    var pi = propertyInfo;
                                                    // Takes the first preserved entry's Value for the
                                                    // same name. A missing entry, or a preserved null,
                                                    // falls back to the property type's default.
                                                    object value = currentConverterProperties?[propertyInfo.Name]?.FirstOrDefault()?.Value ?? propertyInfo.PropertyType.GetDefaultValue();
                                                    return new
                                                    {
                                                        propertyInfo = pi,
                                                        value = value
                                                    };
                                                })
                                                .OrderBy(e => e.propertyInfo.Name.ToLowerInvariant())
                                                .Select(e => new ConverterProperty(converterType, e.propertyInfo.Name, e.value))
                                                .ToList();
                    }
                }
            }
        }

        /// <summary>
        /// The getter runs Initialize first, so raw values from serialization are parsed before
        /// callers read Value. The private setter moves event subscriptions between lists.
        /// </summary>
        public List<ConverterProperty> ConverterProperties
        {
            get
            {
                Initialize();
                return converterProperties;
            }
            private set
            {
                SetProperty(ref converterProperties, value, "ConverterProperties", OnConverterProperties);
            }
        }

        /// <summary>
        /// Unsubscribes every entry of the replaced list and subscribes every entry of the new one.
        /// Only the current entries then forward their changes.
        /// </summary>
        private void OnConverterProperties(List<ConverterProperty> oldValue, List<ConverterProperty> newValue)
        {
            if (oldValue != null)
            {
                foreach (ConverterProperty i in oldValue)
                {
                    i.PropertyChanging -= OnConverterPropertyChanging;
                    i.PropertyChanged -= OnConverterPropertyChanged;
                }
            }

            if (newValue != null)
            {
                foreach (ConverterProperty i in newValue)
                {
                    i.PropertyChanging += OnConverterPropertyChanging;
                    i.PropertyChanged += OnConverterPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change inside a converter entry is reported as one "ConverterPropertiesChild"
        /// notification on this object. It does not go through SetProperty, so the validity cache
        /// is not touched.
        /// </summary>
        private void OnConverterPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            RaisePropertyChanging("ConverterPropertiesChild");
        }

        private void OnConverterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("ConverterPropertiesChild");
        }

        public Component TargetComponent
        {
            get { return targetComponent; }
            set { SetProperty(ref targetComponent, value, "TargetComponent"); }
        }

        public string TargetComponentProperty
        {
            get { return targetComponentProperty; }
            set { SetProperty(ref targetComponentProperty, value, "TargetComponentProperty"); }
        }

        public BindingDebugFlags DebugFlags
        {
            get { return debugFlags; }
            set { SetProperty(ref debugFlags, value, "DebugFlags"); }
        }

        public bool DebugWatch
        {
            get { return debugWatch; }
            set { SetProperty(ref debugWatch, value, "DebugWatch"); }
        }

        internal IBindingTarget ActiveBindingTarget { get; set; }

        /// <summary>
        /// Runs once until the next deserialization. Each string field is re-read through
        /// StringLookup.Current and written back through its setter, so a changed value also raises
        /// notifications and clears the validity cache. A changed ConverterTypeName also rebuilds
        /// the converter list.
        /// </summary>
        public void Initialize(ILogger logger = null)
        {
            if (initialized)
            {
                return;
            }
            // Set before the assignments below because the ConverterTypeName setter can reach the
            // ConverterProperties getter. That getter calls Initialize again, and this flag makes
            // the call return at once instead of recursing.
            initialized = true;

            Path = StringLookup.Current.GetString(Path);
            AncestorType = StringLookup.Current.GetString(AncestorType);
            ConverterTypeName = StringLookup.Current.GetString(ConverterTypeName);
            ServiceTypeName = StringLookup.Current.GetString(ServiceTypeName);
            StringFormat = StringLookup.Current.GetString(StringFormat);
            TargetComponentProperty = StringLookup.Current.GetString(TargetComponentProperty);
            // Reads the field directly; the getter would only re-enter Initialize.
            if (converterProperties != null)
            {
                Type converterType = Type.GetType(ConverterTypeName);
                foreach (ConverterProperty converterProperty in converterProperties)
                {
                    converterProperty.Initialize();
                    converterProperty.ConverterType = converterType;

                    // Entries restored by Unity's serializer were never passed through the private
                    // setter, so their change events are wired here.
                    converterProperty.PropertyChanging += OnConverterPropertyChanging;
                    converterProperty.PropertyChanged += OnConverterPropertyChanged;

                    try
                    {
                        // Finds the property's value type through the binding system's accessor
                        // provider, then converts RawValue from a string with the matching Unity
                        // type converter. Any exception is caught: Value is left unchanged and an
                        // error is logged only when a logger was passed.
                        Type valueType = BindingSystem.Current.AccessorProvider.GetPropertyAccessorByType(converterType, converterProperty.PropertyName, BindingFlags.Public | BindingFlags.Instance).GetValueType(null);
                        TypeConverter valueTypeConverter = UnityTypeConverters.GetConverter(valueType);
                        converterProperty.Value = valueTypeConverter.ConvertFromString(converterProperty.RawValue);
                    }
                    catch
                    {
                        if (logger != null)
                        {
                            logger.Error("Failed to initialize converter property \"{0}.{1}\" with value: {2}", converterType, converterProperty.PropertyName, converterProperty.RawValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null without a target component or property name. Otherwise it looks up the
        /// target by the component's runtime type, not the declared field type.
        /// </summary>
        public IBindingTarget GetBindingTarget()
        {
            if (targetComponent == null || string.IsNullOrEmpty(TargetComponentProperty))
            {
                return null;
            }
            return UnityBindingSystem.Current.ComponentBindingTargetProvivder.GetBindingTarget(targetComponent.GetType(), TargetComponentProperty);
        }

        /// <summary>
        /// Computes validity at most once between changes; the cache is reset by SetProperty.
        /// </summary>
        public bool IsValid(ILogger logger = null)
        {
            if (!isValid.HasValue)
            {
                isValid = CalculateIsValid(logger);
            }
            return isValid.Value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which is traced when a logger is
        /// given. DataContext needs no source fields, and a source type matching no case passes the
        /// switch unchecked.
        /// </summary>
        private bool CalculateIsValid(ILogger logger = null)
        {
            if (TargetComponent == null)
            {
                if (logger != null)
                {
                    logger.Trace("Binding description \"{0}\" does not have a valid target component.", this);
                }
                return false;
            }

            if (string.IsNullOrEmpty(TargetComponentProperty))
            {
                if (logger != null)
                {
                    logger.Trace("Binding description \"{0}\" does not have a valid target component property.", this);
                }
                return false;
            }

            switch (SourceType)
            {
                case BindingSourceType.DataContext:
                    break;
                case BindingSourceType.RelativeSource:
                    // Only null is rejected here; an empty string passes, unlike the service and
                    // converter names below, which also reject empty.
                    if (AncestorType == null)
                    {
                        if (logger != null)
                        {
                            logger.Trace("Binding description \"{0}\" does not have a valid ancestor type.", this);
                        }
                        return false;
                    }
                    if (AncestorLevel < 0)
                    {
                        if (logger != null)
                        {
                            logger.Trace("Binding description \"{0}\" does not have a valid ancestor level.", this);
                        }
                        return false;
                    }
                    break;
                case BindingSourceType.UnityObject:
                    if (SourceUnityObject == null)
                    {
                        if (logger != null)
                        {
                            logger.Trace("Binding description \"{0}\" does not have a valid source unity object.", this);
                        }
                        return false;
                    }
                    break;
                case BindingSourceType.UnityComponent:
                    if (SourceUnityComponent == null)
                    {
                        if (logger != null)
                        {
                            logger.Trace("Binding description \"{0}\" does not have a valid source unity object component.", this);
                        }
                        return false;
                    }
                    break;
                case BindingSourceType.Service:
                    if (string.IsNullOrEmpty(ServiceTypeName))
                    {
                        if (logger != null)
                        {
                            logger.Trace("Binding description \"{0}\" does not have a valid source service name.", this);
                        }
                        return false;
                    }
                    break;
            }

            // A converter name must resolve through Type.GetType, so it needs to be a name that
            // this call can find.
            if (!string.IsNullOrEmpty(ConverterTypeName))
            {
                if (Type.GetType(ConverterTypeName) == null)
                {
                    if (logger != null)
                    {
                        logger.Trace("Binding description \"{0}\" does not have a valid converter type name.", this);
                    }
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(StringFormat))
            {
                if (!IsValidStringFormat(StringFormat))
                {
                    if (logger != null)
                    {
                        logger.Trace("Binding description \"{0}\" does not have a valid string format.", this);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws BindingException when IsValid is false. A Service source whose type cannot be
        /// resolved, or with no current ServiceProvider, leaves the source null.
        /// </summary>
        public BindingBase CreateBinding(GameObject gameObject, ILogger logger = null)
        {
            if (!IsValid(logger))
            {
                throw new BindingException("Binding description is not valid. Binding cannot be created.");
            }

            object source = null;

            switch (SourceType)
            {
                case BindingSourceType.DataContext:
                    DataContextSourceBinding dataContextSourceBinding = new DataContextSourceBinding();
                    // Captures the data context found from the game object's hierarchy at the
                    // moment the binding is created.
                    dataContextSourceBinding.SetDataContext(UnityBindingsHierarchyUtils.GetDataContextInfo(gameObject).DataContext);
                    source = dataContextSourceBinding;
                    break;
                case BindingSourceType.RelativeSource:
                    Type ancestorType = Type.GetType(AncestorType);
                    // Stores only the ancestor type and level; no ancestor is searched for here.
                    source = new RelativeSourceBinding
                    {
                        AncestorType = ancestorType,
                        AncestorLevel = AncestorLevel,
                    };
                    break;
                case BindingSourceType.UnityObject:
                    source = SourceUnityObject;
                    break;
                case BindingSourceType.UnityComponent:
                    source = SourceUnityComponent;
                    break;
                case BindingSourceType.Service:
                    Type type = Type.GetType(serviceTypeName);
                    if (type != null)
                    {
                        source = ServiceProvider.Current?.GetService(type);
                    }
                    break;
            }

            IValueConverter valueConverter = null;
            if (!string.IsNullOrEmpty(ConverterTypeName))
            {
                Type converterType = Type.GetType(ConverterTypeName);
                if (converterType != null)
                {
                    // Needs a public parameterless constructor. The "as" cast yields null when the
                    // type does not implement IValueConverter.
                    valueConverter = Activator.CreateInstance(converterType) as IValueConverter;
                    // The getter runs Initialize if it has not run yet, so each Value is already
                    // parsed from its raw string.
                    if (ConverterProperties != null)
                    {
                        foreach (ConverterProperty i in ConverterProperties)
                        {
                            // Entries whose property no longer exists on the converter type are
                            // skipped.
                            PropertyInfo j = converterType.GetProperty(i.PropertyName);
                            if (j != null)
                            {
                                j.SetValue(valueConverter, i.Value, null);
                            }
                        }
                    }
                }
            }

            BindingBase binding = Binding.Create(source, Path, Mode, valueConverter, stringFormat: StringFormat);
            binding.DebugFlags = DebugFlags;
            return binding;
        }

        /// <summary>
        /// Raises PropertyChanged for the names of every public property of the runtime type,
        /// without changing any value or the validity cache.
        /// </summary>
        public void Refresh()
        {
            string[] propertyNames = GetType().GetProperties().Select(p => p.Name).ToArray();
            RaisePropertyChanged(propertyNames);
        }

        /// <summary>
        /// Clears the validity cache only when the base call reports a change. Setting the same
        /// value keeps the cached result.
        /// </summary>
        protected override bool SetProperty<T>(ref T storage, T value, string propertyName, Action<T, T> onChange = null)
        {
            if (base.SetProperty(ref storage, value, propertyName, onChange))
            {
                isValid = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks brace pairing in a single pass. "{{" is an escaped brace, and a "{" must be
        /// closed by "}" with at least one character between. Any "}" outside a placeholder must be
        /// doubled. Examples: "{0:F2}" and "{{x}}" return true; "{}", "a}b", "{0{1}" and "{0"
        /// return false. Text inside braces is not otherwise checked.
        /// </summary>
        protected bool IsValidStringFormat(string stringFormat)
        {
            if (string.IsNullOrEmpty(stringFormat))
            {
                return true;
            }

            int i, openingBraceIndex = -1;
            bool openingBraceActive = false;
            for (i = 0; i < stringFormat.Length; ++i)
            {
                char c = stringFormat[i];
                switch (c)
                {
                    // A second "{" while one is open is an escape only when it directly follows
                    // the first. Example: in "{{", the second brace comes at index 1 with the
                    // opener at 0, so both are cleared.
                    case '{':       // Opening brace
                        if (openingBraceActive)
                        {
                            if (openingBraceIndex != i - 1)
                            {
                                return false;
                            }
                            openingBraceActive = false;
                            openingBraceIndex = -1;
                        }
                        else
                        {
                            openingBraceActive = true;
                            openingBraceIndex = i;
                        }
                        break;
                    case '}':       // Closing brace
                        if (openingBraceActive)
                        {
                            // An empty placeholder "{}" is rejected.
                            if (openingBraceIndex == i - 1)
                            {
                                return false;
                            }
                            openingBraceActive = false;
                        }
                        else
                        {
                            // Outside a placeholder, a "}" must be immediately followed by another
                            // "}"; the loop skips over that second brace.
                            ++i;
                            if (i >= stringFormat.Length)
                            {
                                return false;
                            }
                            if (stringFormat[i] != '}')
                            {
                                return false;
                            }
                        }
                        break;
                }
            }

            // A placeholder still open at the end, as in "value {0", fails.
            if (openingBraceActive)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives "TargetName.Property" with "(null)" for missing parts; it is used as the subject
        /// of the trace messages in CalculateIsValid.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}", TargetComponent?.name ?? "(null)", TargetComponentProperty ?? "(null)");
        }

        /// <summary>
        /// Unity calls this after loading the fields, so clearing the flag makes the next
        /// Initialize process the freshly loaded strings and raw values.
        /// </summary>
        public void OnAfterDeserialize()
        {
            initialized = false;
        }

        /// <summary>
        /// The interface requires this method; nothing needs preparing before Unity writes the
        /// fields.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }
    }
}
