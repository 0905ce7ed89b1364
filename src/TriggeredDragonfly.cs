/*
 * Marked obsolete; a TriggeredObject holding only a reference to a DragonflyRide.
 */
using System;
using UnityEngine;

[Obsolete]
public class TriggeredDragonfly : TriggeredObject
{
	public DragonflyRide connectedDragonfly;
}
