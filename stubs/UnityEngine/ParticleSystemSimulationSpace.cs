// Stand-in for UnityEngine.ParticleSystemSimulationSpace (Unity engine): where particles move.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        World = 1
    }
}
