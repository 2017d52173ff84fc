using System;
using System.Collections.Generic;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// Reference equivalent threshold sound pressure levels of the supported transducers: the dB SPL that is 0 dB HL
    /// at each audiometric frequency.
    /// </summary>
    public static class RETSPLManager
    {
        // Radioear DD450 circumaural headphones, on an IEC 60318-1 ear simulator (ISO 389-8 style values, up to 16 kHz).
        private static readonly double[,] DD450 =
        {
            { 125, 30.5 }, { 250, 18.0 }, { 500, 11.0 }, { 750, 6.0 }, { 1000, 5.5 }, { 1500, 5.5 },
            { 2000, 4.5 }, { 3000, 2.5 }, { 4000, 9.5 }, { 6000, 17.0 }, { 8000, 17.5 }, { 9000, 18.5 },
            { 10000, 22.5 }, { 11200, 23.0 }, { 12500, 28.0 }, { 14000, 36.0 }, { 16000, 56.0 }
        };

        /// <summary>The RETSPL table (frequency in Hz to dB SPL) of the named transducer.</summary>
        public static IReadOnlyDictionary<double, double> GetRETSPL(string transducer)
        {
            double[,] table;
            switch (transducer)
            {
                case "DD450":
                    table = DD450;
                    break;
                default:
                    throw new ArgumentException($"No RETSPL table for transducer \"{transducer}\"", nameof(transducer));
            }

            SortedDictionary<double, double> retspl = new SortedDictionary<double, double>();
            for (int i = 0; i < table.GetLength(0); i++)
            {
                retspl.Add(table[i, 0], table[i, 1]);
            }
            return retspl;
        }

        /// <summary>
        /// The RETSPL at any frequency: linear in log frequency between the table's frequencies, held at its ends.
        /// An empty table gives 0 (dB HL taken as dB SPL).
        /// </summary>
        internal static double Interpolate(IEnumerable<KeyValuePair<double, double>> table, double frequency)
        {
            KeyValuePair<double, double>? lower = null;
            KeyValuePair<double, double>? upper = null;
            foreach (KeyValuePair<double, double> pair in table)
            {
                if (pair.Key <= frequency && (lower == null || pair.Key > lower.Value.Key))
                {
                    lower = pair;
                }
                if (pair.Key >= frequency && (upper == null || pair.Key < upper.Value.Key))
                {
                    upper = pair;
                }
            }

            if (lower == null && upper == null)
            {
                return 0.0;
            }
            if (lower == null || double.IsNaN(frequency))
            {
                return (upper ?? lower).Value.Value;
            }
            if (upper == null)
            {
                return lower.Value.Value;
            }
            if (upper.Value.Key == lower.Value.Key)
            {
                return lower.Value.Value;
            }

            double t = Math.Log(frequency / lower.Value.Key) / Math.Log(upper.Value.Key / lower.Value.Key);
            return lower.Value.Value + t * (upper.Value.Value - lower.Value.Value);
        }
    }
}
