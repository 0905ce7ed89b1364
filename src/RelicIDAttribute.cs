/*
 * An empty PropertyAttribute that marks fields for a Unity property drawer.
 */
using UnityEngine;

public class RelicIDAttribute : PropertyAttribute
{
    public RelicIDAttribute(){}
}
