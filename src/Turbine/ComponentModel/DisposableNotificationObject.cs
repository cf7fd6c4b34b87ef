/*
 * Gives a disposable object property-change notification. SetProperty writes a backing field only
 * when the new value differs, runs a callback, then raises PropertyChanged. The
 * RaisePropertyChanged overloads take one name, prepared args, several names, or a property
 * expression that PropertySupport resolves to a name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Turbine.ComponentModel
{
	public class DisposableNotificationObject : DisposableObject, INotifyPropertyChanged
	{
		/// <summary>
		/// This overload skips the disposed check. It calls beforeChangeNotify with no null check,
		/// so callers must pass one. The callback runs after the new value is stored.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, string propertyName, Action beforeChangeNotify)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			storage = value;

			beforeChangeNotify();
			RaisePropertyChanged(propertyName);

			return true;
		}

		/// <summary>
		/// Throws through CheckDisposed once disposed. It compares with object.Equals, which boxes
		/// value types. onChange receives the old and new value before any PropertyChanged listener
		/// runs.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, string propertyName, Action<T, T> onChange = null)
		{
			CheckDisposed();

			if (object.Equals(storage, value))
			{
				return false;
			}

			T oldValue = storage;
			storage = value;

			if (onChange != null)
			{
				onChange(oldValue, value);
			}

			RaisePropertyChanged(propertyName);

			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected void RaisePropertyChanged(PropertyChangedEventArgs args)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, args);
			}
		}

		/// <summary>
		/// Raises one event per name, in array order. A null array throws ArgumentNullException,
		/// and an empty one raises nothing.
		/// </summary>
		protected void RaisePropertyChanged(params string[] propertyNames)
		{
			if (propertyNames == null)
			{
				throw new ArgumentNullException("propertyNames");
			}

			foreach (string propertyName in propertyNames)
			{
				RaisePropertyChanged(propertyName);
			}
		}

		protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
		{
			string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
			RaisePropertyChanged(propertyName);
		}
	}
}
