using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Turbine.ComponentModel;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Unity
{
	/// <summary>
	/// A <see cref="MonoBehaviour"/> that notifies listeners when its properties change, as
	/// <see cref="Turbine.ComponentModel.NotificationObject"/> does: changing before the store,
	/// changed after it.
	/// </summary>
	public class NotificationMonoBehaviour : MonoBehaviour, INotifyPropertyChanged, INotifyPropertyChanging
	{
		private ILogger logger;

		/// <summary>
		/// Gets the logger named after the component's runtime type.
		/// </summary>
		protected ILogger Logger
		{
			get { return logger ?? (logger = LogManager.GetLogger(GetType())); }
		}

		/// <summary>
		/// Gets a value indicating whether Unity has destroyed the component.
		/// </summary>
		protected bool IsDestroyed { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null, Action<T, T> onValueChanged = null)
		{
			// Equal values raise neither event and return false.
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			RaisePropertyChanging(propertyName);

			T oldValue = storage;
			storage = value;

			// Runs after the store and before PropertyChanged, with the old and new values.
			onValueChanged?.Invoke(oldValue, value);

			RaisePropertyChanged(propertyName);

			return true;
		}

		protected bool SetProperty<T>(ref T storage, T value, string propertyName, Action onChange)
		{
			return SetProperty(ref storage, value, propertyName, (oldValue, newValue) => onChange?.Invoke());
		}

		protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> propertyExpression)
		{
			return SetProperty(ref storage, value, PropertySupport.ExtractPropertyName(propertyExpression));
		}

		public void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			RaisePropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
		}

		protected void RaisePropertyChanging(string propertyName)
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}

		/// <summary>
		/// Drops every listener when Unity destroys the component.
		/// </summary>
		protected virtual void OnDestroy()
		{
			IsDestroyed = true;
			PropertyChanged = null;
			PropertyChanging = null;
		}
	}
}
