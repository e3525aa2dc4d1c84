// Stand-in for Unity's engine (not Unity's code): animators that record triggers, particle systems that hold state.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>(SI) Hashes of every trigger set, oldest first.</summary>
        public List<int> Triggers { get; } = new List<int>();

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) => Triggers.Add(id);

        /// <summary>A deterministic 32-bit FNV-1a hash of the name's UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            var hash = 2166136261u;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash = unchecked((hash ^ b) * 16777619u);
            }
            return unchecked((int)hash);
        }
    }

    /// <summary>Holds play state and simulated time; emits nothing.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public float time { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system.isPlaying = true;
            }
        }

        /// <summary>Fast-forwards by t seconds (from zero when restart) and leaves the system paused.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system.time = restart ? t : system.time + t;
                system.isPlaying = false;
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
