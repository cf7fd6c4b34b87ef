/*
 * Each check returns silently on success. On failure it builds the message through Format and
 * falls back to a built-in default when no message is given. Argument checks attach the parameter
 * name to the exception; State checks carry only a message.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Turbine
{
	/// <summary>
	/// Checks of arguments (<see cref="Argument"/>) and of object state (<see cref="State"/>). A failed
	/// argument check throws an <see cref="ArgumentException"/> of the matching kind; a failed state
	/// check throws an <see cref="InvalidOperationException"/>. Messages may carry format arguments.
	/// </summary>
	public static class Guard
	{
		/// <summary>
		/// Thrown when an argument that must be set is null.
		/// </summary>
		public class ArgumentNullException : System.ArgumentNullException
		{
			/// <summary>
			/// A null message is replaced by default text, so the exception always carries one.
			/// </summary>
			public ArgumentNullException(string paramName, string message)
				: base(paramName, message ?? "Value cannot be null.")
			{
			}
		}

		private static string Format(string message, object[] args)
		{
			// Without format arguments the message is returned as is, so a message containing
			// braces does not make string.Format throw, and a null message stays null for the
			// callers' defaults.
			if (message == null || args == null || args.Length == 0)
			{
				return message;
			}

			// Invariant culture keeps numbers and dates in messages the same on every device
			// locale.
			return string.Format(CultureInfo.InvariantCulture, message, args);
		}

		public static class Argument
		{
			public static void IsNotNull(object value, string name, string message = null, params object[] args)
			{
				if (value == null)
				{
					throw new ArgumentNullException(name, Format(message, args));
				}
			}

			public static void IsNotNullOrEmpty(string value, string name, string message = null, params object[] args)
			{
				// The null check runs first so value.Length cannot throw, and a null string gives
				// ArgumentNullException rather than ArgumentException.
				IsNotNull(value, name, message, args);
				if (value.Length == 0)
				{
					throw new ArgumentException(Format(message, args) ?? "Value cannot be empty.", name);
				}
			}

			public static void IsNotNullOrEmpty(IEnumerable value, string name, string message = null, params object[] args)
			{
				IsNotNull(value, name, message, args);
				// Only the first element is read, so a lazy or large sequence is not enumerated in
				// full, and the enumerator is disposed even if MoveNext throws.
				var enumerator = value.GetEnumerator();
				bool any;
				try
				{
					any = enumerator.MoveNext();
				}
				finally
				{
					(enumerator as IDisposable)?.Dispose();
				}

				if (!any)
				{
					throw new ArgumentException(Format(message, args) ?? "Collection cannot be empty.", name);
				}
			}

			public static void IsTrue(bool condition, string name, string message = null, params object[] args)
			{
				if (!condition)
				{
					throw new ArgumentException(Format(message, args) ?? "Condition must be true.", name);
				}
			}

			public static void IsFalse(bool condition, string name, string message = null, params object[] args)
			{
				if (condition)
				{
					throw new ArgumentException(Format(message, args) ?? "Condition must be false.", name);
				}
			}

			public static void IsInRange<T>(T value, T min, T max, string name, string message = null, params object[] args)
				where T : IComparable<T>
			{
				// Both bounds are inclusive: with min 1 and max 5, a value of 5 passes and 6
				// fails, and the failing value is passed to the exception.
				if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
				{
					throw new ArgumentOutOfRangeException(name, value,
						Format(message, args) ?? string.Format(CultureInfo.InvariantCulture, "Value must be between {0} and {1}.", min, max));
				}
			}

			public static void IsGreaterThanZero<T>(T value, string name, string message = null, params object[] args)
				where T : struct, IComparable<T>
			{
				// default(T) is zero for numeric structs and TimeSpan.Zero for TimeSpan, so 0 is
				// rejected here but accepted by the check at 875.
				if (value.CompareTo(default(T)) <= 0)
				{
					throw new ArgumentOutOfRangeException(name, value, Format(message, args) ?? "Value must be greater than zero.");
				}
			}

			public static void IsGreaterThanOrEqualToZero<T>(T value, string name, string message = null, params object[] args)
				where T : struct, IComparable<T>
			{
				if (value.CompareTo(default(T)) < 0)
				{
					throw new ArgumentOutOfRangeException(name, value, Format(message, args) ?? "Value must not be negative.");
				}
			}

			public static void IsAssignableTo<T>(object value, string name, string message = null, params object[] args)
			{
				// Uses the is operator, so a null value always fails, even when T is a reference
				// or nullable type.
				if (!(value is T))
				{
					throw new ArgumentException(
						Format(message, args) ?? string.Format(CultureInfo.InvariantCulture, "Value must be assignable to {0}.", typeof(T)), name);
				}
			}
		}

		public static class State
		{
			public static void IsTrue(bool condition, string message = null, params object[] args)
			{
				if (!condition)
				{
					throw new InvalidOperationException(Format(message, args) ?? "Condition must be true.");
				}
			}

			public static void IsFalse(bool condition, string message = null, params object[] args)
			{
				if (condition)
				{
					throw new InvalidOperationException(Format(message, args) ?? "Condition must be false.");
				}
			}

			public static void IsNotNull(object value, string message = null, params object[] args)
			{
				if (value == null)
				{
					throw new InvalidOperationException(Format(message, args) ?? "Value must not be null.");
				}
			}

			public static void IsNull(object value, string message = null, params object[] args)
			{
				if (value != null)
				{
					throw new InvalidOperationException(Format(message, args) ?? "Value must be null.");
				}
			}

			public static void IsNotNullOrEmpty(string value, string message = null, params object[] args)
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new InvalidOperationException(Format(message, args) ?? "Value must not be null or empty.");
				}
			}

			public static void IsNotDefault<T>(T value, string message = null, params object[] args)
			{
				// For reference types this rejects null; for value types it rejects defaults such
				// as 0, false or Guid.Empty.
				if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(value, default(T)))
				{
					throw new InvalidOperationException(Format(message, args) ?? "Value must not be the default.");
				}
			}
		}
	}
}
