// Stand-in for Unity's UnityEngine.Physics2D and RaycastHit2D: queries test the live colliders' boxes and circles
// with plain arithmetic and the layer mask; no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;

        private static readonly int[] s_layerMasks = NewLayerMasks();
        private static readonly List<KeyValuePair<Collider2D, Collider2D>> s_ignoredPairs = new List<KeyValuePair<Collider2D, Collider2D>>();

        private static int[] NewLayerMasks()
        {
            int[] m = new int[32];
            for (int i = 0; i < 32; i++) m[i] = ~0;
            return m;
        }

        // Layer collision matrix ------------------------------------------------------------------

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_layerMasks[layer1] &= ~(1 << layer2); s_layerMasks[layer2] &= ~(1 << layer1); }
            else { s_layerMasks[layer1] |= 1 << layer2; s_layerMasks[layer2] |= 1 << layer1; }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (s_layerMasks[layer1] & (1 << layer2)) == 0;
        }

        public static int GetLayerCollisionMask(int layer) { return s_layerMasks[layer]; }

        // Collider pairs ---------------------------------------------------------------------------

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            s_ignoredPairs.RemoveAll(p => p.Key == null || p.Value == null
                || (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
            if (ignore) s_ignoredPairs.Add(new KeyValuePair<Collider2D, Collider2D>(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            foreach (var p in s_ignoredPairs)
                if ((p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1)) return true;
            return false;
        }

        // Queries -----------------------------------------------------------------------------------

        // The live colliders a query may hit with this mask.
        private static List<Collider2D> Candidates(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Every collider counts here as either a circle or an axis-aligned box (see
        /// PhysicsShapes), so a rotated box collider is still tested unrotated, whereas Unity casts
        /// against each collider's own shape as its transform turns it.
        /// </summary>
        private static List<RaycastHit2D> CastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                float d; Vector2 n, p;
                if (!PhysicsShapes.Cast(c, origin, dir, radius, distance, out d, out n, out p)) continue;
                RaycastHit2D hit = new RaycastHit2D();
                hit.collider = c;
                hit.point = p;
                hit.normal = n;
                hit.distance = d;
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = CastAll(origin, 0f, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(CastAll(origin, 0f, direction, distance, layerMask), results);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = CastAll(origin, radius, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = Candidates(layerMask).FindAll(c => PhysicsShapes.OverlapCircle(c, point, radius));
            return Fill(found, results);
        }

        // The angle is not applied: the box is tested axis-aligned.
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            Vector2 half = new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
            List<Collider2D> found = Candidates(layerMask).FindAll(c => PhysicsShapes.OverlapBox(c, point, half));
            return Fill(found, results);
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            Vector2 center = (pointA + pointB) * 0.5f;
            Vector2 half = new Vector2(Math.Abs(pointA.x - pointB.x) * 0.5f, Math.Abs(pointA.y - pointB.y) * 0.5f);
            List<Collider2D> found = Candidates(layerMask).FindAll(c => PhysicsShapes.OverlapBox(c, center, half));
            return Fill(found, results);
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = Candidates(layerMask).FindAll(c => PhysicsShapes.ContainsPoint(c, point));
            return Fill(found, results);
        }
    }
}
