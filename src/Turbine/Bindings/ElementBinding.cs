/*
 * Binds to one indexed element of Source through an IElementAccessor from the binding system's
 * accessor provider. The accessor, element type, default mode and change token are built lazily on
 * first access to ElementAccessor, and a change to Source or Index discards them. While the
 * effective mode is OneWay or TwoWay, the change token reports source changes, and they surface as
 * ValueChanged.
 */
using System;
using System.Linq;
using Turbine.ComponentModel;
using Turbine.Reflection;

namespace Turbine.Bindings
{
    public class ElementBinding : SingleSourceDataBinding
    {
        public static readonly IBindingTarget IndexProperty = PropertyBindingTarget.Register<ElementBinding>("Index");

        public override Type TargetType
        {
            // Set only when the accessor is rebuilt, so it stays null until ElementAccessor is
            // first accessed.
            get { return TargetTypeInternal; }
        }

        protected Type TargetTypeInternal { get; set; }

        #region Index

        private int index;

        public int Index
        {
            get { return index; }
            set { SetProperty(ref index, value, "Index", OnIndexChanged); }
        }

        /// <summary>
        /// Dropping the cached argument array and the accessor makes the next read use the new
        /// index.
        /// </summary>
        private void OnIndexChanged(int oldValue, int newValue)
        {
            indexArguments = null;
            InvalidateElementAccessor();
        }

        #endregion

        #region IndexArguments
        private object[] indexArguments;

        private object[] IndexArguments
        {
            // A one-element array holding Index is built on first use and reused; OnIndexChanged
            // resets it so it never holds a stale index.
            get { return indexArguments ?? (indexArguments = new object[] { Index }); }
        }
        #endregion

        #region ElementAccessor
        public IElementAccessor ElementAccessor
        {
            get
            {
                // After a rebuild this is never null, because a missing provider result is
                // replaced by ElementAccessor.Noop.
                if (ElementAccessorInternal == null)
                    RebuildElementAccessor();

                return ElementAccessorInternal;
            }
        }

        private IElementAccessor elementAccessorInternal;

        public IElementAccessor ElementAccessorInternal
        {
            get { return elementAccessorInternal; }
            set
            {
                // Assigning the same accessor again is ignored; a different value disposes the
                // previous accessor when it is IDisposable.
                if (elementAccessorInternal == value)
                    return;

                (elementAccessorInternal as IDisposable)?.Dispose();
                elementAccessorInternal = value;
            }
        }
        #endregion

        #region ChangeToken

        /// <summary>
        /// Used to notify changes on the source.
        /// </summary>
        private IChangeToken changeToken;

        private IChangeToken ChangeToken
        {
            get { return changeToken; }
            // The old token is unsubscribed and disposed before the new one is attached. The
            // handler delegate is created once and reused, so unsubscribing removes the exact
            // delegate that was added.
            set
            {
                if (changeToken == value)
                    return;

                if (changeToken != null)
                {
                    changeToken.Changed -= propertyChangedHandler;
                    changeToken.Dispose();
                }
                changeToken = value;
                if (changeToken != null)
                {
                    propertyChangedHandler = propertyChangedHandler ?? OnPropertyChanged;
                    changeToken.Changed += propertyChangedHandler;
                }
            }
        }

        private EventHandler<EventArgs> propertyChangedHandler;

        /// <summary>
        /// RaiseValueChanged re-evaluates and notifies only when the element's value differs from
        /// the cache.
        /// </summary>
        private void OnPropertyChanged(object sender, EventArgs e)
        {
            RaiseValueChanged();
        }

        #endregion

        protected override void OnDisposed()
        {
            ElementAccessorInternal = null;

            ChangeToken = null;
            propertyChangedHandler = null;

            base.OnDisposed();
        }

        public override string ToString()
        {
            return String.Format("ElementBinding({0})", Index);
        }

        public override void UpdateBindings(UpdateBindingsContext context)
        {
            if (IsDisposed)
                return;

            base.UpdateBindings(context);

            // After the bindings on this binding's own properties update (for example Index), the
            // value is re-evaluated so listeners see the effect.
            RaiseValueChanged();
        }

        protected void InvalidateElementAccessor()
        {
            ElementAccessorInternal = null;
            // The change token is left in place here and replaced on the next rebuild.
            InvalidateCachedValue();
        }

        protected void RebuildElementAccessor()
        {
            // The accessor is assigned first and is non-null, so the ElementAccessor reads on the
            // following lines do not trigger another rebuild.
            ElementAccessorInternal = BindingSystem.Current.AccessorProvider.GetElementAccessor(Source) ?? Turbine.Reflection.ElementAccessor.Noop;
            TargetTypeInternal = ElementAccessor.GetElementType(Source, IndexArguments);

            var defaultBindingModeAttribute = ElementAccessor.GetAttributes(Source)?.OfType<DefaultBindingModeAttribute>().FirstOrDefault();
            // A DefaultBindingModeAttribute on the element overrides the OneWay default; as a
            // direct DefaultMode assignment, it raises no mode-change event.
            DefaultMode = defaultBindingModeAttribute?.Mode ?? BindingMode.OneWay;

            // A token is created only for OneWay and TwoWay; other modes clear any existing token.
            ChangeToken = ShouldNotifyChanged ? ElementAccessor.CreateChangeToken(Source, IndexArguments) : null;
        }

        protected override void RegisterForSourceChanges()
        {
            ChangeToken = ElementAccessor.CreateChangeToken(Source, IndexArguments);
        }

        protected override void UnregisterForSourceChanges()
        {
            ChangeToken = null;
        }

        protected override void OnSourceChanged(object oldValue, object newValue)
        {
            // A new source may need a different accessor and element type, so both are discarded
            // and the cached value is invalidated.
            InvalidateElementAccessor();

            base.OnSourceChanged(oldValue, newValue);
        }

        protected override object GetRawValue()
        {
            // A null or Undefined source yields TargetNullValue as the raw value and never reaches
            // the accessor.
            if (Source == null || Source == BindingValue.Undefined)
                return TargetNullValue;

            return ElementAccessor.GetValue(Source, IndexArguments);
        }

        protected override void SetRawValue(object value)
        {
            // Writes go through the same accessor and index arguments used for reading.
            ElementAccessor.SetValue(Source, IndexArguments, value);
        }
    }
}
