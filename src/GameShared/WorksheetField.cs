/*
 * Marks a field or property to be filled from a worksheet column, and records whether that column
 * may be absent.
 */
using System;

namespace GameShared
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class WorksheetField : Attribute
    {
        public WorksheetField(string i_name = null, bool i_optional = false, string regexPattern = null, bool isRequired = true)
        {
            // The name falls back to regexPattern. When both are null, readers use the member's
            // own name. isRequired false has the same effect as i_optional true.
            ColumnName = i_name ?? regexPattern;
			Optional = i_optional || !isRequired;
        }

        public string ColumnName { get; private set; }

        public bool Optional { get; private set; }
    }
}
