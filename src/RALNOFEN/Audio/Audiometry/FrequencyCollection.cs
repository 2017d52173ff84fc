/*
 * Holds, for one stimulus set, a LevelCollection per frequency and turns a frequency and dB HL
 * level into an RMS. Push finds or adds the point for a frequency, keeping Points sorted by
 * frequency, and hands the level on to that point's LevelCollection. Estimate asks those
 * collections for RMS values and, between calibrated frequencies, interpolates their dB values in
 * log frequency. Serialize and Deserialize map Points to and from a JSON array of Frequency/Levels
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// The calibration of one frequency-specific stimulus set (pure tones, narrowband noise, the Pod's oscillator):
    /// a level collection per frequency.
    /// </summary>
    public class FrequencyCollection
    {
        public class FrequencyPoint
        {
            public double Frequency { get; set; }
            public LevelCollection Levels { get; set; } = new LevelCollection();
        }

        public List<FrequencyPoint> Points { get; set; } = new List<FrequencyPoint>();

        internal void Push(double frequency, double levelHL, AudioChannel channel, double rms)
        {
            // Frequencies are matched by exact equality here, so a value that differs only in its
            // last bits starts a new point.
            FrequencyPoint point = Points.FirstOrDefault(x => x.Frequency == frequency);
            if (point == null)
            {
                point = new FrequencyPoint { Frequency = frequency };
                Points.Add(point);
                // Re-sorting after each new point keeps Points in ascending frequency; Deserialize
                // does not sort, so loaded lists keep their stored order.
                Points.Sort((a, b) => a.Frequency.CompareTo(b.Frequency));
            }
            point.Levels.Push(levelHL, channel, rms);
        }

        /// <summary>
        /// The RMS for levelHL at the frequency: from that frequency's points, or interpolated in log frequency (in dB)
        /// between the calibrated frequencies around it; NaN outside the calibrated range or without data.
        /// </summary>
        internal double Estimate(double frequency, double levelHL, AudioChannel channel)
        {
            // A point within 1e-6 Hz answers directly, even when its level collection yields NaN
            // for this channel.
            FrequencyPoint exact = Points.FirstOrDefault(x => Math.Abs(x.Frequency - frequency) < 1e-6);
            if (exact != null)
            {
                return exact.Levels.Estimate(levelHL, channel);
            }

            FrequencyPoint lower = null;
            FrequencyPoint upper = null;
            foreach (FrequencyPoint point in Points)
            {
                // Frequencies with no usable RMS for this channel are skipped, so the bracket can
                // reach past them to farther neighbours.
                if (double.IsNaN(point.Levels.Estimate(levelHL, channel)))
                {
                    continue;
                }
                if (point.Frequency < frequency && (lower == null || point.Frequency > lower.Frequency))
                {
                    lower = point;
                }
                if (point.Frequency > frequency && (upper == null || point.Frequency < upper.Frequency))
                {
                    upper = point;
                }
            }

            // There is no extrapolation: a frequency below the lowest or above the highest usable
            // point gives NaN.
            if (lower == null || upper == null)
            {
                return double.NaN;
            }

            double lowerDB = 20.0 * Math.Log10(lower.Levels.Estimate(levelHL, channel));
            double upperDB = 20.0 * Math.Log10(upper.Levels.Estimate(levelHL, channel));
            // t is the position in log frequency. With 1000 Hz at 0.1 and 2000 Hz at 0.2, a
            // request at 1414 Hz gives t = 0.5 and dB values of -20 and -13.98, whose mean is
            // -16.99 dB, an RMS of about 0.141 (the geometric mean).
            double t = Math.Log(frequency / lower.Frequency) / Math.Log(upper.Frequency / lower.Frequency);
            return Math.Pow(10.0, (lowerDB + t * (upperDB - lowerDB)) / 20.0);
        }

        internal JsonArray Serialize()
        {
            JsonArray array = new JsonArray();
            foreach (FrequencyPoint point in Points)
            {
                array.Add(new JsonObject()
                    .Add("Frequency", point.Frequency)
                    .Add("Levels", point.Levels.Serialize()));
            }
            return array;
        }

        internal static FrequencyCollection Deserialize(JsonValue value)
        {
            FrequencyCollection collection = new FrequencyCollection();
            if (!value.IsJsonArray)
            {
                return collection;
            }
            foreach (JsonValue item in value.AsJsonArray)
            {
                collection.Points.Add(new FrequencyPoint
                {
                    Frequency = item["Frequency"].AsNumber,
                    Levels = LevelCollection.Deserialize(item["Levels"])
                });
            }
            return collection;
        }
    }
}
