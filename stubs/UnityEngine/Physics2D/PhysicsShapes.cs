// Stand-in helper (no Unity counterpart): plain geometry of the 2D physics stand-ins' boxes and circles.
using System;

namespace UnityEngine
{
    internal static class PhysicsShapes
    {
        /// <summary>
        /// Every box test in this class works axis-aligned around WorldCenter with HalfExtents,
        /// slabs and corners included, whereas Unity's box colliders turn with their transform's
        /// rotation.
        /// </summary>
        public static bool ContainsPoint(Collider2D c, Vector2 p)
        {
            Vector2 ctr = c.WorldCenter;
            if (c.IsCircle) return (p - ctr).sqrMagnitude <= c.WorldRadius * c.WorldRadius;
            Vector2 h = c.HalfExtents;
            return Math.Abs(p.x - ctr.x) <= h.x && Math.Abs(p.y - ctr.y) <= h.y;
        }

        // Does the collider's shape meet the circle (centre, radius)?
        public static bool OverlapCircle(Collider2D c, Vector2 center, float radius)
        {
            Vector2 ctr = c.WorldCenter;
            if (c.IsCircle)
            {
                float r = c.WorldRadius + radius;
                return (center - ctr).sqrMagnitude <= r * r;
            }
            Vector2 h = c.HalfExtents;
            float dx = Math.Max(Math.Abs(center.x - ctr.x) - h.x, 0f);
            float dy = Math.Max(Math.Abs(center.y - ctr.y) - h.y, 0f);
            return dx * dx + dy * dy <= radius * radius;
        }

        // Does the collider's shape meet the axis-aligned box (centre, half extents)?
        public static bool OverlapBox(Collider2D c, Vector2 center, Vector2 half)
        {
            Vector2 ctr = c.WorldCenter;
            if (c.IsCircle)
            {
                float dx = Math.Max(Math.Abs(ctr.x - center.x) - half.x, 0f);
                float dy = Math.Max(Math.Abs(ctr.y - center.y) - half.y, 0f);
                float r = c.WorldRadius;
                return dx * dx + dy * dy <= r * r;
            }
            Vector2 h = c.HalfExtents;
            return Math.Abs(ctr.x - center.x) <= h.x + half.x && Math.Abs(ctr.y - center.y) <= h.y + half.y;
        }

        public static bool Overlap(Collider2D a, Collider2D b, float tolerance)
        {
            if (b.IsCircle) return OverlapCircle(a, b.WorldCenter, b.WorldRadius + tolerance);
            Vector2 h = b.HalfExtents;
            return OverlapBox(a, b.WorldCenter, new Vector2(h.x + tolerance, h.y + tolerance));
        }

        // Ray (origin, unit dir) against the shape grown by castRadius (a box grown by a disc has rounded corners).
        // Gives the first entry distance in [0, maxDistance], the surface normal there and the contact point on the shape.
        public static bool Cast(Collider2D c, Vector2 origin, Vector2 dir, float castRadius, float maxDistance,
            out float distance, out Vector2 normal, out Vector2 point)
        {
            distance = 0f; normal = Vector2.zero; point = origin;
            Vector2 ctr = c.WorldCenter;
            float best = float.PositiveInfinity;
            Vector2 bestNormal = Vector2.zero;
            if (c.IsCircle)
            {
                float r = c.WorldRadius + castRadius;
                if ((origin - ctr).sqrMagnitude <= r * r)
                {
                    distance = 0f;
                    normal = dir == Vector2.zero ? Vector2.zero : -dir;
                    point = castRadius > 0f ? ClosestPointOnShape(c, origin) : origin;
                    return true;
                }
                float t;
                if (!RayCircle(origin, dir, ctr, r, out t) || t > maxDistance) return false;
                best = t;
                bestNormal = (origin + dir * t - ctr).normalized;
            }
            else
            {
                Vector2 h = c.HalfExtents;
                if (OverlapCircle(c, origin, castRadius))
                {
                    distance = 0f;
                    normal = dir == Vector2.zero ? Vector2.zero : -dir;
                    point = castRadius > 0f ? ClosestPointOnShape(c, origin) : origin;
                    return true;
                }
                float t; Vector2 n;
                if (RayBox(origin, dir, ctr, new Vector2(h.x + castRadius, h.y), out t, out n) && t < best) { best = t; bestNormal = n; }
                if (castRadius > 0f)
                {
                    if (RayBox(origin, dir, ctr, new Vector2(h.x, h.y + castRadius), out t, out n) && t < best) { best = t; bestNormal = n; }
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2 corner = new Vector2(ctr.x + (i % 2 == 0 ? -h.x : h.x), ctr.y + (i < 2 ? -h.y : h.y));
                        if (RayCircle(origin, dir, corner, castRadius, out t) && t < best)
                        {
                            best = t;
                            bestNormal = (origin + dir * t - corner).normalized;
                        }
                    }
                }
                if (best > maxDistance) return false;
            }
            distance = best;
            normal = bestNormal;
            point = origin + dir * best - bestNormal * castRadius;
            return true;
        }

        private static Vector2 ClosestPointOnShape(Collider2D c, Vector2 p)
        {
            Vector2 ctr = c.WorldCenter;
            if (c.IsCircle)
            {
                Vector2 d = p - ctr;
                return d == Vector2.zero ? ctr : ctr + d.normalized * c.WorldRadius;
            }
            Vector2 h = c.HalfExtents;
            return new Vector2(Mathf.Clamp(p.x, ctr.x - h.x, ctr.x + h.x), Mathf.Clamp(p.y, ctr.y - h.y, ctr.y + h.y));
        }

        // First t >= 0 where origin + dir * t enters the circle (origin outside it).
        private static bool RayCircle(Vector2 origin, Vector2 dir, Vector2 center, float r, out float t)
        {
            t = 0f;
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, dir);
            float cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return true;
        }

        // Slab test: first t >= 0 where the ray enters the box (origin outside it), with the face normal.
        private static bool RayBox(Vector2 origin, Vector2 dir, Vector2 center, Vector2 half, out float t, out Vector2 normal)
        {
            t = 0f; normal = Vector2.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 nMin = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = (axis == 0 ? center.x - half.x : center.y - half.y);
                float hi = (axis == 0 ? center.x + half.x : center.y + half.y);
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    nMin = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMax < 0f || tMin < 0f) return false;
            t = tMin;
            normal = nMin;
            return true;
        }
    }
}
