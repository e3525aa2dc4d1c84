/*
 * Scrolls the main texture of this object's material by speedX and speedY units per second. It
 * runs in Update or in FixedUpdate, as useFixedUpdate chooses. OnEnable caches the material, and
 * each tick re-reads it if the renderer's material has changed.
 */
using UnityEngine;

namespace Telranex
{
    public class TextureScroll : MonoBehaviour
    {
        [SerializeField] private bool useFixedUpdate = true;
        [SerializeField] private float speedX = 0.05f;
        [SerializeField] private float speedY = 0.05f;
        
        private Renderer renderer;
        private Material material;
        
        private void OnEnable()
        {
            renderer = GetComponent<Renderer>();
            if (renderer != null)
            {
                // Renderer.material returns this renderer's own instance, so other objects that
                // share the asset do not scroll.
                material = renderer.material;
                return;
            }
            
            material = GetComponent<ParticleSystemRenderer>().material;
        }

        private void OnDestroy()
        {
            // The instance taken from the renderer is this component's to release.
            Destroy(material);
        }

        void Update()
        {
            if (useFixedUpdate)
                return;
            
            if (renderer != null && renderer.material != material)
            {
                material = renderer.material;
            }

            // The offset keeps growing: at 0.05 per second it moves one full tile in 20 seconds.
            material.mainTextureOffset += new Vector2(
                        speedX * Time.deltaTime,
                        speedY * Time.deltaTime);
        }

        private void FixedUpdate()
        {
            if (!useFixedUpdate)
                return;
            
            if (renderer != null && renderer.material != material)
            {
                material = renderer.material;
            }
            
            material.mainTextureOffset += new Vector2(
                speedX * Time.fixedDeltaTime,
                speedY * Time.fixedDeltaTime);
        }
    }
}
