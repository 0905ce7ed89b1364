/*
 * Empty PropertyAttribute that only tags a field and carries no data.
 */
using UnityEngine;

public class ShopIDAttribute : PropertyAttribute
{
}
