using System;
using System.Linq;
using System.Reflection;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// Creates instances whose constructor parameters come from the given arguments (matched by
    /// type, each used once) or else from a service provider.
    /// </summary>
    public static class ActivatorUtils
    {
        /// <summary>
        /// Tries the public constructors from the most parameters to the fewest and uses the first
        /// whose every parameter can be supplied; a parameter with a default value may be left to it.
        /// Exceptions thrown while resolving (such as a circular dependency) are not caught.
        /// </summary>
        public static object CreateInstance(IServiceProvider serviceProvider, Type instanceType, params object[] arguments)
        {
            Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));
            Guard.Argument.IsNotNull(instanceType, nameof(instanceType));

            arguments = arguments ?? new object[0];

            var constructors = instanceType.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .ToArray();

            Guard.State.IsTrue(constructors.Length > 0, "Type \"{0}\" has no public constructor.", instanceType);

            Type missingType = null;

            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                var argumentUsed = new bool[arguments.Length];
                bool satisfied = true;

                for (int i = 0; i < parameters.Length && satisfied; i++)
                {
                    var parameterType = parameters[i].ParameterType;
                    int argumentIndex = FindArgument(arguments, argumentUsed, parameterType);

                    if (argumentIndex >= 0)
                    {
                        argumentUsed[argumentIndex] = true;
                        values[i] = arguments[argumentIndex];
                        continue;
                    }

                    var service = serviceProvider.GetService(parameterType);
                    if (service != null)
                    {
                        values[i] = service;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        values[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        missingType = missingType ?? parameterType;
                        satisfied = false;
                    }
                }

                // Every given argument must find a parameter, else the constructor does not fit.
                if (satisfied && argumentUsed.All(used => used))
                {
                    try
                    {
                        return constructor.Invoke(values);
                    }
                    catch (TargetInvocationException exception) when (exception.InnerException != null)
                    {
                        exception.RethrowInnerException();
                        throw;
                    }
                }
            }

            throw new ResolveFailedException(missingType ?? instanceType);
        }

        private static int FindArgument(object[] arguments, bool[] argumentUsed, Type parameterType)
        {
            for (int i = 0; i < arguments.Length; i++)
            {
                if (!argumentUsed[i] && arguments[i] != null && parameterType.IsInstanceOfType(arguments[i]))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
