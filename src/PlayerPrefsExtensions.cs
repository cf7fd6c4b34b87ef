/*
 * Typed get and set helpers over Unity PlayerPrefs for bools, longs, UTC date-times, enums and
 * text streams. Each type is stored as an int or a string under the given key. A value should be
 * read back only with the getter that matches its setter, because each type uses its own encoding.
 */
using System;
using System.IO;
using UnityEngine;

public static class PlayerPrefsExtensions // Only to be used with Unity Native Player Preferences (We will not encrypt)
{
    #region Analytics

    public static readonly string AnalyticsGUID = "analytics_guid";

    #endregion

    #region Bool

    public static bool GetBool(string key, bool defaultValue = default(bool))
    {
        // Stored as 1 or 0; any non-zero int reads back as true.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    #endregion
    #region Long
    public static long GetLong(string i_key, long i_default = 0)
    {
        long l_value = i_default;
        if (PlayerPrefs.HasKey(i_key))
        {
            // Longs are kept as decimal strings because PlayerPrefs only stores 32-bit ints; a
            // non-numeric string under the key makes Parse throw.
            l_value = Int64.Parse(PlayerPrefs.GetString(i_key, "0"));
        }
        return l_value;
    }
    public static void SetLong(string i_key, long i_value)
    {
        PlayerPrefs.SetString(i_key, i_value.ToString());
    }
    #endregion
    #region DateTime
    public static DateTime GetDateTime(string i_key)
    {
        string l_dString = PlayerPrefs.GetString(i_key);
        // The Z suffix written by the u format makes Convert.ToDateTime return local time, so
        // ToUniversalTime brings it back to UTC; times saved with Unspecified kind come back
        // treated as UTC.
        return Convert.ToDateTime(l_dString).ToUniversalTime();
    }

    public static void SetDateTime(string i_key, DateTime i_value)
    {
        // Local values are converted to UTC first; the u format writes a Z suffix and drops fractions of a second.
        PlayerPrefs.SetString(i_key, (i_value.Kind == DateTimeKind.Local ? i_value.ToUniversalTime() : i_value).ToString("u"));
    }
    #endregion // DateTime

    #region Enum
    public static T GetEnum<T>(string i_key, T i_default = default(T)) where T : struct, IConvertible
    {
        var l_enumType = typeof(T);

        // The struct and IConvertible constraints still admit non-enum types, so the enum check
        // has to happen at run time.
        if (!l_enumType.IsEnum)
        {
            throw new ArgumentException("Must be an enum", "T");
        }

        var l_value = i_default;
        var l_str = PlayerPrefs.GetString(i_key);
        if (l_str != String.Empty)
        {
            // Enum.Parse is case-sensitive, accepts numeric strings, and throws for a name that T
            // does not define.
            l_value = (T)Enum.Parse(l_enumType, l_str);
        }
        return l_value;
    }

    public static void SetEnum<T>(string i_key, T i_value) where T : struct, IConvertible
    {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("Must be an enum", "T");
        }

        // Writes the member name, or a plain number for a value that has no name.
        PlayerPrefs.SetString(i_key, i_value.ToString());
    }
    #endregion

    public static MemoryStream GetMemoryStream(string i_key)
    {
        MemoryStream l_stream = null;

        if (PlayerPrefs.HasKey(i_key))
        {
            // Get the field data from the string and populate a memory stream with it.
            var l_field = PlayerPrefs.GetString(i_key);

            var l_ms = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would close the stream
            // that is returned to the caller.
            var l_streamWriter = new StreamWriter(l_ms);
            l_streamWriter.Write(l_field);
            l_streamWriter.Flush();
            l_ms.Position = 0;

            l_stream = l_ms;
        }

        return l_stream;
    }

    public static void SetMemoryStream(string i_key, MemoryStream i_stream)
    {
        i_stream.Position = 0;

        // Store the data in a string to put in the PlayerPrefs
        var l_streamReader = new StreamReader(i_stream);
        // The bytes are decoded as text, so only content that is valid text comes back unchanged
        // through GetMemoryStream.
        var l_field = l_streamReader.ReadToEnd();

        // Rewound again so the caller can keep using the stream from the start.
        i_stream.Position = 0;

        PlayerPrefs.SetString(i_key, l_field);
    }
}
