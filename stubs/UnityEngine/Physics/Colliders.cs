// Stand-in for Unity's engine (not Unity's code): colliders, each approximated by its world axis-aligned box.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public Collider() => PhysicsWorld.Hook();

        /// <summary>Like Behaviour.enabled, but without OnEnable/OnDisable (as in Unity).</summary>
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>Contacts with colliders on these layers are ignored.</summary>
        public LayerMask excludeLayers { get; set; }

        /// <summary>The Rigidbody on this object or a parent; a CharacterController moves on its own, so it has none.</summary>
        public Rigidbody attachedRigidbody => this is CharacterController ? null : GetComponentInParent<Rigidbody>();

        /// <summary>Local centre and size of the shape's box.</summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.one;
        }

        /// <summary>World AABB of the local box moved, scaled and rotated by the transform.</summary>
        internal virtual void GetBox(out Vector3 min, out Vector3 max)
        {
            LocalBox(out var center, out var size);
            var t = transform;
            var c = t.TransformPoint(center);
            var h = Vector3.Scale(t.lossyScale, size) * 0.5f;
            var e = PhysicsWorld.RotatedExtents(t.rotation, new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)));
            min = c - e;
            max = c + e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = size;
        }
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    /// <summary>
    /// An upright capsule moved by Move: it slides axis by axis (y, then x, z) up to solid colliders and
    /// climbs ledges up to stepOffset high.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            if (!enabled || !gameObject.activeInHierarchy)
            {
                transform.position += motion;
                return flags;
            }
            var own = new List<Collider> { this };
            var solids = PhysicsWorld.Live().FindAll(c => !c.isTrigger && !PhysicsWorld.IsUnder(c.transform, transform));
            var moved = Vector3.zero;
            moved.y = PhysicsWorld.Free(own, solids, moved, 1, motion.y);
            if (moved.y != motion.y)
            {
                flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
            }
            for (int axis = 0; axis < 3; axis += 2)
            {
                float d = motion[axis];
                float got = PhysicsWorld.Free(own, solids, moved, axis, d);
                if (got != d && stepOffset > 0f)
                {
                    // Step: rise, move along, settle back down; kept only if it got further.
                    var up = moved;
                    up.y += PhysicsWorld.Free(own, solids, moved, 1, stepOffset);
                    up[axis] += PhysicsWorld.Free(own, solids, up, axis, d);
                    up.y += PhysicsWorld.Free(own, solids, up, 1, moved.y - up.y);
                    if (Math.Abs(up[axis] - moved[axis]) > Math.Abs(got) + 1e-4f)
                    {
                        moved = up;
                        continue;
                    }
                }
                if (got != d)
                {
                    flags |= CollisionFlags.Sides;
                }
                moved[axis] += got;
            }
            transform.position += moved;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }
}
