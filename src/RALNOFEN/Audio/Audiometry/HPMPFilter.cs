namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// The output filters of the pod's oscillator. PodManager sends a filter's number to the pod as its
    /// Left/RightFilterType setting to match the calibration set being presented.
    /// </summary>
    public static class HPMPFilter
    {
        public enum PodHPMPFilter
        {
            Tone = 0,
            Narrowband,
            Broadband
        }
    }
}
