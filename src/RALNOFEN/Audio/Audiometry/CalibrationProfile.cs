using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LightJson;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// One calibration of the Pod's outputs: when it was made, the RETSPL it converts dB HL with, and the measured
    /// points of the pure tones, narrowband noises, broadband noise and the oscillator.
    /// </summary>
    public class CalibrationProfile
    {
        public DateTime CalibrationDate { get; set; }

        public FrequencyCollection PureTone { get; set; } = new FrequencyCollection();
        public FrequencyCollection Narrowband { get; set; } = new FrequencyCollection();
        public FrequencyCollection Oscillator { get; set; } = new FrequencyCollection();
        public LevelCollection Broadband { get; set; } = new LevelCollection();

        /// <summary>Reference equivalent threshold SPL (dB) by frequency, of the transducer calibrated.</summary>
        internal SortedDictionary<double, double> RETSPL { get; set; } = new SortedDictionary<double, double>();

        /// <summary>A calibration is complete when it holds pure tone, narrowband and broadband points.</summary>
        internal bool IsComplete =>
            PureTone.Points.Any(x => x.Levels.Points.Count > 0) &&
            Narrowband.Points.Any(x => x.Levels.Points.Count > 0) &&
            Broadband.Points.Count > 0;

        internal JsonObject Serialize()
        {
            JsonArray retspl = new JsonArray();
            foreach (KeyValuePair<double, double> pair in RETSPL)
            {
                retspl.Add(new JsonArray(pair.Key, pair.Value));
            }

            return new JsonObject()
                .Add("CalibrationDate", CalibrationDate.ToString("o", CultureInfo.InvariantCulture))
                .Add("RETSPL", retspl)
                .Add("PureTone", PureTone.Serialize())
                .Add("Narrowband", Narrowband.Serialize())
                .Add("Oscillator", Oscillator.Serialize())
                .Add("Broadband", Broadband.Serialize());
        }

        internal static CalibrationProfile Deserialize(JsonValue value)
        {
            CalibrationProfile profile = new CalibrationProfile
            {
                CalibrationDate = DateTime.Parse(value["CalibrationDate"].AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                PureTone = FrequencyCollection.Deserialize(value["PureTone"]),
                Narrowband = FrequencyCollection.Deserialize(value["Narrowband"]),
                Oscillator = FrequencyCollection.Deserialize(value["Oscillator"]),
                Broadband = LevelCollection.Deserialize(value["Broadband"])
            };

            if (value["RETSPL"].IsJsonArray)
            {
                foreach (JsonValue pair in value["RETSPL"].AsJsonArray)
                {
                    profile.RETSPL[pair[0].AsNumber] = pair[1].AsNumber;
                }
            }
            return profile;
        }
    }
}
