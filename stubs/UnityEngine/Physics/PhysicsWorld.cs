// Stand-in for Unity's engine (not Unity's code): the fixed-step simulation, box sweeps and contact messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        /// <summary>Points from the other collider toward this one.</summary>
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    /// <summary>Simulation state and helpers shared by the physics stand-in.</summary>
    internal static class PhysicsWorld
    {
        const float TouchEpsilon = 1e-3f;
        static bool hooked;
        static Dictionary<long, (Collider a, Collider b, bool trigger)> contacts = new Dictionary<long, (Collider, Collider, bool)>();

        internal static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            PlayerLoop.FixedStep += Step;
            PlayerLoop.Resetting += () =>
            {
                contacts.Clear();
                Physics.gravity = new Vector3(0f, -9.81f, 0f);
            };
        }

        /// <summary>Enabled colliders on active objects.</summary>
        internal static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (c.enabled)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        internal static Vector3 RotatedExtents(Quaternion q, Vector3 h)
        {
            Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
            return new Vector3(
                Math.Abs(r.x) * h.x + Math.Abs(u.x) * h.y + Math.Abs(f.x) * h.z,
                Math.Abs(r.y) * h.x + Math.Abs(u.y) * h.y + Math.Abs(f.y) * h.z,
                Math.Abs(r.z) * h.x + Math.Abs(u.z) * h.y + Math.Abs(f.z) * h.z);
        }

        internal static bool IsUnder(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
            {
                if (t == root)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool Excluded(Collider a, Collider b) =>
            (a.excludeLayers.value & (1 << b.gameObject.layer)) != 0 || (b.excludeLayers.value & (1 << a.gameObject.layer)) != 0;

        /// <summary>
        /// How far (signed, at most d) the colliders in own, already shifted by offset, may move along one
        /// axis before touching one of solids.
        /// </summary>
        internal static float Free(List<Collider> own, List<Collider> solids, Vector3 offset, int axis, float d)
        {
            if (d == 0f)
            {
                return 0f;
            }
            float best = Math.Abs(d), start = best;
            foreach (var a in own)
            {
                a.GetBox(out var a0, out var a1);
                a0 += offset;
                a1 += offset;
                foreach (var b in solids)
                {
                    if (!Excluded(a, b))
                    {
                        b.GetBox(out var b0, out var b1);
                        best = Math.Min(best, Gap(a0, a1, b0, b1, axis, d > 0f));
                    }
                }
            }
            return best == start ? d : Math.Sign(d) * best;
        }

        static float Gap(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, int i, bool forward)
        {
            const float e = 1e-4f;
            int least = i;
            float leastOverlap = float.MaxValue;
            for (int j = 0; j < 3; j++)
            {
                float o = Math.Min(a1[j], b1[j]) - Math.Max(a0[j], b0[j]);
                if (j != i && o <= e)
                {
                    return float.MaxValue; // apart, or only touching, sideways
                }
                if (o < leastOverlap)
                {
                    leastOverlap = o;
                    least = j;
                }
            }
            float gap = forward ? b0[i] - a1[i] : a0[i] - b1[i];
            if (gap >= -e)
            {
                return Math.Max(0f, gap);
            }
            if (forward ? b1[i] <= a0[i] + e : b0[i] >= a1[i] - e)
            {
                return float.MaxValue; // behind
            }
            // Already inside: only a deeper move along the least-penetrated axis is refused, so it can slide out.
            bool toward = forward == (a0[i] + a1[i] < b0[i] + b1[i]);
            return least == i && toward ? 0f : float.MaxValue;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var live = Live();
            foreach (var rb in Object.FindObjectsByType<Rigidbody>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                rb.Step(dt, live);
            }
            UpdateContacts(live);
        }

        /// <summary>A CharacterController moves on its own; other colliders go with their Rigidbody, or are static (null).</summary>
        static Object Group(Collider c) => c is CharacterController ? c : c.attachedRigidbody;

        static bool Dynamic(Object group) => group is Rigidbody rb && !rb.isKinematic;

        static void UpdateContacts(List<Collider> live)
        {
            int n = live.Count;
            var min = new Vector3[n];
            var max = new Vector3[n];
            var group = new Object[n];
            for (int i = 0; i < n; i++)
            {
                live[i].GetBox(out min[i], out max[i]);
                group[i] = Group(live[i]);
            }
            var now = new Dictionary<long, (Collider a, Collider b, bool trigger)>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Two static colliders, or two parts of one body, never touch.
                    if (ReferenceEquals(group[i], group[j]) || Excluded(a, b) || !Touch(min[i], max[i], min[j], max[j]))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (trigger || Dynamic(group[i]) || Dynamic(group[j]))
                    {
                        int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                        now[((long)Math.Min(ia, ib) << 32) ^ (uint)Math.Max(ia, ib)] = (a, b, trigger);
                    }
                }
            }
            var old = contacts;
            contacts = now;
            // Only Enter and Exit messages are sent, once each when a pair starts or stops
            // touching. Unity also sends OnCollisionStay and OnTriggerStay on every physics step
            // while a pair stays in contact; this stub never sends them.
            foreach (var kv in old)
            {
                if (!now.TryGetValue(kv.Key, out var cur) || cur.trigger != kv.Value.trigger)
                {
                    Notify(kv.Value, "Exit");
                }
            }
            foreach (var kv in now)
            {
                if (!old.TryGetValue(kv.Key, out var was) || was.trigger != kv.Value.trigger)
                {
                    Notify(kv.Value, "Enter");
                }
            }
        }

        static bool Touch(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
        {
            for (int i = 0; i < 3; i++)
            {
                if (a0[i] > b1[i] + TouchEpsilon || a1[i] < b0[i] - TouchEpsilon)
                {
                    return false;
                }
            }
            return true;
        }

        static void Notify((Collider a, Collider b, bool trigger) p, string phase)
        {
            Send(p.a, p.b, p.trigger, phase);
            Send(p.b, p.a, p.trigger, phase);
        }

        /// <summary>Sends to the collider's object, and to its Rigidbody's object when that is another one.</summary>
        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null)
            {
                return;
            }
            var go = self.gameObject;
            // An Exit collision is built like an Enter one, with one contact taken from the boxes
            // as they lie now, even if they no longer overlap. In Unity, the collision passed to
            // OnCollisionExit carries no contacts.
            object arg = trigger ? other : MakeCollision(self, other);
            string method = (trigger ? "OnTrigger" : "OnCollision") + phase;
            PlayerLoop.SendMessage(go, method, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go)
            {
                PlayerLoop.SendMessage(rb.gameObject, method, arg);
            }
        }

        static Vector3 ImpactVelocity(Collider c)
        {
            var rb = c.attachedRigidbody;
            return rb != null && !rb.isKinematic ? rb.impactVelocity : Vector3.zero;
        }

        /// <summary>The collision as self sees it: one contact at the middle of the boxes' overlap.</summary>
        static Collision MakeCollision(Collider self, Collider other)
        {
            var result = new Collision { collider = other, contacts = new ContactPoint[0] };
            if (other == null)
            {
                return result;
            }
            result.rigidbody = other.attachedRigidbody;
            result.relativeVelocity = ImpactVelocity(other) - ImpactVelocity(self);
            self.GetBox(out var a0, out var a1);
            other.GetBox(out var b0, out var b1);
            Vector3 point = Vector3.zero, normal = Vector3.zero;
            int least = 0;
            float leastOverlap = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float lo = Math.Max(a0[i], b0[i]), hi = Math.Min(a1[i], b1[i]);
                point[i] = (lo + hi) * 0.5f;
                if (hi - lo < leastOverlap)
                {
                    leastOverlap = hi - lo;
                    least = i;
                }
            }
            normal[least] = a0[least] + a1[least] < b0[least] + b1[least] ? -1f : 1f;
            result.contacts = new[] { new ContactPoint { point = point, normal = normal } };
            return result;
        }
    }
}
