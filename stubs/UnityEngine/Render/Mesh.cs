// Stand-in for Unity's engine (not Unity's code): meshes, textures and sprites as plain data holders.
using System;

namespace UnityEngine
{
    /// <summary>Keeps copies of the arrays set on it, as Unity does.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector2[] meshUv = new Vector2[0];
        private int[] meshTriangles = new int[0];

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get => (Vector3[])meshVertices.Clone();
            set => meshVertices = (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])meshUv.Clone();
            set => meshUv = (Vector2[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])meshTriangles.Clone();
            set => meshTriangles = (int[])value.Clone();
        }
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
            pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            }
            colors.CopyTo(pixels, 0);
        }

        /// <summary>
        /// Does nothing here. Unity uploads the pixels set on the texture to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is dropped here. Unity keeps it as Sprite.pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = "" };
    }
}
