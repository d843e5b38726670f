// Stand-in for UnityEngine.ParticleSystem (Unity engine): simulates nothing; holds what is set on it and whether it
// plays, from Play until Stop.
namespace UnityEngine
{
    /// <summary>
    /// Play and Stop only set a flag, on each ParticleSystem below it when withChildren; IsAlive
    /// reads those flags, so it turns false at Stop, unlike Unity, where particles still living
    /// keep it true.
    /// </summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
        }

        public float startSpeed = 5f;
        public float startSize = 1f;
        public float emissionRate = 10f;
        public ParticleSystemSimulationSpace simulationSpace;
        private bool m_Playing;

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                lSystem.m_Playing = true;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                lSystem.m_Playing = false;
            }
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                if (lSystem.m_Playing)
                {
                    return true;
                }
            }
            return false;
        }

        private ParticleSystem[] Systems(bool pWithChildren)
        {
            return pWithChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
        }

        // No particle is made, so there are none to get or set.
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
        }

        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        public void SetParticles(Particle[] particles, int size)
        {
        }
    }
}
