using UnityEngine;

/// <summary>
/// Marker attribute with no fields; it tags a field holding a conversation id so a property
/// drawer can render it.
/// </summary>
public class ConversationIDAttribute : PropertyAttribute
{
    public ConversationIDAttribute()
    {
    }
}
