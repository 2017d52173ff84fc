/*
 * Stores, for one stimulus, the measured RMS per level and ear, and estimates the RMS for any
 * level from the nearest measured one. Push finds or adds the point for a level, keeping Points
 * sorted by level, and writes the RMS into the ear or ears the channel selects; Estimate reads
 * them back through GetRMS. Missing values stay NaN, and Serialize and Deserialize carry them
 * through AudiometricCalibration's NumberToJson and JsonToNumber.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// The calibration points of one stimulus (one frequency of a set, or broadband): for each level in dB HL, the
    /// RMS that produced it in each ear. Oscillator points hold the linear gain 10^(-attenuation/20) in place of the RMS.
    /// </summary>
    public class LevelCollection
    {
        public class CalibrationPoint
        {
            public double LevelHL { get; set; }
            public double LeftRMS { get; set; } = double.NaN;
            public double RightRMS { get; set; } = double.NaN;

            internal double GetRMS(AudioChannel channel) => channel == AudioChannel.Right ? RightRMS : LeftRMS;

            /// <summary>
            /// Any channel other than Right writes LeftRMS and any other than Left writes RightRMS,
            /// so a channel that is neither writes both ears.
            /// </summary>
            internal void SetRMS(AudioChannel channel, double rms)
            {
                if (channel != AudioChannel.Right)
                {
                    LeftRMS = rms;
                }
                if (channel != AudioChannel.Left)
                {
                    RightRMS = rms;
                }
            }
        }

        public List<CalibrationPoint> Points { get; set; } = new List<CalibrationPoint>();

        internal void Push(double levelHL, AudioChannel channel, double rms)
        {
            // LevelHL is matched by exact equality, so pushing the same level again overwrites
            // that ear's RMS rather than adding a point.
            CalibrationPoint point = Points.FirstOrDefault(x => x.LevelHL == levelHL);
            if (point == null)
            {
                point = new CalibrationPoint { LevelHL = levelHL };
                Points.Add(point);
                Points.Sort((a, b) => a.LevelHL.CompareTo(b.LevelHL));
            }
            point.SetRMS(channel, rms);
        }

        /// <summary>
        /// The RMS for levelHL in the channel, scaled from the measured point of the nearest level (NaN without one).
        /// </summary>
        internal double Estimate(double levelHL, AudioChannel channel)
        {
            CalibrationPoint nearest = null;
            foreach (CalibrationPoint point in Points)
            {
                double rms = point.GetRMS(channel);
                // Skipping NaN and non-positive RMS keeps every estimate positive, which the log10
                // in FrequencyCollection.Estimate relies on.
                if (double.IsNaN(rms) || rms <= 0.0)
                {
                    continue;
                }
                // Strict less-than keeps the earlier point on a tie: asked for 60 with points at
                // 55 and 65, it keeps whichever comes first in Points.
                if (nearest == null || System.Math.Abs(point.LevelHL - levelHL) < System.Math.Abs(nearest.LevelHL - levelHL))
                {
                    nearest = point;
                }
            }

            if (nearest == null)
            {
                return double.NaN;
            }
            // The RMS is scaled by 20 dB per decade: a point at 60 dB HL with RMS 0.01 gives, for
            // 66 dB HL, 0.01 × 10^(6/20) ≈ 0.0200.
            return nearest.GetRMS(channel) * System.Math.Pow(10.0, (levelHL - nearest.LevelHL) / 20.0);
        }

        internal JsonArray Serialize()
        {
            JsonArray array = new JsonArray();
            foreach (CalibrationPoint point in Points)
            {
                array.Add(new JsonObject()
                    .Add("LevelHL", point.LevelHL)
                    .Add("LeftRMS", AudiometricCalibration.NumberToJson(point.LeftRMS))
                    .Add("RightRMS", AudiometricCalibration.NumberToJson(point.RightRMS)));
            }
            return array;
        }

        internal static LevelCollection Deserialize(JsonValue value)
        {
            LevelCollection collection = new LevelCollection();
            if (!value.IsJsonArray)
            {
                return collection;
            }
            foreach (JsonValue item in value.AsJsonArray)
            {
                collection.Points.Add(new CalibrationPoint
                {
                    LevelHL = item["LevelHL"].AsNumber,
                    LeftRMS = AudiometricCalibration.JsonToNumber(item["LeftRMS"]),
                    RightRMS = AudiometricCalibration.JsonToNumber(item["RightRMS"])
                });
            }
            return collection;
        }
    }
}
