/*
 * Records one validation of the calibration and converts it to and from a JSON object, holding the
 * date and one collection of measurements per stimulus set.
 */
using System;
using System.Globalization;
using LightJson;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// One validation of the active calibration: when it was run and what was measured for each stimulus set.
    /// </summary>
    public class ValidationResults
    {
        public DateTime ValidationDate { get; set; }

        /// <summary>
        /// Each collection starts out empty rather than null, so a new instance can be serialized
        /// without further setup.
        /// </summary>
        public ValidationFrequencyCollection PureTone { get; set; } = new ValidationFrequencyCollection();
        public ValidationFrequencyCollection Narrowband { get; set; } = new ValidationFrequencyCollection();
        public ValidationFrequencyCollection Oscillator { get; set; } = new ValidationFrequencyCollection();
        /// <summary>
        /// Broadband noise uses the nested level collection type instead of a frequency collection.
        /// </summary>
        public ValidationFrequencyCollection.ValidationLevelCollection Broadband { get; set; } = new ValidationFrequencyCollection.ValidationLevelCollection();

        internal JsonObject Serialize()
        {
            // The date is written in the round-trip "o" format with the invariant culture, so the
            // text reads back the same on any machine locale.
            return new JsonObject()
                .Add("ValidationDate", ValidationDate.ToString("o", CultureInfo.InvariantCulture))
                .Add("PureTone", PureTone.Serialize())
                .Add("Narrowband", Narrowband.Serialize())
                .Add("Oscillator", Oscillator.Serialize())
                .Add("Broadband", Broadband.Serialize());
        }

        internal static ValidationResults Deserialize(JsonValue value)
        {
            // The keys must match those Serialize writes; RoundtripKind keeps the date's Kind
            // (UTC, local or unspecified) as it was written.
            return new ValidationResults
            {
                ValidationDate = DateTime.Parse(value["ValidationDate"].AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                PureTone = ValidationFrequencyCollection.Deserialize(value["PureTone"]),
                Narrowband = ValidationFrequencyCollection.Deserialize(value["Narrowband"]),
                Oscillator = ValidationFrequencyCollection.Deserialize(value["Oscillator"]),
                Broadband = ValidationFrequencyCollection.ValidationLevelCollection.Deserialize(value["Broadband"])
            };
        }
    }
}
