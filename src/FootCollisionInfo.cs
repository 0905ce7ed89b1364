using UnityEngine;

/// <summary>
/// What GroundCheck knows about one foot collider. A struct: GroundCheck writes changed copies
/// back into its array. fixedUpdatesSinceLastCollision is -1 until the foot first touches
/// something.
/// </summary>
public struct FootCollisionInfo
{
    public Collider2D collider;
    public bool isGrounded;
    public int fixedUpdatesSinceLastCollision;
    public Vector2 lastContactPt;
    public Vector2 lastContactNormal;
    public Collider2D lastContactCollider;
}
