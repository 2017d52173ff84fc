/*
 * Four filter shapes numbered 0 to 3; MAX implicitly equals 4, their count.
 */
namespace Stimuli.Transforms
{
    public enum SimpleFilterType : int
    {
        Bandpass = 0,
        Highpass = 1,
        Lowpass = 2,
        Notch = 3,
        MAX
    }
}
