/*
 * Dictionary whose Set stores the value's ToString text and skips null values, leaving any
 * existing entry unchanged.
 */
namespace Turbine.Mgp
{
    using System.Collections.Generic;

    public class ParameterDictionary : Dictionary<string, object>
    {
        public void Set(string parameterName, object value)
        {
            if (value != null)
            {
                this[parameterName] = value.ToString();
            }
        }
    }
}
