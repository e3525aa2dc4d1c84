/*
 * Fast-forwards its particle system by simulateTime seconds at Start and then plays it, so it
 * begins already filled with particles.
 */
using UnityEngine;

public class ParticlesAutoSimulate : MonoBehaviour
{
    public float simulateTime = 1000;

    private void Start()
    {
        var particles = GetComponent<ParticleSystem>();
        particles.Simulate(simulateTime, true, true);
        particles.Play();
    }
}
