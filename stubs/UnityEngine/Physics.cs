// Stand-in for Unity's physics, plain: every collider is the unit box of its transform; raycasts test those boxes;
// a Rigidbody moves by its velocity each frame; overlapping colliders send OnTriggerEnter/Stay/Exit (either is a trigger)
// or, when one of them has a Rigidbody, OnCollisionEnter to both objects; CharacterController.Move moves its transform and
// stops at solid colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        // Whether the two move as one, so they never collide: as in Unity, colliders of the same object or of the same
        // body (the nearest Rigidbody or CharacterController up the hierarchy).
        internal bool together(Collider other) { return owner() == other.owner(); }

        GameObject owner()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null) return t.gameObject;
            return gameObject;
        }

        // The world-space box that holds the collider's rotated box.
        internal void bounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }

        internal bool overlaps(Collider other)
        {
            Vector3 a0, a1, b0, b1;
            bounds(out a0, out a1);
            other.bounds(out b0, out b1);
            return a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y && a0.z < b1.z && b0.z < a1.z;
        }

        // Distance along the ray to the box, or -1; a ray that starts inside the box does not hit it.
        internal float raycast(Vector3 origin, Vector3 direction, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -0.5f || o[i] > 0.5f) return -1;
                    continue;
                }
                float t1 = (-0.5f - o[i]) / d[i], t2 = (0.5f - o[i]) / d[i];
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; axis = i; sign = d[i] > 0 ? -1 : 1; }
                tmax = Math.Min(tmax, far);
            }
            if (tmin > tmax || tmin < 0 || axis < 0) return -1;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            normal = (transform.TransformPoint(n) - transform.TransformPoint(Vector3.zero)).normalized;
            return tmin;
        }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>
    /// Nothing here changes velocity: there is no gravity, drag or collision response, so a body
    /// moves by its velocity alone and passes through solid colliders, while Unity applies gravity
    /// by default and keeps solid colliders apart; freezeRotation is only stored.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool freezeRotation { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 normal, Vector3 moveDirection)
        {
            this.controller = controller;
            this.collider = collider;
            this.normal = normal;
            this.moveDirection = moveDirection;
            // The point lies half a unit back along the normal from the controller's position, not
            // on the surface that was hit as in Unity.
            point = controller.transform.position - normal * 0.5f;
        }

        public CharacterController controller { get; private set; }
        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Vector3 normal { get; private set; }
        public Vector3 moveDirection { get; private set; }
        public Vector3 point { get; private set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            direction = direction.normalized;
            float best = maxDistance;
            foreach (var c in EngineHost.components.ToArray())
            {
                var collider = c as Collider;
                if (collider == null || !collider.live || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                Vector3 normal;
                float t = collider.raycast(origin, direction, out normal);
                if (t >= 0 && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = collider, distance = t, point = origin + direction * t, normal = normal };
                }
            }
            return hitInfo.collider != null;
        }

        // One physics step per frame: rigidbodies move, then contacts between a moving body and the other colliders.
        internal static void step()
        {
            var all = EngineHost.components.ToArray();
            foreach (var c in all)
                if (c is Rigidbody body && !body.destroyed && body.gameObject.activeInHierarchy)
                    body.transform.position += body.velocity * Time.deltaTime;
            var now = new HashSet<(Collider, Collider)>();
            foreach (var c in all)
            {
                var mover = c as Collider;
                if (mover == null || !mover.live || (!body(mover) && !(mover is CharacterController))) continue;
                foreach (var o in all)
                {
                    var other = o as Collider;
                    if (other == null || other == mover || !other.live || other.together(mover)) continue;
                    if (now.Contains((other, mover)) || !mover.overlaps(other)) continue;
                    now.Add((mover, other));
                }
            }
            foreach (var pair in now)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                bool was = touching.Contains(pair) || touching.Contains((pair.Item2, pair.Item1));
                // Solid contacts send only OnCollisionEnter, at the midpoint of the two positions
                // with the normal between them; Unity also sends OnCollisionStay and
                // OnCollisionExit and reports the real contact points.
                if (trigger) contact(pair, was ? "OnTriggerStay" : "OnTriggerEnter");
                // A CharacterController walking into things gets OnControllerColliderHit; a Rigidbody that meets it collides.
                else if (!was && (body(pair.Item1) || body(pair.Item2)))
                    collide(pair.Item1, pair.Item2, new ContactPoint { point = (pair.Item1.transform.position + pair.Item2.transform.position) * 0.5f, normal = (pair.Item1.transform.position - pair.Item2.transform.position).normalized });
            }
            foreach (var pair in touching)
                if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1)) && (pair.Item1.isTrigger || pair.Item2.isTrigger)
                    && !pair.Item1.destroyed && !pair.Item2.destroyed)
                    contact(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        internal static bool body(Collider c) { return c.GetComponent<Rigidbody>() != null; }

        static void contact((Collider, Collider) pair, string message)
        {
            send(pair.Item1, message, pair.Item2);
            send(pair.Item2, message, pair.Item1);
        }

        // OnCollisionEnter to both objects, at one contact point.
        internal static void collide(Collider a, Collider b, ContactPoint contact)
        {
            var contacts = new[] { contact };
            send(a, "OnCollisionEnter", new Collision { collider = b, contacts = contacts });
            send(b, "OnCollisionEnter", new Collision { collider = a, contacts = contacts });
        }

        // Like Unity, physics messages reach disabled scripts too, and a collider with no Rigidbody of its own belongs to
        // the nearest one above it, whose object gets its messages as well.
        internal static void send(Collider target, string message, object argument)
        {
            if (target.destroyed) return;
            var objects = new List<GameObject> { target.gameObject };
            var t = body(target) ? null : target.transform.parent;
            while (t != null && t.GetComponent<Rigidbody>() == null) t = t.parent;
            if (t != null) objects.Add(t.gameObject);
            foreach (var go in objects)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour) EngineHost.Call(c, message, argument);
        }
    }
}
