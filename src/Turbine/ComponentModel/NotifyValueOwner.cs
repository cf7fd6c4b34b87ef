/*
 * Holds a value that the owner can set and that Provider exposes as the same nested object.
 * Setting Value goes through the provider, which raises its ValueChanged only when the value
 * differs. The owner forwards that event with itself as sender. It stays subscribed to the
 * provider only while it has handlers of its own.
 */
using System;

namespace Turbine.ComponentModel
{
	public class NotifyValueOwner<T> : IValueOwner<T>, INotifyValueChanged
	{
		private class NotifyValueOwnerProvider : IValueProvider<T>, INotifyValueChanged
		{
			public NotifyValueOwnerProvider()
			{
				this.Value = default(T);
			}

			public NotifyValueOwnerProvider(T initialValue)
			{
				this.Value = initialValue;
			}

			public void SetValue(T value)
			{
				// object.Equals treats two nulls as equal and compares boxed values, so assigning
				// an equal value raises nothing.
				if (object.Equals(this.Value, value))
				{
					return;
				}

				this.Value = value;

				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, EventArgs.Empty);
				}
			}

			public T Value
			{
				get;
				private set;
			}

			public event EventHandler<EventArgs> ValueChanged;
		}

		private NotifyValueOwnerProvider provider;
		private EventHandler<EventArgs> valueChanged;

		public NotifyValueOwner()
		{
			provider = new NotifyValueOwnerProvider();
		}

		public NotifyValueOwner(T initialValue)
		{
			provider = new NotifyValueOwnerProvider(initialValue);
		}

		public IValueProvider<T> Provider
		{
			get { return this.provider; }
		}

		public T Value
		{
			get { return this.provider.Value; }
			set { this.provider.SetValue(value); }
		}

		public event EventHandler<EventArgs> ValueChanged
		{
			add
			{
				// Hooks the provider only on the first handler, so there is at most one provider
				// subscription however many handlers are added.
				bool wasSubscribed = this.valueChanged != null;

				valueChanged += value;

				if (!wasSubscribed && this.valueChanged != null)
				{
					this.provider.ValueChanged += OnProviderValueChanged;
				}
			}
			remove
			{
				bool wasSubscribed = this.valueChanged != null;

				valueChanged -= value;

				// Unhooks when the last handler leaves, so the provider stops referencing this
				// owner.
				if (wasSubscribed && this.valueChanged == null)
				{
					this.provider.ValueChanged -= OnProviderValueChanged;
				}
			}
		}

		private void OnProviderValueChanged(object sender, EventArgs e)
		{
			if (this.valueChanged != null)
			{
				this.valueChanged(this, EventArgs.Empty);
			}
		}
	}
}
