// Stand-in for Unity's engine (not Unity's code): renderers and materials that only hold what scripts set.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds material slots. material/materials hand out copies owned by this renderer (made on first access),
    /// sharedMaterial(s) and SetMaterials use the given materials as they are.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        private readonly HashSet<Material> owned = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set
            {
                if (slots.Length == 0)
                {
                    slots = new Material[1];
                }
                slots[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])slots.Clone();
            set => slots = (Material[])value.Clone();
        }

        public Material material
        {
            get => slots.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (var i = 0; i < slots.Length; i++)
                {
                    Own(i);
                }
                return sharedMaterials;
            }
        }

        public void SetMaterials(List<Material> materials) => slots = materials.ToArray();

        private Material Own(int slot)
        {
            var source = slots[slot];
            if (source != null && !owned.Contains(source))
            {
                slots[slot] = new Material(source) { name = source.name + " (Instance)" };
                owned.Add(slots[slot]);
            }
            return slots[slot];
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>
        /// Always returns a new Shader with the given name, so no name fails and two calls give
        /// different objects. Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Keeps the values set on it: numbers by property name, keywords, render queue, texture offset.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> numbers;
        private readonly HashSet<string> keywords;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            numbers = new Dictionary<string, float>();
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            numbers = new Dictionary<string, float>(source.numbers);
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Shader shader { get; }

        /// <summary>-1 means the shader's own queue.</summary>
        public int renderQueue { get; set; } = -1;

        public Vector2 mainTextureOffset { get; set; }

        public void SetInt(string name, int value) => numbers[name] = value;

        public int GetInt(string name) => numbers.TryGetValue(name, out var value) ? (int)value : 0;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}
