// Stand-in for Unity's engine (not Unity's code): keyframed curve with Hermite interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>Copy of the keys, sorted by time.</summary>
        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list.Clear();
                foreach (Keyframe k in value ?? Array.Empty<Keyframe>())
                {
                    AddKey(k);
                }
            }
        }

        /// <summary>Inserts in time order; returns the index, or -1 if a key already has that time.</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < list.Count && list[i].time < key.time)
            {
                i++;
            }
            if (i < list.Count && list[i].time == key.time)
            {
                return -1;
            }
            list.Insert(i, key);
            return i;
        }

        /// <summary>
        /// Cubic Hermite between the neighbouring keys using their out/in tangents; holds the
        /// first and last values outside the key range. An infinite tangent makes a step.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = list.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= list[0].time)
            {
                return list[0].value;
            }
            if (time >= list[n - 1].time)
            {
                return list[n - 1].value;
            }
            int i = 1;
            while (list[i].time < time)
            {
                i++;
            }
            Keyframe k0 = list[i - 1], k1 = list[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
