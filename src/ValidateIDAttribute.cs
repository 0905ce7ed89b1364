/*
 * A marker attribute with no members, placed on id fields such as InventoryItem.id.
 */
using UnityEngine;

public class ValidateIDAttribute : PropertyAttribute {
}
