/*
 * Maps worksheet columns onto objects by reflecting over members marked with WorksheetField.
 * GetColumnHeaderNames gathers the headers a type expects, split into required names and optional
 * names with defaults. Populate walks the same members, reads each column through a
 * WorksheetReader, and converts it according to the member's type. Dictionaries come from groups
 * of matching headers, int, string and DataID collections from collection reads, and anything else
 * from one cell through TryGetTypedObjectFromString.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Turbine;


namespace GameShared
{
    public static class WorksheetUtils
    {
        /// <summary>
        /// A member goes into i_optionalHeaders only when that dictionary is given and the member
        /// is marked optional. Its default is the DefaultValue attribute's value as text, or null.
        /// Without the dictionary, every marked member counts as required, whether it is optional
        /// or not.
        /// </summary>
        public static void GetColumnHeaderNames(Type i_type, HashSet<string> i_headers, Dictionary<string, string> i_optionalHeaders = null) 
        {
            foreach( MemberInfo mi in i_type.GetMembers( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ) )
            {
                // ignore if this member is not decorated with a WorksheetField attribute
                WorksheetField[] wsAttribs = mi.GetCustomAttributes( typeof( WorksheetField ), false ) as WorksheetField[];

                if ( wsAttribs.Length == 0 )
                    continue;

                // Guards against a member carrying two WorksheetField attributes, since the code
                // has no rule for choosing between them.
                if (wsAttribs.Length > 1)
                    throw new Exception(String.Format("{0}.{1} impossible!", mi.Name, i_type));

                string headerName = wsAttribs[0].ColumnName ?? mi.Name;

                // if we were given a dictionary of optional fields and this field is marked optional, record it with its default value
                if (i_optionalHeaders != null && wsAttribs[0].Optional)
                {
                    string defaultVal = null;
                    DefaultValueAttribute[] defAttribs = mi.GetCustomAttributes(typeof(DefaultValueAttribute), true) as DefaultValueAttribute[];
                    if (defAttribs.Length > 0) 
                    {
                        // Example: [DefaultValue(5)] records "5", while [DefaultValue(null)] or no
                        // attribute at all records null.
                        defaultVal = defAttribs[0].Value == null ? null : defAttribs[0].Value.ToString();
                    }

                    // Uses indexer assignment, so a second member with the same header name
                    // overwrites the first entry instead of throwing.
                    i_optionalHeaders[headerName] = defaultVal;
                }
                // otherwise it's a required header
                else
                {
                    i_headers.Add(headerName);
                }
            }

            WorksheetExtraHeaders extraHeaders = i_type.GetCustomAttribute<WorksheetExtraHeaders>(false);
            if(extraHeaders != null)
            {
                i_headers.UnionWith( extraHeaders.ExtraHeaders );
            }

            if( i_optionalHeaders != null )
            {
                // Extra headers always join the required set. Optional extra headers are recorded
                // only when a dictionary is given, and they never enter the required set.
                WorksheetOptionalExtraHeaders optionalExtraHeaders = i_type.GetCustomAttribute<WorksheetOptionalExtraHeaders>(false);
                if(optionalExtraHeaders != null)
                {
                    foreach( string header in optionalExtraHeaders.ExtraHeaders)
                    {
                        // the default value for unknown optional headers is ""
                        i_optionalHeaders[header] = "";
                    }
                }
            }
        }

        /// <summary>
        /// Fills every WorksheetField member of i_object, including non-public instance fields and
        /// properties. The Optional flag plays no part here.
        /// </summary>
        public static void Populate( WorksheetReader i_reader, object i_object )
        {
            foreach( MemberInfo mi in i_object.GetType().GetMembers( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ) )
            {
                // ignore if this member is not decorated with a WorksheetField attribute
                WorksheetField[] wsAttribs = mi.GetCustomAttributes( typeof( WorksheetField ), false ) as WorksheetField[];
                if ( wsAttribs.Length == 0 )
                    continue;

                // Uses the same name rule as GetColumnHeaderNames, so header checking and reading
                // agree on each column.
                string colName = wsAttribs[0].ColumnName ?? mi.Name;
                Type fieldType = GetFieldType(mi);

                object colValue = GetColumnValue(i_reader, fieldType, colName);

                SetFieldValue( mi, i_object, colValue );
            }
        }

        /// <summary>
        /// Branch order matters: dictionaries are checked first, then collections of int, string
        /// and DataID, and anything else is read as a single cell. The collection branches build
        /// the member's own type through a constructor that takes the collection read, such as
        /// List&lt;T&gt;(IEnumerable&lt;T&gt;), so the declared type needs such a constructor.
        /// </summary>
        private static object GetColumnValue(WorksheetReader i_reader, Type fieldType, string col_name)
        {
            Type fieldInfo = Turbine.TypeInfoExtensions.GetTypeInfo(fieldType);

            object obj;

            // Matches when the type's generic definition is assignable to IDictionary<,>. The
            // column name is then treated as a pattern over several headers.
            if (fieldInfo.IsGenericType && fieldInfo.GetGenericTypeDefinition().IsAssignableToGenericType(typeof(IDictionary<,>)))
            {
                obj = ReadDictionary(fieldType, i_reader, col_name);
            }
            else if (fieldType.IsCastableTo(typeof(ICollection<int>)))
            {
                obj = Activator.CreateInstance(fieldType, i_reader.GetCollection<int>(col_name, true));
            }
            else if (fieldType.IsCastableTo(typeof(ICollection<string>)))
            {
                obj = Activator.CreateInstance(fieldType, i_reader.GetCollection(col_name, false));
            }
            else if (fieldType.IsCastableTo(typeof(ICollection<DataID>)))
            {
                obj = Activator.CreateInstance(fieldType, GetDataIDCollection(i_reader, col_name));
            }
            else
            {
                try
                {
                    // Passes an empty string as the reader's fallback. The converter turns empty
                    // text into null for strings, DataID.Invalid for DataIDs, or GetDefaultValue's
                    // result for other types.
                    string valueAsString = i_reader.GetString(col_name, "");
                    obj = TryGetTypedObjectFromString(fieldType, valueAsString);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Column: {0} - Unable to populate object of type {1}. Exception: {2}", col_name, fieldType, ex.Message), ex);
                }
            }
            return obj;
        }

        /// <summary>
        /// Builds a Dictionary&lt;K,V&gt; from every header matching colNamePattern. Capture group
        /// 1 of each header gives the key text, and that header's cell gives the value. The result
        /// is always a concrete Dictionary&lt;K,V&gt;, so the member must accept one.
        /// </summary>
        private static object ReadDictionary(Type fieldType, WorksheetReader reader, string colNamePattern)
        {
            Type[] genericParams = fieldType.GetGenericArguments();
            if (genericParams.Length != 2)
            {
                throw new Exception(String.Format("Col Group: {1} - Error: Thought this was a dictionary type, but it's got the wrong number of generic params: {0}", fieldType, colNamePattern));
            }

            Type keyType = fieldType.GetGenericArguments()[0];
            Type valueType = fieldType.GetGenericArguments()[1];

            Type genericDictType = typeof(Dictionary<,>);
            Type desiredType = genericDictType.MakeGenericType(new Type[] { keyType, valueType });

            Type desiredTypeInfo = Turbine.TypeInfoExtensions.GetTypeInfo(desiredType);

            object dictObj = Activator.CreateInstance(desiredType);
            if (dictObj == null)
            {
                throw new Exception(String.Format("Col Group: {1} - Error: Could not create instance of desired Dictionary type: {0}", desiredType, colNamePattern));
            }

            MethodInfo dictAdd = desiredTypeInfo.GetMethod("Add");
            if (dictAdd == null)
            {
                throw new Exception(String.Format("Col Group: {0} - Error: Dictionary object had no Add method?", colNamePattern));
            }

            Regex columnNamePatternRegex = WorksheetReader.GetRegexForCompoundHeader(colNamePattern);

            IEnumerable<String> colNames = reader.GetHeaderCollection(colNamePattern);

            foreach (string col in colNames)
            {
                Match regexMatch = columnNamePatternRegex.Match(col);

                if (regexMatch == null || regexMatch.Groups.Count < 2)
                {
                    throw new Exception(String.Format("Col {0}, Group: {1} - Error: Regex did not match or did not have at least one group to capture for the key!", col, colNamePattern));
                }


                // Example: if group 1 captures "3" and the key type is int, the key becomes 3. An
                // enum key type accepts a member name or a number.
                string keyString = regexMatch.Groups[1].Value;
                object key = null;
                try
                {
                    key = TryGetTypedObjectFromString(keyType, keyString);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Col: {0}, Group: {1} - Error converting key:", col, colNamePattern), ex);
                }

                object value = null;
                try
                {
                    // Reads the value through GetColumnValue with this single header as the
                    // column, so nested collection or dictionary value types are handled the same
                    // way.
                    value = GetColumnValue(reader, valueType, col);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Col: {0}, Group: {1} - Error converting value:", col, colNamePattern), ex);
                }

                try
                {
                    // Dictionary.Add throws on a key that is already present, so two headers
                    // yielding the same key fail here with both key and value in the message.
                    dictAdd.Invoke(dictObj, new object[] { key, value });
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Col: {2}, Group: {3} - Error: Could not invoke Add method on the Dictionary. Tried to add {0}, {1}.", key, value, col, colNamePattern), ex);
                }
            }

            return dictObj;
        }

        /// <summary>
        /// Converts one cell's text in a fixed order: string, then DataID, then enum, then
        /// Convert.ChangeType with the invariant culture. Empty text gives null for strings,
        /// DataID.Invalid for DataIDs, and GetDefaultValue's result otherwise. Every failure is
        /// rethrown wrapped, with the original exception inside.
        /// </summary>
        public static object TryGetTypedObjectFromString(Type typeDesired, string inputString)
        {
            object outObject;

            try
            {

                if (typeDesired == typeof(string))
                {
                    if (String.IsNullOrEmpty(inputString))
                    {
                        return null;
                    }
                    else
                    {
                        return inputString;
                    }
                }
                else if (typeDesired == typeof(DataID))
                {
                    if (string.IsNullOrEmpty(inputString))
                    {
                        outObject = DataID.Invalid;
                    }
                    else
                    {
                        outObject = DataID.GetOrCreate(inputString);
                    }
                }
                else if (!TryGetEnumValue(typeDesired, inputString, out outObject)
                    ) //it's not an enum, so now we go down the rest of the tree
                {
                    // Reached for non-enum types and for enum text that Enum.Parse rejected. Empty
                    // enum text takes the default here. Non-empty rejected enum text fails in
                    // ChangeType, which does not convert strings to enums.
                    if (String.IsNullOrEmpty(inputString))
                    {
                        outObject = typeDesired.GetDefaultValue();
                    }
                    else
                    {
                        // For Nullable<T>, the text is converted to T. Example: "7" for int? gives
                        // a boxed 7, which is how an int? holding 7 boxes.
                        Type nullableUnderlyingType = Nullable.GetUnderlyingType(typeDesired);

                        if (nullableUnderlyingType == null) //this is the normal case
                        {
                            // Parsed with the invariant culture, so "1.5" reads the same
                            // under any locale.
                            outObject = Convert.ChangeType(inputString, typeDesired, CultureInfo.InvariantCulture);

                        }
                        else if (!string.IsNullOrEmpty(inputString))
                        {
                            outObject = Convert.ChangeType(inputString, nullableUnderlyingType, CultureInfo.InvariantCulture);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error: Object could not be converted to the desired type [{0}]: [{1}]", inputString, typeDesired), ex);
            }

            return outObject;
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException for a non-enum type and for text that names no
        /// member. It throws ArgumentNullException, which derives from ArgumentException, for null
        /// text. Returning false covers all three. Names match case-sensitively, and numeric text
        /// such as "2" also parses. Numeric text out of range throws OverflowException, which is
        /// not caught here.
        /// </summary>
        private static bool TryGetEnumValue(Type fieldType, string stringValue, out object enumValue)
        {
            // This is So can handle simple enums by reflection            
            //Handle enums
            try
            {
                enumValue = Enum.Parse(fieldType, stringValue);
                return true;
            }
            catch (ArgumentException)
            {
                enumValue = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the column as strings and turns each one into a DataID through GetOrCreate,
        /// keeping the reader's order.
        /// </summary>
        public static List<DataID> GetDataIDCollection(WorksheetReader reader, string colNameRegex)
        {
            List<DataID> returnList = new List<DataID>();

            ICollection<String> idStrings = reader.GetCollection<String>(colNameRegex, true);

            foreach (string str in idStrings)
            {
                returnList.Add(DataID.GetOrCreate(str));
            }

            return returnList;
        }

        /// <summary>
        /// WorksheetField may only be placed on fields and properties, so this throw covers any
        /// other member kind that reaches here.
        /// </summary>
        static private Type GetFieldType( MemberInfo i_info )
        {
            if( i_info is FieldInfo )
                return (i_info as FieldInfo).FieldType;
            else if( i_info is PropertyInfo )
                return (i_info as PropertyInfo).PropertyType;
            else throw new Exception( String.Format( "Code bug! field {0} of class {1} was neither a field nor property", i_info.Name, i_info.DeclaringType ) );
        }

        static private void SetFieldValue( MemberInfo i_info, object i_object, object i_value )
        {
            if( i_info is FieldInfo )
                (i_info as FieldInfo).SetValue( i_object, i_value );
            else if( i_info is PropertyInfo )
                (i_info as PropertyInfo).SetValue( i_object, i_value, null );
            else throw new Exception( String.Format( "Code bug! field {0} of class {1} was neither a field nor property", i_info.Name, i_info.DeclaringType ) );
        }
     }
}
