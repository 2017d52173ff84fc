/*
 * Medal tiers from Miss (0) to Gold (3); MAX implicitly equals 4.
 */
namespace Vision
{
    public enum Medal : int
    {
        Miss = 0,
        Bronze = 1,
        Silver = 2,
        Gold = 3,
        MAX
    }
}
