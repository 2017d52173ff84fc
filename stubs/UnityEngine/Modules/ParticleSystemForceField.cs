// Stand-in for UnityEngine.ParticleSystemForceField (Unity engine): a component the app only looks up; nothing is simulated.
namespace UnityEngine
{
    public class ParticleSystemForceField : Behaviour
    {
    }
}
