/*
 * Contour command that exposes jitter values and a target Gabor count. It offers Initialize plus
 * spawn attempts that return a bool and whose forceSpawn defaults to false.
 */
namespace Vision
{
    public interface IContourCommand
    {
        float OrientationJitter { get; }
        float SpatialJitter { get; }
        int TargetGaborCount { get; }

        void Initialize();

        bool TrySpawnTarget(int argument, bool forceSpawn = false);
        bool TrySpawnDistractor(int argument, bool forceSpawn = false);
    }
}
