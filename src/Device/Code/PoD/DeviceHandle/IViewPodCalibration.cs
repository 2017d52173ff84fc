/*
 * Declares read-only queries over calibration data: each takes a frequency source, and the level
 * and error queries also take a selected frequency.
 */
using System;
using System.Collections.Generic;

namespace Pod
{
    public enum FrequencySource
    {
        PureTone,
        NarrowBand,
        BroadBand,
        Oscillator,
    }

    public interface IViewPodCalibration
    {
        string GetCalibrationDate();

        SortedSet<Double> GetFrequencies(FrequencySource frequencySource);

        /// <summary>
        /// Each row holds three text fields: a level and two data values.
        /// </summary>
        List<(string levelText, string dataText1, string dataText2)> GetLevels(FrequencySource frequencySource, double selectedFrequency);

        double GetLargestError(FrequencySource frequencySource, double selectedFrequency);
    }
}
