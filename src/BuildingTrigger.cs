/*
 * Obsolete trigger object that carries a single buildingDetailSet field.
 */
using System;
using UnityEngine;

[Obsolete]
public class BuildingTrigger : TriggeredObject
{
    public buildingDetailSet buildingDetail; 
}
