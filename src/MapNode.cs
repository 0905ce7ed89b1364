/*
 * Abstract base for world map nodes. It holds the sprite and a lock flag set from outside, and
 * gives no-op or null defaults for selection, name, prefix text, Confirm and Cancel. Subclasses
 * use the MapNode returned by Confirm and Cancel to name the node to move to, themselves, or null.
 */
using UnityEngine;

public abstract class MapNode : MonoBehaviour
{
    public SpriteRenderer visual;

    protected bool _isLocked;

    public void SetIsLocked(bool isLocked)
    {
        _isLocked = isLocked;
    }

    public bool IsLocked()
    {
        return _isLocked;
    }

    public virtual void SetIsSelected(WorldMapOverlay settings, bool isSelected) { }

    public virtual string GetDisplayName()
    {
        return null;
    }

    public virtual string GetPrefixText()
    {
        return null;
    }

    public virtual MapNode Confirm(WorldMapOverlay settings)
    {
        return null;
    }

    public virtual MapNode Cancel()
    {
        return null;
    }
}
