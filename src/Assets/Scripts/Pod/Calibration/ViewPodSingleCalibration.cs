/*
 * Presents one calibration profile for a chosen signal source and frequency. GetFrequencies lists
 * every frequency the profile holds for that source. GetLevels and GetLargestError look up the
 * level list at the chosen frequency through GetCalibrationPoints, walk it in stored order and
 * convert each channel's RMS to dB. Rows show each level's output and its step from the previous
 * entry. The largest error measures how far each step departs from the matching step in LevelHL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable PossibleMultipleEnumeration

namespace Pod
{
    public class ViewPodSingleCalibration : IViewPodCalibration
    {
        /// <summary>
        /// Fixed at construction and not null-checked, so a null profile fails on first use.
        /// </summary>
        private readonly RALNOFEN.Audio.Audiometry.CalibrationProfile profile;

        public ViewPodSingleCalibration(RALNOFEN.Audio.Audiometry.CalibrationProfile calibrationProfile)
        {
            this.profile = calibrationProfile;
        }

        /// <summary>
        /// Short date and short time in the current culture, joined by a space.
        /// </summary>
        public string GetCalibrationDate()
        {
            return this.profile.CalibrationDate.ToShortDateString() + " " + this.profile.CalibrationDate.ToShortTimeString();
        }

        /// <summary>
        /// Returns the profile's frequencies for the source, sorted and without duplicates.
        /// BroadBand, an unknown source, or a missing collection gives an empty set.
        /// </summary>
        public SortedSet<double> GetFrequencies(FrequencySource frequencySource)
        {
            var freqs = new SortedSet<double>();
            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    if (this.profile.PureTone?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile.PureTone.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.NarrowBand:
                    if (this.profile.Narrowband?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile.Narrowband.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.Oscillator:
                    if (this.profile.Oscillator?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile.Oscillator.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.BroadBand:
                    break;
                default:
                    Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    break;
            }


            return freqs;
        }

        /// <summary>
        /// Returns the level list of the first frequency point within float.Epsilon of
        /// selectedFrequency, which in practice means an exact match. Returns null when the
        /// collection, a match or its Levels is absent, or when the source is unknown. BroadBand
        /// ignores the frequency.
        /// </summary>
        private List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? GetCalibrationPoints(FrequencySource frequencySource, double selectedFrequency)
        {
            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? purePoints = this.profile.PureTone?.Points;
                    return purePoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                case FrequencySource.NarrowBand:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? narrowPoints = this.profile.Narrowband?.Points;
                    return narrowPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                case FrequencySource.BroadBand:
                    return this.profile.Broadband?.Points;
                case FrequencySource.Oscillator:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? oscillatorPoints = this.profile.Oscillator?.Points;
                    return oscillatorPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                default:
                    UnityEngine.Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    return null;
            }
        }

        /// <summary>
        /// Produces one row per stored point, in list order; both an empty list and a null list
        /// give an empty result.
        /// </summary>
        public List<(string levelText, string dataText1, string dataText2)> GetLevels(
            FrequencySource frequencySource, double selectedFrequency)
        {
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points = this.GetCalibrationPoints(frequencySource, selectedFrequency);
            var levels = new List<(string levelText, string dataText1, string dataText2)>();

            if (points != null)
            {
                bool isFirst = true;
                double prevLeftDb = 0;
                double prevRightDb = 0;

                foreach (RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint point in points)
                {
                    var levelText = $"{point.LevelHL} dB";

                    // Convert RMS to dB
                    double leftDb = RMSToDB(point.LeftRMS);
                    double rightDb = RMSToDB(point.RightRMS);

                    var dataText1 = double.IsFinite(leftDb) ? $"{leftDb:F1} dB" : "n/a";
                    var dataText2 = double.IsFinite(rightDb) ? $"{rightDb:F1} dB" : "n/a";

                    // Calculate difference from previous level
                    if (!isFirst)
                    {
                        // The bracket is the change in dB from the previous row: going from -30.0
                        // to -20.0 gives "-20.0 dB [10.0]". The first row has no predecessor, so
                        // it gets no bracket.
                        double leftDiff = leftDb - prevLeftDb;
                        double rightDiff = rightDb - prevRightDb;

                        if (double.IsFinite(leftDiff))
                            dataText1 += $" [{leftDiff:F1}]";

                        if (double.IsFinite(rightDiff))
                            dataText2 += $" [{rightDiff:F1}]";
                    }

                    levels.Add((levelText, dataText1, dataText2));

                    // The previous values are updated even when non-finite, so the row after an
                    // "n/a" entry also gets no bracket for that channel.
                    isFirst = false;
                    prevLeftDb = leftDb;
                    prevRightDb = rightDb;
                }
            }

            return levels;
        }

        /// <summary>
        /// Checks linearity between consecutive points. For each pair and each channel, the error
        /// is the step in measured dB minus the step in LevelHL, and the largest absolute error is
        /// returned. For example, levels 40 to 50 expect a step of 10; if left goes from -30.0 to
        /// -20.5, the step is 9.5 and the error is 0.5. Fewer than two points, or a null list,
        /// gives 0.
        /// </summary>
        public double GetLargestError(FrequencySource frequencySource, double selectedFrequency)
        {
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points = this.GetCalibrationPoints(frequencySource, selectedFrequency);
            if (points == null) return 0;

            double largestError = 0;
            bool isFirst = true;
            // The previous values hold the last point's data, so steps are taken between
            // neighbours in list order, whatever their LevelHL order.
            double prevLevel = 0;
            double prevLeftDb = 0;
            double prevRightDb = 0;

            foreach (RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint point in points)
            {
                double level = point.LevelHL;
                double leftDb = RMSToDB(point.LeftRMS);
                double rightDb = RMSToDB(point.RightRMS);

                if (!isFirst)
                {
                    double expectedDiff = level - prevLevel;
                    double leftDiff = leftDb - prevLeftDb;
                    double rightDiff = rightDb - prevRightDb;

                    // Non-finite steps are skipped, so a channel with an infinite or NaN dB value
                    // adds nothing for the pairs it touches.
                    if (double.IsFinite(leftDiff))
                        largestError = Math.Max(Math.Abs(leftDiff - expectedDiff), largestError);

                    if (double.IsFinite(rightDiff))
                        largestError = Math.Max(Math.Abs(rightDiff - expectedDiff), largestError);
                }

                isFirst = false;
                prevLevel = level;
                prevLeftDb = leftDb;
                prevRightDb = rightDb;
            }

            return largestError;
        }

        /// <summary>
        /// Uses the same library conversion as the comparison view, so both views report dB on one
        /// scale.
        /// </summary>
        private static double RMSToDB(double rms)
        {
            return RALNOFEN.Audio.Audiometry.AudiometricCalibration.RMSToDB(rms);
        }
    }
}
