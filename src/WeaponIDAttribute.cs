/*
 * An empty PropertyAttribute that marks fields for a Unity property drawer.
 */
using UnityEngine;

public class WeaponIDAttribute : PropertyAttribute
{
    public WeaponIDAttribute(){}
}
