#region

using GameClient;
using System;
using System.Globalization;
using System.Reflection;

#endregion

/// <summary>
/// Converts a value to a string, taking additional string formatting arguments into account.
/// NOTE: Please refer to the "ToString" method in the "Int32" .NET class for customizing
/// the "formatSpecifier"!
/// </summary>
public class StringWithFormattingInformationConverter : Turbine.Bindings.IValueConverter
{
    #region Public Properties

    public bool UseFormatSpecifier { get; set; }

    public string FormatSpecifier { get; set; }

    public bool UseCultureFormat { get; set; }

    public string ValueWhenNull { get; set; }
    public bool LocalizeNullValue { get; set; }

    #endregion

    #region Public Methods


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        LocalizationService locService = LocalizationService.Current;

        if (value == null)
        {
            // A null value produces ValueWhenNull, optionally used as a localization key.
            return LocalizeNullValue ? locService.Get(ValueWhenNull) : ValueWhenNull;
        }

        // The number of arguments selects which ToString overload to look for: (), (format),
        // (provider) or (format, provider).
        int numberOfArgs = 0;
        if (UseFormatSpecifier)
        {
            ++numberOfArgs;
        }
        if (UseCultureFormat)
        {
            ++numberOfArgs;
        }

        CultureInfo locCulture;
        try
        {
            locCulture = CultureInfo.CreateSpecificCulture(locService.CurrentLocale);
        }
        catch (ArgumentException)
        {
            // Falls back on current culture e.g. when current locale is "pt-pt"
            // and that's not a full name (works with "pt-BR")
            locCulture = CultureInfo.CurrentCulture;
        }

        string result = null;
        Type valueType = value.GetType();
        // ToString is found by reflection so any bound value type can be formatted without knowing
        // the type in advance.
        MethodInfo[] methods = valueType.GetMethods(
            BindingFlags.Instance |
            BindingFlags.Public);

        foreach (var method in methods)
        {
            // Only public instance string ToString methods with exactly the needed parameter count
            // are considered.
            if (method.ReturnType != typeof(string) || !"ToString".Equals(method.Name))
            {
                continue;
            }
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != numberOfArgs)
            {
                continue;
            }

            int formatSpecIndex = -1;
            int cultureFormatIndex = -1;
            for (int i = 0; i < parameters.Length; ++i)
            {
                ParameterInfo param = parameters[i];
                if (UseFormatSpecifier && typeof(string) == param.ParameterType)
                {
                    formatSpecIndex = i;
                }
                else if (UseCultureFormat && param.ParameterType.IsInstanceOfType(locCulture))
                {
                    cultureFormatIndex = i;
                }
            }

            if (UseCultureFormat && cultureFormatIndex < 0)
            {
                continue; // Requested locale format, but the method has no variant for this
            }
            if (UseFormatSpecifier && formatSpecIndex < 0)
            {
                continue; // Requested string format, but the method has no variant for this
            }

            // The arguments are placed at the indices found above, so overloads with either
            // parameter order work.
            object[] methodParams = new object[numberOfArgs];
            if (UseFormatSpecifier)
            {
                methodParams[formatSpecIndex] = FormatSpecifier;
            }
            if (UseCultureFormat)
            {
                methodParams[cultureFormatIndex] = locCulture;
            }
            result = (string)method.Invoke(value, methodParams);
            break;
        }

        // This is reached when no matching overload exists, and options are then ignored.
        if (result == null)
        {
            // Fallback
            result = value.ToString();
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }
    #endregion

}
