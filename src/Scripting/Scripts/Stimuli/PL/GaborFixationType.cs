namespace Stimuli.PL
{
    public enum FixationType
    {
        None = 0, // None
        Cross = 1, // White cross
        Bullseye = 2, // Bullseye
        Point = 3, // A single point in the middle of the screen
        Target = 4, // A target with concentric circles
        /// <summary>
        /// The values run from None at 0 to Target at 4, so MAX is 5.
        /// </summary>
        MAX // MAX type
    }
}
