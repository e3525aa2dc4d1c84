// Stand-in for Unity's engine (not Unity's code): a rigid body integrated each fixed step by PhysicsWorld.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotation = 112
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        ContinuousDynamic = 2
    }

    public class Rigidbody : Component
    {
        Vector3 velocity, pendingDv, pendingDw;
        /// <summary>
        /// A body here sleeps only when Sleep is called. Unity also puts a body to sleep by itself
        /// once its energy falls below sleepThreshold.
        /// </summary>
        bool sleeping;

        /// <summary>Velocity after forces and gravity, before this step's blocking: what an impact reports.</summary>
        internal Vector3 impactVelocity;

        public Rigidbody() => PhysicsWorld.Hook();

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// Step reads neither interpolation nor collisionDetectionMode, so moves are never smoothed
        /// or swept. Unity uses both settings.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>Radians per second about world axes.</summary>
        public Vector3 angularVelocity { get; set; }

        public Vector3 linearVelocity
        {
            get => velocity;
            set
            {
                velocity = value;
                sleeping = false;
            }
        }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => pendingDv += Change(force, mode);

        /// <summary>Inertia is taken as the mass.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => pendingDw += Change(torque, mode);

        public void Sleep() => sleeping = true;
        public void WakeUp() => sleeping = false;

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            sleeping = false;
            float m = Math.Max(mass, 1e-6f), dt = Time.fixedDeltaTime;
            return mode switch
            {
                ForceMode.Force => f * (dt / m),
                ForceMode.Acceleration => f * dt,
                ForceMode.Impulse => f / m,
                _ => f
            };
        }

        /// <summary>One fixed step: forces, gravity, damping, then a move that stops at solid colliders.</summary>
        internal void Step(float dt, List<Collider> live)
        {
            if (isKinematic || sleeping)
            {
                pendingDv = pendingDw = impactVelocity = Vector3.zero;
                return;
            }
            var v = velocity + pendingDv;
            var w = angularVelocity + pendingDw;
            pendingDv = pendingDw = Vector3.zero;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v *= 1f / (1f + dt * linearDamping);
            w *= 1f / (1f + dt * angularDamping);
            if ((constraints & RigidbodyConstraints.FreezeRotation) != 0)
            {
                w = Vector3.zero;
            }
            impactVelocity = v;

            var own = live.FindAll(c => !c.isTrigger && c.attachedRigidbody == this);
            var solids = live.FindAll(c => !c.isTrigger && c.attachedRigidbody != this);
            var moved = Vector3.zero;
            // Moves along y, then x, then z, and clips each axis on its own. Unity solves all
            // contacts together rather than in a fixed axis order.
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = v[axis] * dt;
                moved[axis] = PhysicsWorld.Free(own, solids, moved, axis, d);
                if (moved[axis] != d)
                {
                    // Blocked: the normal speed is lost, and friction (0.6) eats into the other two.
                    float lost = Math.Abs(v[axis]) * 0.6f;
                    v[axis] = 0f;
                    for (int j = 0; j < 3; j++)
                    {
                        if (j != axis)
                        {
                            v[j] = Math.Sign(v[j]) * Math.Max(0f, Math.Abs(v[j]) - lost);
                        }
                    }
                }
            }
            velocity = v;
            angularVelocity = w;
            transform.position += moved;
            if (w.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
            }
        }
    }
}
