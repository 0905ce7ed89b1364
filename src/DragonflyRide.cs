using UnityEngine;

/// <summary>
/// Obsolete dragonfly ride; only the obsolete TriggeredDragonfly and DestructibleDragonflyRide
/// still point at it, and nothing calls it.
/// </summary>
[System.Obsolete]
public class DragonflyRide : MonoBehaviour
{
}
