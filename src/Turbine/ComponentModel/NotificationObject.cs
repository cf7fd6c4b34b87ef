/*
 * A base for objects that announce property changes. On a real change, SetProperty raises
 * PropertyChanging, stores the value, runs the optional onChange with the old and new value, and
 * then raises PropertyChanged. CallerMemberName fills the name from the calling setter when it is
 * omitted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace Turbine.ComponentModel
{
	public class NotificationObject : INotifyPropertyChanged, INotifyPropertyChanging
	{
		/// <summary>
		/// Uses the type's default equality comparer. Setting 5 over 5 returns false and raises
		/// nothing, so a setter can use the result to do extra work only on real changes.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null, Action<T, T> onChange = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			// Raised before storage is written, so listeners can still read the old value from the
			// property.
			RaisePropertyChanging(propertyName);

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
		/// A null array throws ArgumentNullException, and each name gets its own event in order.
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

		protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
			RaisePropertyChanged(propertyName);
		}

		public event PropertyChangingEventHandler PropertyChanging;

		protected void RaisePropertyChanging(string propertyName)
		{
			if (this.PropertyChanging != null)
			{
				this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
	}
}
