/*
 * Presents validation results, where each point records an attempted level and the left and right
 * levels measured for it. GetFrequencies lists the frequencies available for a source. GetLevels
 * and GetLargestError fetch the points at a chosen frequency through GetValidationPoints and
 * compare each measured level with the attempted one. Unlike the calibration views, no RMS
 * conversion is done: the stored levels are used as they are, and the error is a plain difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio.Audiometry;
using UnityEngine;

// ReSharper disable PossibleMultipleEnumeration

namespace Pod
{
    public class ViewPodValidation : IViewPodCalibration
    {
        /// <summary>
        /// Validation results, fixed at construction and not null-checked.
        /// </summary>
        private readonly ValidationResults profile;

        public ViewPodValidation(ValidationResults validationResults)
        {
            this.profile = validationResults;
        }

        /// <summary>
        /// Uses the validation date, formatted with the current culture's short date and short
        /// time.
        /// </summary>
        public string GetCalibrationDate()
        {
            return this.profile.ValidationDate.ToShortDateString() + " " + this.profile.ValidationDate.ToShortTimeString();
        }

        /// <summary>
        /// Returns sorted, duplicate-free frequencies for the source; BroadBand, an unknown source
        /// or a missing collection gives an empty set.
        /// </summary>
        public SortedSet<double> GetFrequencies(FrequencySource frequencySource)
        {
            var freqs = new SortedSet<double>();
            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    if (this.profile.PureTone?.Points != null)
                    {
                        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in this.profile.PureTone.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.NarrowBand:
                    if (this.profile.Narrowband?.Points != null)
                    {
                        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in this.profile.Narrowband.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.Oscillator:
                    if (this.profile.Oscillator?.Points != null)
                    {
                        foreach (ValidationFrequencyCollection.FrequencyValidationPoint point in this.profile.Oscillator.Points)
                        {
                            freqs.Add(point.Frequency);
                        }
                    }

                    break;
                case FrequencySource.BroadBand:
                    break;
                default:
                    UnityEngine.Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    break;
            }


            return freqs;
        }

        /// <summary>
        /// Returns the points of the first frequency entry within float.Epsilon of
        /// selectedFrequency, which is in effect an exact match. Returns null when the collection,
        /// a match or its Levels is missing, or when the source is unknown.
        /// </summary>
        private List<ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint>? GetValidationPoints(FrequencySource frequencySource, double selectedFrequency)
        {
            switch (frequencySource)
            {
                case FrequencySource.PureTone:
                    List<ValidationFrequencyCollection.FrequencyValidationPoint>? purePoints = this.profile.PureTone?.Points;
                    return purePoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                case FrequencySource.NarrowBand:
                    List<ValidationFrequencyCollection.FrequencyValidationPoint>? narrowPoints = this.profile.Narrowband?.Points;
                    return narrowPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                case FrequencySource.BroadBand:
                    // Broadband is read without a null-conditional, so it must be set whenever
                    // BroadBand is selected; the frequency is ignored.
                    return this.profile.Broadband.Points;
                case FrequencySource.Oscillator:
                    List<ValidationFrequencyCollection.FrequencyValidationPoint>? oscillatorPoints = this.profile.Oscillator?.Points;
                    return oscillatorPoints?.FirstOrDefault(point => Math.Abs(point.Frequency - selectedFrequency) < float.Epsilon)?.Levels?.Points;
                default:
                    UnityEngine.Debug.LogError($"Unknown FrequencySource: {frequencySource}");
                    return null;
            }
        }

        /// <summary>
        /// Produces one row per point in list order, labelled by the attempted level. Each channel
        /// shows its measured level and, in brackets, measured minus attempted; for example,
        /// attempted 40 with left 41.2 gives "41.2 dB [1.2]". A null list gives no rows.
        /// </summary>
        public List<(string levelText, string dataText1, string dataText2)> GetLevels(
            FrequencySource frequencySource, double selectedFrequency)
        {
            List<ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint>? points = this.GetValidationPoints(frequencySource, selectedFrequency);
            var levels = new List<(string levelText, string dataText1, string dataText2)>();

            if (points != null)
            {
                foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint point in points)
                {
                    var levelText = $"{point.AttemptedLevelHL} dB";

                    var dataText1 = double.IsFinite(point.LeftLevelHL) ? $"{point.LeftLevelHL:F1} dB" : "n/a";
                    var dataText2 = double.IsFinite(point.RightLevelHL) ? $"{point.RightLevelHL:F1} dB" : "n/a";

                    // A non-finite measured level gives "n/a" and also a non-finite error, so that
                    // channel gets no bracket.
                    double leftError = point.LeftLevelHL - point.AttemptedLevelHL;
                    double rightError = point.RightLevelHL - point.AttemptedLevelHL;

                    if (double.IsFinite(leftError))
                        dataText1 += $" [{leftError:F1}]";

                    if (double.IsFinite(rightError))
                        dataText2 += $" [{rightError:F1}]";

                    levels.Add((levelText, dataText1, dataText2));
                }
            }

            return levels;
        }

        /// <summary>
        /// Returns the largest absolute measured-minus-attempted error over every point and both
        /// channels; errors of 1.2 and -0.8 give 1.2. A null or empty list, or one with only
        /// non-finite errors, gives 0.
        /// </summary>
        public double GetLargestError(FrequencySource frequencySource, double selectedFrequency)
        {
            List<ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint>? points = this.GetValidationPoints(frequencySource, selectedFrequency);
            if (points == null) return 0;

            double largestError = 0;

            foreach (ValidationFrequencyCollection.ValidationLevelCollection.ValidationPoint point in points)
            {
                double leftError = point.LeftLevelHL - point.AttemptedLevelHL;
                double rightError = point.RightLevelHL - point.AttemptedLevelHL;

                // Non-finite errors are skipped, because Math.Max would otherwise let a single NaN
                // make the whole result NaN.
                if (double.IsFinite(leftError))
                    largestError = Math.Max(Math.Abs(leftError), largestError);

                if (double.IsFinite(rightError))
                    largestError = Math.Max(Math.Abs(rightError), largestError);
            }

            return largestError;
        }
    }
}
