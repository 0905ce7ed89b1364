/*
 * Obsolete trigger holding a workshop level and number, superseded by TriggeredShop.
 */
using System;
using UnityEngine;

[Obsolete("Use TriggeredShop instead")]
public class TriggeredWorkShop : TriggeredObject
{
    public int workshopLevel;
    public int workshopNumber;
}
