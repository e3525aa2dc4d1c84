// Stand-in for Unity's engine (not Unity's code): cameras that project onto the Screen, canvases, lights, terrains.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled Camera on an active GameObject tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in PlayerLoop.AllGameObjects(false))
                {
                    if (!go.CompareTag("MainCamera"))
                    {
                        continue;
                    }
                    foreach (var camera in go.GetComponents<Camera>())
                    {
                        if (camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// Perspective projection onto the full screen in pixels (origin bottom left); z is the distance along the
        /// camera's forward. Points behind the camera come out mirrored, as in Unity.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            var halfWidth = halfHeight * aspect;
            return new Vector3(
                (1f + local.x / halfWidth) * Screen.width * 0.5f,
                (1f + local.y / halfHeight) * Screen.height * 0.5f,
                local.z);
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        /// <summary>True when no ancestor holds a Canvas.</summary>
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;
    }

    public class Terrain : Behaviour
    {
        /// <summary>The first enabled Terrain on an active GameObject.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                foreach (var go in PlayerLoop.AllGameObjects(false))
                {
                    foreach (var terrain in go.GetComponents<Terrain>())
                    {
                        if (terrain.enabled)
                        {
                            return terrain;
                        }
                    }
                }
                return null;
            }
        }

        public TerrainData terrainData { get; set; }
    }

    public class TerrainData : Object
    {
        public TerrainData()
        {
            name = "";
        }

        public Vector3 size { get; set; }
    }
}
