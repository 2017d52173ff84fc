/*
 * Serializable distractor kinds numbered 0 to 17, including combined _AND_ variants and Random.
 * None is 0, and MAX, which follows ScratchyNoiseMasked (17), implicitly equals 18.
 */
using System;

namespace Vision
{
    [Serializable]
    public enum DistractorType : int
    {
        None = 0,
        Shape_All = 1,
        Shape_A = 2,
        Shape_B = 3,
        Gaussian = 4,
        ScratchyNoise = 5,
        ScratchyNoise_Matched = 6,
        Noise = 7,
        TunedNoise = 8,
        Gaussian_AND_Shape = 9,
        Noise_AND_Shape = 10,
        TunedNoise_AND_Gaussian = 11,
        TunedNoise_AND_ScratchyNoise_Matched = 12,
        Gabor = 13,
        BroadGabor = 14,
        Random = 15,
        NoiseCircle = 16,
        ScratchyNoiseMasked = 17,
        MAX
    }
}
