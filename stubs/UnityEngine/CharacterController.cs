// Stand-in for Unity's CharacterController, plain: Move moves its transform one axis at a time and stops at solid colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public CollisionFlags collisionFlags { get; private set; }
        public bool isGrounded { get { return (collisionFlags & CollisionFlags.Below) != 0; } }

        // Moves one axis at a time; an axis that would enter a solid collider is not moved, and the hit is reported.
        public CollisionFlags Move(Vector3 motion)
        {
            collisionFlags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            for (int axis = 0; axis < 3; axis++)
            {
                if (motion[axis] == 0) continue;
                Vector3 step = Vector3.zero;
                step[axis] = motion[axis];
                transform.position += step;
                Collider blocker = Physics.solidOverlap(this);
                if (blocker == null) continue;
                transform.position -= step;
                Vector3 normal = Vector3.zero;
                normal[axis] = -Math.Sign(motion[axis]);
                collisionFlags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                hits.Add(new ControllerColliderHit(this, blocker, normal, motion.normalized));
            }
            foreach (var hit in hits) Physics.send(this, "OnControllerColliderHit", hit);
            return collisionFlags;
        }
    }
}
