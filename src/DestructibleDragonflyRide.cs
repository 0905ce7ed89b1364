using UnityEngine;

/// <summary> This is for the DragonflyRide Destructible </summary>
[System.Obsolete]
public class DestructibleDragonflyRide : DestructibleBase
{
    /// <summary>
    /// Kept only to link a DragonflyRide to its destructible; the class is marked obsolete.
    /// </summary>
    public DragonflyRide dragonfly;
}
