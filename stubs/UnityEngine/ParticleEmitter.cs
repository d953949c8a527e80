// Stand-in for the Unity engine's legacy ParticleEmitter (UnityEngine), written for this game's scripts.
// Plain state: no particles are made.
namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public Vector3 localVelocity;
        public void ClearParticles() { }
    }
}
