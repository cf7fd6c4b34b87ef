/*
 * Turns a lambda that reads an instance property into that property's name, and raises an
 * ArgumentException naming propertyExpression when any check fails.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Turbine.ComponentModel
{
	public static class PropertySupport
	{
		/// <summary>
		/// The name of the property in an expression such as <c>() =&gt; this.Name</c>; anything
		/// else is rejected.
		/// </summary>
		public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			Guard.Argument.IsNotNull(propertyExpression, nameof(propertyExpression));

			var memberExpression = propertyExpression.Body as MemberExpression;
			// A body wrapped in a conversion, as when T is object and the property is a value
			// type, is not a MemberExpression and is rejected here.
			Guard.Argument.IsTrue(memberExpression != null, nameof(propertyExpression), "The expression is not a member access expression.");

			var property = memberExpression.Member as PropertyInfo;
			Guard.Argument.IsTrue(property != null, nameof(propertyExpression), "The member access expression does not access a property.");

			// Non-public getters are accepted, and a property without a getter also fails this
			// check.
			var getMethod = property.GetGetMethod(true);
			Guard.Argument.IsTrue(getMethod != null && !getMethod.IsStatic, nameof(propertyExpression), "The referenced property is a static property.");

			return memberExpression.Member.Name;
		}
	}
}
