/*
 * Calls a method by reflection, filling each parameter in turn from the caller's overrides, then
 * from the service provider, then from the parameter's own default value. A parameter falls back
 * to its default only when it is both optional and has a default; otherwise the call stops with an
 * exception. Failures inside the provider are rethrown with a message naming the parameter type,
 * parameter, method and declaring type.
 */
using System.Reflection;
using System.Collections.Generic;
using SystemException = System.Exception;
using System;

namespace Turbine.Reflection
{
    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Shared empty map that stands in when no overrides are passed. It is only read here, so
        /// the loop can look up overrides without null checks.
        /// </summary>
        private static readonly IDictionary<Type, object> EmptyOverrides = new Dictionary<Type, object>();

        /// <summary>
        ///     Invoke a <see cref="MethodInfo"/> with the required parameters.
        /// </summary>
        /// <param name="methodInfo">The configuration method.</param>
        /// <param name="instance">
        ///     The instance to invoke the <paramref name="methodInfo"/> on; pass <see langword="null" /> for static methods.
        /// </param>
        /// <param name="serviceProvider">The service provider used to resolve the method parameters.</param>
        /// <param name="overrides">An optional collection of override instances.</param>
        /// <returns>
        ///    An instance representing the return value.
        /// </returns>
        public static object InjectAndInvoke(this MethodInfo methodInfo, object instance, IServiceProvider serviceProvider, IDictionary<Type, object> overrides = null)
        {
            overrides = overrides ?? EmptyOverrides;
            var parameters = methodInfo.GetParameters();
            var parameterValues = new object[parameters.Length];
            // Both flags must be present. For example, `int x = 5` carries Optional and
            // HasDefault, while a parameter with only one of the two flags is treated as required.
            var optionalParameter = ParameterAttributes.Optional | ParameterAttributes.HasDefault;

            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                var parameterType = parameter.ParameterType;
                object value    = null;

                // Lookup uses the exact parameter type, so an override stored under a base type or
                // interface does not match. An override whose value is null is still used as null
                // and does not fall back to the provider.
                if (overrides.TryGetValue(parameterType, out value))
                {
                    parameterValues[i] = value;
                }
                else
                {
                    try
                    {
                        // A null result means the service was not found and is handled below. Only
                        // an exception thrown by the provider reaches the catch.
                        value = serviceProvider.GetService(parameter.ParameterType);
                    }
                    catch (SystemException exception)
                    {
                        // SystemException is an alias for System.Exception, so any provider
                        // failure is wrapped, with the original kept as the inner exception.
                        throw new SystemException(
                            string.Format(
                                "Could not resolve a service of type \"{0}\" for the parameter \"{1}\" of method \"{2}\" on type \"{3}\".",
                                parameter.ParameterType.FullName,
                                parameter.Name,
                                methodInfo.Name,
                                methodInfo.DeclaringType.FullName
                            ),
                            exception
                        );
                    }

                    // A parameter declared as `string s = null` gets null from DefaultValue and is
                    // accepted. A required parameter with no service fails here instead.
                    if (value == null)
                    {
                        if ((parameter.Attributes & optionalParameter) == optionalParameter)
                        {
                            value = parameter.DefaultValue;
                        }
                        else
                        {
                            throw new InvalidOperationException(string.Format("Cannot resolve parameter \"{0}\" for type \"{1}\".", parameter.ParameterType, methodInfo.DeclaringType));
                        }
                    }

                    parameterValues[i] = value;
                }
            }

            // `instance` is null for static methods. Exceptions thrown by the invoked method reach
            // the caller wrapped in TargetInvocationException.
            return methodInfo.Invoke(instance, parameterValues);
        }
    }
}
