/*
 * Compares two calibration profiles side by side for one signal source. GetFrequencies offers only
 * the frequencies present in both profiles. GetLevels and GetLargestError then look up each
 * profile's level list at the chosen frequency and pair entries with the same LevelHL. They
 * convert each channel's RMS to dB and report profile 1 minus profile 2. Levels found in only one
 * profile are left out of both the rows and the error. The profile references are fixed at
 * construction, so every call reads the same two profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable PossibleMultipleEnumeration

namespace Pod
{
    public class ViewPodCompareCalibration : IViewPodCalibration
    {
        /// <summary>
        /// First profile; its dB values are the minuend in every difference, and its level order
        /// sets the row order.
        /// </summary>
        private readonly RALNOFEN.Audio.Audiometry.CalibrationProfile profile1;
        private readonly RALNOFEN.Audio.Audiometry.CalibrationProfile profile2;

        /// <summary>
        /// Both profiles are stored as given with no null check, so a null profile fails on the
        /// first method that reads it.
        /// </summary>
        public ViewPodCompareCalibration(
            RALNOFEN.Audio.Audiometry.CalibrationProfile calibrationProfile1,
            RALNOFEN.Audio.Audiometry.CalibrationProfile calibrationProfile2)
        {
            this.profile1 = calibrationProfile1;
            this.profile2 = calibrationProfile2;
        }

        /// <summary>
        /// Each date is rendered with the current culture's short date and short time, and the two
        /// are joined as "date1 time1 vs date2 time2".
        /// </summary>
        public string GetCalibrationDate()
        {
            string date1 = this.profile1.CalibrationDate.ToShortDateString() + " " +
                           this.profile1.CalibrationDate.ToShortTimeString();
            string date2 = this.profile2.CalibrationDate.ToShortDateString() + " " +
                           this.profile2.CalibrationDate.ToShortTimeString();

            return $"{date1} vs {date2}";
        }

        /// <summary>
        /// Collects each profile's frequencies for the source into its own set, then keeps only the
        /// shared ones, so the caller can only pick a frequency that both profiles can resolve in
        /// GetCalibrationPoints. A missing collection in either profile, BroadBand, or an unknown
        /// source yields an empty set.
        /// </summary>
        public SortedSet<double> GetFrequencies(FrequencySource frequencySource)
        {
            var freqs1 = new SortedSet<double>();
            var freqs2 = new SortedSet<double>();

            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    if (this.profile1.PureTone?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile1.PureTone.Points)
                        {
                            freqs1.Add(point.Frequency);
                        }
                    }

                    if (this.profile2.PureTone?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile2.PureTone.Points)
                        {
                            freqs2.Add(point.Frequency);
                        }
                    }

                    break;

                case FrequencySource.NarrowBand:
                    if (this.profile1.Narrowband?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile1.Narrowband.Points)
                        {
                            freqs1.Add(point.Frequency);
                        }
                    }

                    if (this.profile2.Narrowband?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile2.Narrowband.Points)
                        {
                            freqs2.Add(point.Frequency);
                        }
                    }

                    break;

                case FrequencySource.Oscillator:
                    if (this.profile1.Oscillator?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile1.Oscillator.Points)
                        {
                            freqs1.Add(point.Frequency);
                        }
                    }

                    if (this.profile2.Oscillator?.Points != null)
                    {
                        foreach (RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint point in this.profile2.Oscillator.Points)
                        {
                            freqs2.Add(point.Frequency);
                        }
                    }

                    break;

                // BroadBand has no per-frequency list, so both sets stay empty and the
                // intersection is empty.
                case FrequencySource.BroadBand:
                    break;
                default:
                    UnityEngine.Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    break;
            }

            // Return frequencies only in both groups
            return new SortedSet<double>(freqs1.Intersect(freqs2));
        }

        /// <summary>
        /// Finds the level list for one profile. For frequency sources, the first frequency point
        /// within float.Epsilon of selectedFrequency supplies its Levels.Points; since
        /// float.Epsilon is the smallest positive float, this is in effect an exact match. Returns
        /// null when the collection, a matching point or its Levels is absent, or when the source
        /// is unknown.
        /// </summary>
        private List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? GetCalibrationPoints(RALNOFEN.Audio.Audiometry.CalibrationProfile profile,
            FrequencySource frequencySource, double selectedFrequency)
        {
            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? purePoints = profile.PureTone?.Points;
                    return purePoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;

                case FrequencySource.NarrowBand:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? narrowPoints = profile.Narrowband?.Points;
                    return narrowPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;

                // selectedFrequency is ignored here; the broadband level list is returned
                // directly.
                case FrequencySource.BroadBand:
                    // Broadband doesn't have frequency-specific calibration points
                    return profile.Broadband?.Points;

                case FrequencySource.Oscillator:
                    List<RALNOFEN.Audio.Audiometry.FrequencyCollection.FrequencyPoint>? oscillatorPoints = profile.Oscillator?.Points;
                    return oscillatorPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;

                default:
                    UnityEngine.Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    return null;
            }
        }

        /// <summary>
        /// Builds one row for each level of profile 1 that also appears in profile 2, matched on
        /// LevelHL. Each row holds the level and the left and right dB differences. If either list
        /// is null, the result is empty.
        /// </summary>
        public List<(string levelText, string dataText1, string dataText2)> GetLevels(
            FrequencySource frequencySource, double selectedFrequency)
        {
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points1 = this.GetCalibrationPoints(this.profile1, frequencySource, selectedFrequency);
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points2 = this.GetCalibrationPoints(this.profile2, frequencySource, selectedFrequency);
            var levels = new List<(string levelText, string dataText1, string dataText2)>();

            if (points1 != null && points2 != null)
            {
                // Get matching levels from both calibrations
                foreach (RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint level1 in points1)
                {
                    // This is a linear search per level, so matching costs the product of the two
                    // list lengths; only the first profile-2 entry with that level is used.
                    RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint? level2 = points2.FirstOrDefault(level => Math.Abs(level.LevelHL - level1.LevelHL) < float.Epsilon);

                    if (level2 != null)
                    {
                        var levelText = $"{level1.LevelHL} dB";

                        // Convert RMS to dB
                        double leftDb1 = RMSToDB(level1.LeftRMS);
                        double leftDb2 = RMSToDB(level2.LeftRMS);
                        double rightDb1 = RMSToDB(level1.RightRMS);
                        double rightDb2 = RMSToDB(level2.RightRMS);

                        // Calculate difference in dB
                        double leftDiff = leftDb1 - leftDb2;
                        double rightDiff = rightDb1 - rightDb2;

                        // A positive difference means profile 1 is louder at that level; for
                        // example, -20.0 dB against -21.5 dB gives "1.5 dB". Any infinite or NaN
                        // dB value makes the difference non-finite, which is shown as "n/a".
                        string dataText1 = double.IsFinite(leftDiff) ? $"{leftDiff:F1} dB" : "n/a";
                        string dataText2 = double.IsFinite(rightDiff) ? $"{rightDiff:F1} dB" : "n/a";

                        levels.Add((levelText, dataText1, dataText2));
                    }
                }
            }

            return levels;
        }

        /// <summary>
        /// Returns the largest absolute left or right difference over all matched levels, so the
        /// sign is lost: differences of 1.5 and -2.0 give 2.0. Returns 0 when either list is null,
        /// nothing matches, or every difference is non-finite.
        /// </summary>
        public double GetLargestError(FrequencySource frequencySource, double selectedFrequency)
        {
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points1 = this.GetCalibrationPoints(this.profile1, frequencySource, selectedFrequency);
            List<RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint>? points2 = this.GetCalibrationPoints(this.profile2, frequencySource, selectedFrequency);

            if (points1 == null || points2 == null) return 0;

            double largestError = 0;

            foreach (RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint level1 in points1)
            {
                RALNOFEN.Audio.Audiometry.LevelCollection.CalibrationPoint? level2 = points2.FirstOrDefault(level => Math.Abs(level.LevelHL - level1.LevelHL) < float.Epsilon);

                if (level2 != null)
                {
                    double leftDb1 = RMSToDB(level1.LeftRMS);
                    double leftDb2 = RMSToDB(level2.LeftRMS);
                    double rightDb1 = RMSToDB(level1.RightRMS);
                    double rightDb2 = RMSToDB(level2.RightRMS);

                    double leftDiff = leftDb1 - leftDb2;
                    double rightDiff = rightDb1 - rightDb2;

                    // Non-finite differences are skipped rather than passed to Math.Max, which
                    // would otherwise carry a NaN through to the result.
                    if (double.IsFinite(leftDiff))
                        largestError = Math.Max(Math.Abs(leftDiff), largestError);

                    if (double.IsFinite(rightDiff))
                        largestError = Math.Max(Math.Abs(rightDiff), largestError);
                }
            }

            return largestError;
        }

        /// <summary>
        /// Forwards to the library conversion, so this view and the single-profile view convert RMS
        /// to dB the same way.
        /// </summary>
        private static double RMSToDB(double rms)
        {
            return RALNOFEN.Audio.Audiometry.AudiometricCalibration.RMSToDB(rms);
        }
    }
}
