/*
 * Records validation results for one stimulus set in two nested levels, first by frequency and
 * then by attempted level, each point holding the measured dB HL and the presented value per ear.
 * The outer Push finds or adds the frequency point, keeping Points sorted by frequency, and passes
 * on to the inner Push. That inner Push does the same by attempted level and writes the ear or
 * ears the channel selects. Serialize and Deserialize mirror each other at both levels, with
 * unmeasured values left NaN and passed through AudiometricCalibration's NumberToJson and
 * JsonToNumber.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// The validation of one frequency-specific stimulus set: for each frequency and attempted level in dB HL, the
    /// level in dB HL measured in each ear when the calibration's expected RMS (or attenuation) was played.
    /// </summary>
    public class ValidationFrequencyCollection
    {
        /// <summary>
        /// Holds one frequency's points, one per attempted level; unlike LevelCollection it stores
        /// results and produces no estimates.
        /// </summary>
        public class ValidationLevelCollection
        {
            public class ValidationPoint
            {
                public double AttemptedLevelHL { get; set; }
                /// <summary>
                /// Measured levels stay NaN until an ear is pushed, so a point pushed only for Left
                /// keeps NaN on the right.
                /// </summary>
                public double LeftLevelHL { get; set; } = double.NaN;
                public double RightLevelHL { get; set; } = double.NaN;

                /// <summary>The RMS (or, for the oscillator, attenuation in dB) presented to each ear.</summary>
                public double LeftPresented { get; set; } = double.NaN;
                public double RightPresented { get; set; } = double.NaN;
            }

            public List<ValidationPoint> Points { get; set; } = new List<ValidationPoint>();

            internal void Push(double levelHL, AudioChannel channel, double presented, double measuredLevelHL)
            {
                // The attempted level is matched by exact equality, so a repeated push overwrites
                // that ear's measured level and presented value together.
                ValidationPoint point = Points.FirstOrDefault(x => x.AttemptedLevelHL == levelHL);
                if (point == null)
                {
                    point = new ValidationPoint { AttemptedLevelHL = levelHL };
                    Points.Add(point);
                    Points.Sort((a, b) => a.AttemptedLevelHL.CompareTo(b.AttemptedLevelHL));
                }

                // This follows the channel rule of LevelCollection.CalibrationPoint.SetRMS: a
                // channel that is neither Left nor Right writes both ears, and each ear's measured
                // and presented values are set as a pair.
                if (channel != AudioChannel.Right)
                {
                    point.LeftLevelHL = measuredLevelHL;
                    point.LeftPresented = presented;
                }
                if (channel != AudioChannel.Left)
                {
                    point.RightLevelHL = measuredLevelHL;
                    point.RightPresented = presented;
                }
            }

            internal JsonArray Serialize()
            {
                JsonArray array = new JsonArray();
                foreach (ValidationPoint point in Points)
                {
                    array.Add(new JsonObject()
                        .Add("AttemptedLevelHL", point.AttemptedLevelHL)
                        .Add("LeftLevelHL", AudiometricCalibration.NumberToJson(point.LeftLevelHL))
                        .Add("RightLevelHL", AudiometricCalibration.NumberToJson(point.RightLevelHL))
                        .Add("LeftPresented", AudiometricCalibration.NumberToJson(point.LeftPresented))
                        .Add("RightPresented", AudiometricCalibration.NumberToJson(point.RightPresented)));
                }
                return array;
            }

            internal static ValidationLevelCollection Deserialize(JsonValue value)
            {
                ValidationLevelCollection collection = new ValidationLevelCollection();
                // Anything but an array gives an empty collection; items are added in stored order
                // without sorting.
                if (!value.IsJsonArray)
                {
                    return collection;
                }
                foreach (JsonValue item in value.AsJsonArray)
                {
                    collection.Points.Add(new ValidationPoint
                    {
                        AttemptedLevelHL = item["AttemptedLevelHL"].AsNumber,
                        LeftLevelHL = AudiometricCalibration.JsonToNumber(item["LeftLevelHL"]),
                        RightLevelHL = AudiometricCalibration.JsonToNumber(item["RightLevelHL"]),
                        LeftPresented = AudiometricCalibration.JsonToNumber(item["LeftPresented"]),
                        RightPresented = AudiometricCalibration.JsonToNumber(item["RightPresented"])
                    });
                }
                return collection;
            }
        }

        public class FrequencyValidationPoint
        {
            public double Frequency { get; set; }
            public ValidationLevelCollection Levels { get; set; } = new ValidationLevelCollection();
        }

        public List<FrequencyValidationPoint> Points { get; set; } = new List<FrequencyValidationPoint>();

        internal void Push(double frequency, double levelHL, AudioChannel channel, double presented, double measuredLevelHL)
        {
            // Frequencies are matched exactly, so only a frequency equal to an existing one reuses
            // its point.
            FrequencyValidationPoint point = Points.FirstOrDefault(x => x.Frequency == frequency);
            if (point == null)
            {
                point = new FrequencyValidationPoint { Frequency = frequency };
                Points.Add(point);
                // Re-sorting after each new frequency keeps Points ascending, as
                // FrequencyCollection does.
                Points.Sort((a, b) => a.Frequency.CompareTo(b.Frequency));
            }
            point.Levels.Push(levelHL, channel, presented, measuredLevelHL);
        }

        internal JsonArray Serialize()
        {
            JsonArray array = new JsonArray();
            foreach (FrequencyValidationPoint point in Points)
            {
                array.Add(new JsonObject()
                    .Add("Frequency", point.Frequency)
                    .Add("Levels", point.Levels.Serialize()));
            }
            return array;
        }

        internal static ValidationFrequencyCollection Deserialize(JsonValue value)
        {
            // A non-array value gives an empty collection; the nested Levels go through the inner
            // Deserialize, which does the same.
            ValidationFrequencyCollection collection = new ValidationFrequencyCollection();
            if (!value.IsJsonArray)
            {
                return collection;
            }
            foreach (JsonValue item in value.AsJsonArray)
            {
                collection.Points.Add(new FrequencyValidationPoint
                {
                    Frequency = item["Frequency"].AsNumber,
                    Levels = ValidationLevelCollection.Deserialize(item["Levels"])
                });
            }
            return collection;
        }
    }
}
