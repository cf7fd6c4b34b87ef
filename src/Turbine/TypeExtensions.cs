using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Turbine
{
	public static class TypeExtensions
	{
		/// <summary>
		/// True when the type is, derives from or implements a closed form of the open generic
		/// type, for example List&lt;int&gt; for IList&lt;&gt;.
		/// </summary>
		public static bool ImplementsGeneric(this Type type, Type openGenericType)
		{
			Guard.Argument.IsNotNull(type, nameof(type));
			Guard.Argument.IsNotNull(openGenericType, nameof(openGenericType));

			if (openGenericType.IsInterface)
			{
				var interfaces = type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : type.GetInterfaces();
				return interfaces.Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == openGenericType);
			}

			for (var current = type; current != null; current = current.BaseType)
			{
				if (current.IsGenericType && current.GetGenericTypeDefinition() == openGenericType)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when null is a value of the type: reference types and Nullable&lt;T&gt;.
		/// </summary>
		public static bool IsNullable(this Type type)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
		}

		/// <summary>
		/// The default value of the type: null for reference types, a zeroed instance for value types.
		/// </summary>
		public static object GetDefaultValue(this Type type)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		/// <summary>
		/// The type name as C# writes it, without namespaces, for example "Dictionary&lt;String, List&lt;Int32&gt;&gt;".
		/// </summary>
		public static string GetCSharpName(this Type type)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			if (type.IsArray)
			{
				return GetCSharpName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
			}

			if (!type.IsGenericType)
			{
				return type.Name;
			}

			var name = type.Name;
			var tick = name.IndexOf('`');
			if (tick >= 0)
			{
				name = name.Substring(0, tick);
			}

			return name + "<" + string.Join(", ", type.GetGenericArguments().Select(GetCSharpName)) + ">";
		}

		/// <summary>
		/// "Namespace.Type, Assembly" without version, culture or key, which
		/// <see cref="Type.GetType(string)"/> reads back; generic arguments are written the same way.
		/// </summary>
		public static string GetQualifiedNameAndAssemblyName(this Type type)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return GetQualifiedName(type) + ", " + type.Assembly.GetName().Name;
		}

		private static string GetQualifiedName(Type type)
		{
			if (type.IsArray)
			{
				return GetQualifiedName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
			}

			if (!type.IsGenericType || type.IsGenericTypeDefinition)
			{
				return type.FullName ?? type.Name;
			}

			var definition = type.GetGenericTypeDefinition();
			return definition.FullName + "[" + string.Join(",", type.GetGenericArguments().Select(a => "[" + GetQualifiedNameAndAssemblyName(a) + "]")) + "]";
		}

		/// <summary>
		/// The public instance indexer with the given number of index parameters, or null.
		/// </summary>
		public static PropertyInfo GetIndexer(this Type type, int parameterCount)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(p => p.GetIndexParameters().Length == parameterCount);
		}

		public static T GetCustomAttribute<T>(Type type, bool inherit) where T : Attribute
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return (T)Attribute.GetCustomAttribute(type, typeof(T), inherit);
		}

		/// <summary>
		/// True when the value can be stored in a variable of the type; null only for nullable types.
		/// </summary>
		public static bool IsAssignableFrom(this Type type, object value)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return value == null ? type.IsNullable() : type.IsInstanceOfType(value);
		}

		public static bool IsAssignableTo<T>(this Type type)
		{
			Guard.Argument.IsNotNull(type, nameof(type));

			return typeof(T).IsAssignableFrom(type);
		}
	}
}
