/*
 * A change token that listens to PropertyChanged on a source and raises Changed only for events
 * naming PropertyName. It subscribes on construction and unsubscribes on disposal.
 */
using System;
using System.ComponentModel;

namespace Turbine.ComponentModel
{
	public class NotifyPropertyChangedToken : DisposableObject, IChangeToken
	{
		public INotifyPropertyChanged Source
		{
			get;
			private set;
		}

		public string PropertyName
		{
			get;
			private set;
		}

		public NotifyPropertyChangedToken(INotifyPropertyChanged source, string propertyName)
		{
			Guard.Argument.IsNotNull(source, "source");

			Source = source;
			Source.PropertyChanged += OnPropertyChanged;
			PropertyName = propertyName;
		}

		protected override void OnDisposed()
		{
			Source.PropertyChanged -= OnPropertyChanged;
			Source = null;

			base.OnDisposed();
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// An exact ordinal comparison. A null PropertyName matches only events whose name is
			// null, and an empty event name does not match a non-empty PropertyName.
			if (string.Equals(e.PropertyName, PropertyName))
			{
				OnChanged(EventArgs.Empty);
			}
		}

		public event EventHandler<EventArgs> Changed;

		protected virtual void OnChanged(EventArgs args)
		{
			if (this.Changed != null)
			{
				this.Changed(this, args);
			}
		}
	}
}
