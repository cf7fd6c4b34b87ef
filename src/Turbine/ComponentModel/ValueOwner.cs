/*
 * Keeps a value in a private nested provider and hands that provider out as a read-only view: the
 * owner can set Value, while holders of Provider can only read it. Owner and provider share one
 * state, so a set through the owner shows through every Provider reference.
 */
namespace Turbine.ComponentModel
{
    public class ValueOwner<T> : IValueOwner<T>
    {
        class ValueOwnerProvider : IValueProvider<T>
        {
            public ValueOwnerProvider()
            {
                Value = default(T);
            }

            public ValueOwnerProvider(T initialValue)
            {
                Value = initialValue;
            }

            public void SetValue(T value)
            {
                Value = value;
            }

            public T Value
            {
                get;
                private set;
            }
        }

        private ValueOwnerProvider provider;

        public ValueOwner()
        {
            provider = new ValueOwnerProvider();
        }

        public ValueOwner(T initialValue)
        {
            provider = new ValueOwnerProvider(initialValue);
        }

        public IValueProvider<T> Provider
        {
            get { return provider; }
        }

        public T Value
        {
            get { return provider.Value; }
            set { provider.SetValue(value); }
        }
    }
}
