/*
 * A reflection accessor for Font properties that treats assigning null as a request to restore
 * Unity's built-in Arial font, loaded with Resources.GetBuiltinResource. Non-null values go to the
 * base setter unchanged.
 */
using System.Reflection;
using Turbine.Reflection;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    public class FontPropertyAccessor : ReflectionPropertyAccessor
    {
        private static readonly string DEFAULT_FONT = "Arial.ttf";

        public FontPropertyAccessor(PropertyInfo propertyInfo) 
            : base(propertyInfo)
        {
        }

        public override void SetValue(object source, object value)
        {
            if (value == null)
            {
                //attempt restore default Font value
                base.SetValue(source, UnityEngine.Resources.GetBuiltinResource<Font>(DEFAULT_FONT));
                return;
            }

            base.SetValue(source, value);
        }
    }
}
