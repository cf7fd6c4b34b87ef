using System.Reflection;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     Describes properties available on an object.
    /// </summary>
    public class PropertyDescription
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="PropertyDescription" /> from
        ///     an instance of <see cref="PropertyInfo" />.
        /// </summary>
        /// <param name="propertyInfo"></param>
        public PropertyDescription(PropertyInfo propertyInfo)
        {
            // Copies the metadata once; the description does not follow later reflection state and
            // keeps no reference to the PropertyInfo.
            Name = propertyInfo.Name;
            Type = propertyInfo.PropertyType;
            CanRead = propertyInfo.CanRead;
            CanWrite = propertyInfo.CanWrite;
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="PropertyDescription" /> .
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyType">The type of the property.</param>
        /// <param name="canRead">Indicates whether the property can be read.</param>
        /// <param name="canWrite">Indicates whether the property can be written to.</param>
        public PropertyDescription(string propertyName, Type propertyType, bool canRead, bool canWrite)
        {
            // No arguments are checked, so a null name or type is stored as given.
            Name = propertyName;
            Type = propertyType;
            CanRead = canRead;
            CanWrite = canWrite;
        }

        /// <summary>
        ///     Gets the name of the property.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets the type of the property.
        /// </summary>
        public Type Type
        {
            get;
            private set;
        }

        /// <summary>
        ///     Indicates whether the property can be read.
        /// </summary>
        public bool CanRead
        {
            get;
            private set;
        }

        /// <summary>
        ///     Indicates whether the property can be written to.
        /// </summary>
        public bool CanWrite
        {
            get;
            private set;
        }
    }
}
