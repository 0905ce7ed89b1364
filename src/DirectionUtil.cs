using UnityEngine;

/// <summary>
/// Helpers for Directions and for angles between 2D vectors. Angles are in degrees counter-
/// clockwise from +x: RIGHT 0, UP 90, LEFT 180, DOWN 270.
/// </summary>
public static class DirectionUtil
{
    public static Directions Flip(Directions direction)
    {
        switch (direction) {
            case Directions.LEFT: return Directions.RIGHT;
            case Directions.RIGHT: return Directions.LEFT;
            case Directions.UP: return Directions.DOWN;
            case Directions.DOWN: return Directions.UP;
        }
        return Directions.NONE;
    }

    /// <summary>
    /// The direction of an angle that is a multiple of 90 (any turn, e.g. -90 or 360); NONE for
    /// any other angle.
    /// </summary>
    public static Directions GetDirection(float angle)
    {
        float a = angle % 360f;
        if (a < 0f)
            a += 360f;
        if (a == 0f) return Directions.RIGHT;
        if (a == 90f) return Directions.UP;
        if (a == 180f) return Directions.LEFT;
        if (a == 270f) return Directions.DOWN;
        return Directions.NONE;
    }

    public static Vector2 GetUnitVector(Directions direction)
    {
        switch (direction) {
            case Directions.LEFT: return Vector2.left;
            case Directions.RIGHT: return Vector2.right;
            case Directions.UP: return Vector2.up;
            case Directions.DOWN: return Vector2.down;
        }
        return Vector2.zero;
    }

    public static float GetAngle(Directions direction)
    {
        switch (direction) {
            case Directions.UP: return 90f;
            case Directions.LEFT: return 180f;
            case Directions.DOWN: return 270f;
        }
        return 0f;
    }

    /// <summary>
    /// The angle in degrees from one vector to the other, -180 to 180, positive counter-clockwise.
    /// </summary>
    public static float GetSignedAngle(Vector2 from, Vector2 to)
    {
        return GetSignedAngleRad(from, to) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// The same as GetSignedAngle, in radians.
    /// </summary>
    public static float GetSignedAngleRad(Vector2 from, Vector2 to)
    {
        float cross = from.x * to.y - from.y * to.x;
        float dot = from.x * to.x + from.y * to.y;
        return Mathf.Atan2(cross, dot);
    }

    /// <summary>
    /// True when the two vectors are at most maxAngle degrees apart.
    /// </summary>
    public static bool IsFacingSameDirection(Vector2 a, Vector2 b, float maxAngle)
    {
        return Mathf.Abs(GetSignedAngle(a, b)) <= maxAngle;
    }
}
