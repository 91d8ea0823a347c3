// Stand-in for Unity's 2D physics queries: point and circle overlaps over enabled colliders on active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();

        /// <summary>The point in the collider's own space (offset removed, scale and rotation undone).</summary>
        internal Vector2 Local(Vector2 world) => (Vector2)transform.InverseTransformPoint(world) - offset;
        internal virtual bool ContainsLocal(Vector2 p) => false;
        internal virtual float Reach => 0;
        public bool OverlapPoint(Vector2 p) => isActiveAndEnabled && ContainsLocal(Local(p));
        public Bounds bounds
        {
            // Reach makes the bounds a square and ignores rotation, so a 2 by 1 BoxCollider2D at
            // unit scale reports size 2 by 2, unlike Unity, which gives the box's own axis-aligned
            // extent, 2 by 1 here.
            get { var s = transform.lossyScale; var r = Reach; return new Bounds(transform.TransformPoint(offset), new Vector3(2 * r * Mathf.Abs(s.x), 2 * r * Mathf.Abs(s.y), 0)); }
        }

        internal bool OverlapsCircle(Vector2 center, float radius)
        {
            if (OverlapPoint(center)) return true;
            // Sample the circle's rim and a few inner rings: plain, but enough for the scripts' item checks.
            for (int ring = 1; ring <= 3; ring++)
                for (int i = 0; i < 16; i++)
                {
                    var a = i * Mathf.PI / 8; var r = radius * ring / 3f;
                    if (ContainsLocal(Local(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r))) return true;
                }
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool ContainsLocal(Vector2 p) => Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2;
        internal override float Reach => Mathf.Max(size.x, size.y) / 2;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool ContainsLocal(Vector2 p) => p.magnitude <= radius;
        internal override float Reach => radius;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override bool ContainsLocal(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
                if ((points[i].y > p.y) != (points[j].y > p.y) &&
                    p.x < (points[j].x - points[i].x) * (p.y - points[i].y) / (points[j].y - points[i].y) + points[i].x)
                    inside = !inside;
            return inside;
        }
        internal override float Reach => points.Length == 0 ? 0 : points.Max(p => p.magnitude);
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public bool isKinematic;
        public bool simulated = true;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Live() =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Collider2D>()).Where(c => !c._destroyed && c.enabled);

        /// <summary>Sort key: sorting layer, then order, of the renderer on the collider's object (or its parents); nearer z wins a tie.</summary>
        static (int, int, float) Front(Collider2D c)
        {
            var r = c.GetComponent<Renderer>() ?? c.GetComponentInParent<Renderer>();
            return r == null ? (SortingLayer.NameToID("Default"), 0, -c.transform.position.z) : (r.sortingLayerID, r.sortingOrder, -c.transform.position.z);
        }

        public static Collider2D OverlapPoint(Vector2 point) =>
            Live().Where(c => c.OverlapPoint(point)).OrderByDescending(Front).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Live().Where(c => c.OverlapPoint(point)).OrderByDescending(Front).ToArray();
        public static Collider2D OverlapCircle(Vector2 point, float radius) => OverlapCircleAll(point, radius).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Live().Where(c => c.OverlapsCircle(point, radius)).OrderByDescending(Front).ToArray();
    }
}
