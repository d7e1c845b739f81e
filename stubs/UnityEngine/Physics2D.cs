// Stand-in for Unity's 2D physics: no registry serves Unity. Rigidbody2D moves its object by
// linearVelocity each fixed step; boxes that overlap a moving body push it out and raise
// OnCollisionEnter2D on both sides once as the contact begins (normal from the other collider toward
// the receiver, point on the touching faces); triggers raise OnTriggerEnter2D once as the overlap
// begins. Inactive objects and disabled colliders take no part; queries honour layer masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        internal override void OnAttach() => Physics2D.Bodies.Add(this);
        internal override void OnDetach() => Physics2D.Bodies.Remove(this);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal override void OnAttach() => Physics2D.Colliders.Add(this);
        internal override void OnDetach() => Physics2D.Colliders.Remove(this);
        internal bool Active => enabled && gameObject.activeInHierarchy;
        internal virtual (Vector2 min, Vector2 max) Box => (transform.position, transform.position);

        public Vector2 ClosestPoint(Vector2 position)
        {
            var (min, max) = Box;
            return new Vector2(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new(1f, 1f);

        internal override (Vector2 min, Vector2 max) Box
        {
            get
            {
                Vector2 c = transform.position, s = transform.lossyScale, half = new(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
                return (c - half, c + half);
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        readonly ContactPoint2D _contact;
        internal Collision2D(Collider2D other, ContactPoint2D contact) => (collider, _contact) = (other, contact);
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
        public ContactPoint2D GetContact(int index) => _contact;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
    }

    public static class Physics2D
    {
        internal static readonly List<Rigidbody2D> Bodies = new();
        internal static readonly List<Collider2D> Colliders = new();
        static readonly HashSet<(Collider2D, Collider2D)> Touching = new();
        const float ContactSlop = 0.01f;

        internal static void Step(float dt)
        {
            Touching.RemoveWhere(p => !p.Item1.Active || !p.Item2.Active);
            foreach (var body in Bodies.ToArray())
            {
                if (!body.gameObject.activeInHierarchy) continue;
                body.transform.position += (Vector3)(body.linearVelocity * dt);
                var own = body.GetComponent<Collider2D>();
                if (own == null || !own.Active) continue;
                foreach (var other in Colliders.ToArray())
                    if (other != own && other.Active && other.GetComponent<Rigidbody2D>() == null && own.Active)
                        Resolve(body, own, other);
            }
        }

        static void Resolve(Rigidbody2D body, Collider2D own, Collider2D other)
        {
            var (aMin, aMax) = own.Box;
            var (bMin, bMax) = other.Box;
            float left = aMax.x - bMin.x, right = bMax.x - aMin.x, down = aMax.y - bMin.y, up = bMax.y - aMin.y;
            float penX = Math.Min(left, right), penY = Math.Min(down, up);
            var pair = (own, other);
            if (penX < -ContactSlop || penY < -ContactSlop)
            {
                Touching.Remove(pair);
                return;
            }
            if (penX <= 0f || penY <= 0f || Touching.Contains(pair) && (own.isTrigger || other.isTrigger)) return;
            bool begins = Touching.Add(pair);
            if (own.isTrigger || other.isTrigger)
            {
                PlayerLoop.SendToAll(other.gameObject, "OnTriggerEnter2D", own);
                PlayerLoop.SendToAll(own.gameObject, "OnTriggerEnter2D", other);
                return;
            }
            // The body leaves along the axis of least overlap; the normal points from the other box to it.
            Vector2 normal = penX < penY ? new Vector2(left < right ? -1f : 1f, 0f) : new Vector2(0f, down < up ? -1f : 1f);
            float depth = Math.Min(penX, penY);
            body.transform.position += (Vector3)(normal * depth);
            float into = Vector2.Dot(body.linearVelocity, normal);
            if (into < 0f) body.linearVelocity -= normal * into;
            if (!begins) return;
            (aMin, aMax) = own.Box;
            var overlapMid = new Vector2((Math.Max(aMin.x, bMin.x) + Math.Min(aMax.x, bMax.x)) / 2f, (Math.Max(aMin.y, bMin.y) + Math.Min(aMax.y, bMax.y)) / 2f);
            var point = normal.x != 0f ? new Vector2(normal.x > 0f ? bMax.x : bMin.x, overlapMid.y) : new Vector2(overlapMid.x, normal.y > 0f ? bMax.y : bMin.y);
            PlayerLoop.SendToAll(own.gameObject, "OnCollisionEnter2D", new Collision2D(other, new ContactPoint2D { point = point, normal = normal }));
            PlayerLoop.SendToAll(other.gameObject, "OnCollisionEnter2D", new Collision2D(own, new ContactPoint2D { point = point, normal = -normal }));
        }

        static bool InMask(Collider2D c, int mask) => c.Active && (mask & (1 << c.gameObject.layer)) != 0;

        /// <summary>The collider nearest the point among those within the radius.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            Collider2D best = null;
            float bestDistance = radius;
            foreach (var c in Colliders)
            {
                if (!InMask(c, layerMask)) continue;
                float d = (c.ClosestPoint(point) - point).magnitude;
                if (d <= bestDistance) (best, bestDistance) = (c, d);
            }
            return best;
        }

        /// <summary>The first collider the segment meets, and where.</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            Vector2 dir = end - start;
            foreach (var c in Colliders)
            {
                if (!InMask(c, layerMask)) continue;
                var (min, max) = c.Box;
                float enter = 0f, exit = 1f;
                if (!Slab(start.x, dir.x, min.x, max.x, ref enter, ref exit) || !Slab(start.y, dir.y, min.y, max.y, ref enter, ref exit) || enter >= nearest) continue;
                nearest = enter;
                hit = new RaycastHit2D { collider = c, point = start + dir * enter };
            }
            return hit;
        }

        static bool Slab(float origin, float dir, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(dir) < 1e-7f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }
}
