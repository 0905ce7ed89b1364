using UnityEngine;

/// <summary>
/// Marker attribute with no fields; it tags a string field holding a localized text id so a
/// property drawer can render it.
/// </summary>
public class LocalizedTextIDAttribute : PropertyAttribute
{
    public LocalizedTextIDAttribute()
    {
    }
}
