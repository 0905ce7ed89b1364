using UnityEngine;

/// <summary>
/// Marks an object as a target of a given kind, for view fields and triggers that only accept
/// that kind (see their lockTargetType or targetType).
/// </summary>
public class Targetable : MonoBehaviour {
    public ViewFieldTargetType targetType = ViewFieldTargetType.None;
}
