// Stand-in for Unity's CharacterController, plain: Move moves its transform one axis at a time and stops where it touches
// a solid collider, reporting each collider it touches with OnControllerColliderHit; when it begins to touch a collider and
// either of the two has a Rigidbody, both objects get OnCollisionEnter (as Physics sends for a Rigidbody that meets it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        // How far short of a collider a move stops, so the box rests on a floor or against a wall without overlapping it.
        const float skin = 0.001f;


        HashSet<Collider> touching = new HashSet<Collider>();

        // Moves one axis at a time; on each axis it stops at the nearest solid collider in its way (one it already stands
        // inside holds only motion toward it), and every collider it then touches is hit.
        public CollisionFlags Move(Vector3 motion)
        {
            var collisionFlags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            var touched = new HashSet<Collider>();
            for (int axis = 0; axis < 3; axis++)
            {
                if (motion[axis] == 0) continue;
                float sign = Math.Sign(motion[axis]), travel = Math.Abs(motion[axis]);
                Vector3 min, max;
                bounds(out min, out max);
                var ahead = new List<(Collider collider, float gap)>();
                float nearest = float.MaxValue;
                foreach (var c in EngineHost.components)
                {
                    var other = c as Collider;
                    if (other == null || other == this || !other.live || other.isTrigger || other.together(this)) continue;
                    Vector3 omin, omax;
                    other.bounds(out omin, out omax);
                    bool across = true;
                    for (int i = 0; i < 3; i++)
                        if (i != axis && !(min[i] < omax[i] && omin[i] < max[i])) across = false;
                    float gap = sign > 0 ? omin[axis] - max[axis] : min[axis] - omax[axis];
                    if (!across || gap < -skin && !against(min, max, omin, omax, axis, sign)) continue;
                    ahead.Add((other, gap));
                    nearest = Math.Min(nearest, gap);
                }
                if (nearest - skin < travel)
                {
                    travel = Math.Max(0, nearest - skin);
                    Vector3 normal = Vector3.zero;
                    normal[axis] = -sign;
                    collisionFlags |= axis != 1 ? CollisionFlags.Sides : sign < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                    foreach (var a in ahead)
                        if (a.gap <= nearest + skin && touched.Add(a.collider))
                            hits.Add(new ControllerColliderHit(this, a.collider, normal, motion.normalized));
                }
                Vector3 step = Vector3.zero;
                step[axis] = sign * travel;
                transform.position += step;
            }
            foreach (var hit in hits) Physics.send(this, "OnControllerColliderHit", hit);
            foreach (var hit in hits)
                if (!touching.Contains(hit.collider) && (Physics.body(this) || Physics.body(hit.collider)))
                    Physics.collide(this, hit.collider, new ContactPoint { point = hit.point, normal = hit.normal });
            touching = touched;
            return collisionFlags;
        }

        // Whether a collider the controller already overlaps holds a move along this axis: it overlaps least along this
        // axis (that is the face between them) and the move goes toward its middle.
        static bool against(Vector3 min, Vector3 max, Vector3 omin, Vector3 omax, int axis, float sign)
        {
            for (int i = 0; i < 3; i++)
                if (Math.Min(max[i], omax[i]) - Math.Max(min[i], omin[i]) < Math.Min(max[axis], omax[axis]) - Math.Max(min[axis], omin[axis])) return false;
            return sign * (omin[axis] + omax[axis] - min[axis] - max[axis]) > 0;
        }
    }
}
