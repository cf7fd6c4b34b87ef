using UnityEngine;

/// <summary>
/// Simple enum attribute class. Arguably should contain filter information.
/// </summary>
[System.AttributeUsage (System.AttributeTargets.Field)]
public class SearchableEnumAttribute : PropertyAttribute 
{
    /// <summary>
    /// Marker only; it carries no data, so a property drawer just matches its type.
    /// </summary>
    public SearchableEnumAttribute ()
    {
    }
}
