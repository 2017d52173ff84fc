/*
 * Keeps audiometric calibration state in static fields: the finalized profiles with an index for
 * the active one, an error threshold, the latest validation, and microphone offsets. This state is
 * loaded lazily from a JSON file and written back after every change to it. A calibration or
 * validation is started with an Initiate call, filled through Push calls, and then either
 * finalized into the stored state or dropped, and pushing before initiating throws. Work in
 * progress lives only in memory. Level conversions read either the calibration in progress (Raw)
 * or the active profile (PureTone).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.IO;
using UnityEngine;

namespace RALNOFEN.Audio.Audiometry
{
    /// <summary>
    /// The audiometric calibration: profiles of measured RMS per stimulus set, frequency and level (dB HL), the
    /// calibration in progress, validations, and the microphone's offset. Everything finalized is kept in
    /// System/AudiometricCalibration.json under the data folder.
    /// </summary>
    public static class AudiometricCalibration
    {
        /// <summary>
        /// Where a conversion takes its data: Raw from the calibration in progress (with the RETSPL it was started
        /// with), PureTone from the active calibration profile.
        /// </summary>
        public enum Source
        {
            Raw = 0,
            PureTone,
            /// <summary>
            /// MAX is not a data source; GetProfile and GetRETSPL throw for it.
            /// </summary>
            MAX
        }

        public enum CalibrationSet
        {
            PureTone = 0,
            Narrowband,
            Broadband,
            /// <summary>
            /// MAX lies past the three sets, and pushes and estimates throw for it.
            /// </summary>
            MAX,

            /// <summary>
            /// The aliases share the numeric values of the three main names, so switch cases on
            /// PureTone, Narrowband and Broadband also catch them.
            /// </summary>
            Tone = PureTone,
            Tonal = PureTone,
            PuretoneLevel = PureTone,
            Band = Narrowband,
            Wideband = Broadband
        }

        private const string DataDirectory = "System";
        private const string FileName = "AudiometricCalibration.json";
        private const double DefaultErrorThreshold = 1.0;

        /// <summary>
        /// loaded and loadedPath together record which data folder's file is in memory; Load reads
        /// the file again when the path changes.
        /// </summary>
        private static bool loaded;
        private static string loadedPath;
        /// <summary>
        /// Index 0 is the newest profile, because finalizing inserts at the front.
        /// </summary>
        private static readonly List<CalibrationProfile> historicProfiles = new List<CalibrationProfile>();
        /// <summary>
        /// -1 means no active profile, and GetCustomCalibration treats any out-of-range index the
        /// same way.
        /// </summary>
        private static int selectedProfile = -1;
        private static ValidationResults validationResults;
        private static double errorThreshold = DefaultErrorThreshold;
        /// <summary>
        /// NaN means no broadband offset has been recorded, and the corrected level then adds
        /// nothing.
        /// </summary>
        private static double micOffset = double.NaN;
        private static readonly SortedDictionary<double, double> micFrequencyOffsets = new SortedDictionary<double, double>();

        /// <summary>
        /// These are never saved until FinalizeCalibrationResults, so a restart loses them.
        /// </summary>
        private static CalibrationProfile rawResults;
        private static ValidationResults pendingValidation;
        /// <summary>
        /// While this is set, it takes precedence over the active profile's RETSPL in every
        /// PureTone level conversion.
        /// </summary>
        private static IReadOnlyDictionary<double, double> validationRETSPL;

        /// <summary>
        /// The path is computed on every access so that Load notices a changed data folder.
        /// </summary>
        private static string FilePath => DataManagement.PathForDataFile(DataDirectory, FileName);

        #region Profiles

        public static bool HasCalibrationProfile() => GetCustomCalibration() != null;

        /// <summary>The active calibration profile, or null when none has been made.</summary>
        public static CalibrationProfile GetCustomCalibration()
        {
            Load();
            return selectedProfile >= 0 && selectedProfile < historicProfiles.Count ? historicProfiles[selectedProfile] : null;
        }

        /// <summary>Makes the historic profile at index (newest first) the active one.</summary>
        public static void SetCustomCalibration(int index)
        {
            Load();
            if (index < 0 || index >= historicProfiles.Count)
            {
                // The throw comes before the assignment, so an invalid index leaves both the
                // selection and the file unchanged.
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            selectedProfile = index;
            Save();
        }

        public static int NumHistoricCalibrationProfiles()
        {
            Load();
            return historicProfiles.Count;
        }

        public static CalibrationProfile GetHistoricCalibrationProfile(int index)
        {
            Load();
            return index >= 0 && index < historicProfiles.Count ? historicProfiles[index] : null;
        }

        /// <summary>
        /// A missing profile reports the Unix epoch instead of throwing.
        /// </summary>
        public static DateTime GetHistoricCalibrationDate(int index) => GetHistoricCalibrationProfile(index)?.CalibrationDate ?? DateTime.UnixEpoch;

        public static bool IsHistoricCalibrationComplete(int index) => GetHistoricCalibrationProfile(index)?.IsComplete ?? false;

        public static bool IsSelectedHistoricCalibrationProfile(int index)
        {
            Load();
            return index == selectedProfile;
        }

        public static double GetCalibrationErrorThreshold()
        {
            Load();
            return errorThreshold;
        }

        public static void SetCalibrationErrorThreshold(double threshold)
        {
            Load();
            errorThreshold = threshold;
            Save();
        }

        #endregion

        #region Calibration

        /// <summary>Starts a new calibration, converting dB HL through the given RETSPL table.</summary>
        public static void InitiateCalibration(IReadOnlyDictionary<double, double> retspl)
        {
            // The table is copied into a new sorted dictionary, so later edits to the caller's
            // table don't reach it. Any unfinalized calibration is replaced without being saved.
            rawResults = new CalibrationProfile
            {
                CalibrationDate = DateTime.Now,
                RETSPL = new SortedDictionary<double, double>(retspl.ToDictionary(x => x.Key, x => x.Value))
            };
        }

        public static void PushCalibrationValue(double levelHL, CalibrationSet calibrationSet, double frequency, AudioChannel channel, double rms)
        {
            // Throws InvalidOperationException when no calibration was initiated.
            CalibrationProfile profile = RequireRawResults();
            switch (calibrationSet)
            {
                case CalibrationSet.PureTone:
                    profile.PureTone.Push(frequency, levelHL, channel, rms);
                    break;
                case CalibrationSet.Narrowband:
                    profile.Narrowband.Push(frequency, levelHL, channel, rms);
                    break;
                case CalibrationSet.Broadband:
                    // Broadband points carry no frequency.
                    profile.Broadband.Push(levelHL, channel, rms);
                    break;
                default:
                    throw new ArgumentException($"Unexpected CalibrationSet: {calibrationSet}", nameof(calibrationSet));
            }
        }

        /// <summary>Records the oscillator attenuation (dB) that produced levelHL.</summary>
        public static void PushOscillatorCalibrationValue(double levelHL, double frequency, AudioChannel channel, double attenuation)
        {
            // The attenuation in dB is stored as a linear amplitude, 10^(-A/20), so 20 dB is
            // stored as 0.1. EstimateOscillatorAttenuation reverses this with -RMSToDB.
            RequireRawResults().Oscillator.Push(frequency, levelHL, channel, Math.Pow(10.0, -attenuation / 20.0));
        }

        /// <summary>Stores the calibration in progress as the newest profile and makes it active.</summary>
        public static void FinalizeCalibrationResults()
        {
            // Requiring the results before Load means a missing calibration throws without
            // touching the file.
            CalibrationProfile profile = RequireRawResults();
            Load();
            // The date is stamped again here, so it records the finishing time, not the start.
            profile.CalibrationDate = DateTime.Now;
            // Inserting at the front shifts every older profile's index up by one, and the new
            // profile becomes the active one.
            historicProfiles.Insert(0, profile);
            selectedProfile = 0;
            rawResults = null;
            Save();
        }

        /// <summary>Discards the calibration in progress (Raw), or deactivates the active profile (PureTone).</summary>
        public static void DropCalibrationResults(Source source)
        {
            switch (source)
            {
                case Source.Raw:
                    // Only the in-memory results are discarded; the file is not rewritten.
                    rawResults = null;
                    break;
                case Source.PureTone:
                    Load();
                    // The historic profiles stay; only the selection is cleared and saved.
                    selectedProfile = -1;
                    Save();
                    break;
                default:
                    throw new ArgumentException($"Unexpected Source: {source}", nameof(source));
            }
        }

        #endregion

        #region Validation

        public static void InitiateValidation(IReadOnlyDictionary<double, double> retspl)
        {
            // The table is kept as given, not copied, and it overrides the active profile's RETSPL
            // until the validation is finalized or dropped.
            validationRETSPL = retspl;
            pendingValidation = new ValidationResults { ValidationDate = DateTime.Now };
        }

        public static void PushValidationValue(double levelHL, CalibrationSet calibrationSet, double frequency, AudioChannel channel, double expectedRMS, double measuredLevelHL)
        {
            ValidationResults results = RequirePendingValidation();
            switch (calibrationSet)
            {
                case CalibrationSet.PureTone:
                    results.PureTone.Push(frequency, levelHL, channel, expectedRMS, measuredLevelHL);
                    break;
                case CalibrationSet.Narrowband:
                    results.Narrowband.Push(frequency, levelHL, channel, expectedRMS, measuredLevelHL);
                    break;
                case CalibrationSet.Broadband:
                    results.Broadband.Push(levelHL, channel, expectedRMS, measuredLevelHL);
                    break;
                default:
                    throw new ArgumentException($"Unexpected CalibrationSet: {calibrationSet}", nameof(calibrationSet));
            }
        }

        public static void PushOscillatorValidationValue(double levelHL, double frequency, AudioChannel channel, double expectedAttenuation, double measuredLevelHL)
        {
            // Unlike the oscillator calibration, the expected attenuation is passed on in dB, with
            // no conversion.
            RequirePendingValidation().Oscillator.Push(frequency, levelHL, channel, expectedAttenuation, measuredLevelHL);
        }

        /// <summary>Keeps the validation in progress as the latest validation and returns it.</summary>
        public static ValidationResults FinalizeValidationResults()
        {
            ValidationResults results = RequirePendingValidation();
            Load();
            results.ValidationDate = DateTime.Now;
            // Only one validation is kept; a new one replaces the previous one.
            validationResults = results;
            pendingValidation = null;
            // Clearing this returns PureTone conversions to the active profile's RETSPL.
            validationRETSPL = null;
            Save();
            return results;
        }

        public static void DropValidationResults()
        {
            // Nothing is saved; the stored validation stays as it was.
            pendingValidation = null;
            validationRETSPL = null;
        }

        /// <summary>The latest finalized validation, or null.</summary>
        public static ValidationResults GetValidationResults()
        {
            Load();
            return validationResults;
        }

        #endregion

        #region Levels

        /// <summary>
        /// dB SPL equals dB HL plus the RETSPL interpolated at the frequency. For example, 20 dB HL
        /// with a RETSPL of 7.5 gives 27.5 dB SPL.
        /// </summary>
        public static double GetLevelSPL(Source source, double frequency, double levelHL) =>
            levelHL + RETSPLManager.Interpolate(GetRETSPL(source), frequency);

        /// <summary>
        /// This is the inverse of GetLevelSPL and uses the same table.
        /// </summary>
        public static double GetLevelHL(Source source, double frequency, double levelSPL) =>
            levelSPL - RETSPLManager.Interpolate(GetRETSPL(source), frequency);

        /// <summary>
        /// The RMS that presents levelHL of the set at the frequency in the channel, by the chosen source's points;
        /// NaN when it has none to go by.
        /// </summary>
        public static double EstimateRMS(Source source, CalibrationSet calibrationSet, double frequency, double levelHL, AudioChannel channel)
        {
            CalibrationProfile profile = GetProfile(source);
            if (profile == null)
            {
                // NaN signals that there is no profile to go by, which GetLevelRMS relies on for
                // its fallback.
                return double.NaN;
            }

            switch (calibrationSet)
            {
                case CalibrationSet.PureTone:
                    return profile.PureTone.Estimate(frequency, levelHL, channel);
                case CalibrationSet.Narrowband:
                    return profile.Narrowband.Estimate(frequency, levelHL, channel);
                case CalibrationSet.Broadband:
                    return profile.Broadband.Estimate(levelHL, channel);
                default:
                    throw new ArgumentException($"Unexpected CalibrationSet: {calibrationSet}", nameof(calibrationSet));
            }
        }

        /// <summary>The oscillator attenuation (dB) that presents levelHL, by the chosen source's points; NaN without.</summary>
        public static double EstimateOscillatorAttenuation(Source source, double frequency, double levelHL, AudioChannel channel)
        {
            CalibrationProfile profile = GetProfile(source);
            if (profile == null)
            {
                return double.NaN;
            }
            // -20·log10(amplitude), so a stored amplitude of 0.1 gives an attenuation of 20 dB.
            return -RMSToDB(profile.Oscillator.Estimate(frequency, levelHL, channel));
        }

        /// <summary>The oscillator attenuation (dB) for levelHL by the active calibration.</summary>
        public static double GetOscillatorAttenuation(double levelHL, double frequency, AudioChannel channel) =>
            EstimateOscillatorAttenuation(Source.PureTone, frequency, levelHL, channel);

        /// <summary>
        /// The RMS of each ear (left, right) for a stimulus of the set at levelHL: by the active calibration profile
        /// where it has points, otherwise through the headphone calibration from the level in dB SPL.
        /// </summary>
        public static (double left, double right) GetLevelRMS(double levelHL, CalibrationSet calibrationSet, double frequency)
        {
            double left = EstimateRMS(Source.PureTone, calibrationSet, frequency, levelHL, AudioChannel.Left);
            double right = EstimateRMS(Source.PureTone, calibrationSet, frequency, levelHL, AudioChannel.Right);
            // Both ears have to come from the profile for the profile-only result to be used.
            if (!double.IsNaN(left) && !double.IsNaN(right))
            {
                return (left, right);
            }

            (double headphoneLeft, double headphoneRight) = Calibration.GetLevelFactors(
                GetLevelSPL(Source.PureTone, calibrationSet == CalibrationSet.Broadband ? double.NaN : frequency, levelHL));
            // Only the ear that lacks a profile value takes the headphone factor. For broadband,
            // the SPL was computed at frequency NaN.
            return (double.IsNaN(left) ? headphoneLeft : left, double.IsNaN(right) ? headphoneRight : right);
        }

        /// <summary>
        /// An RMS of 1 gives 0 dB, and an RMS of 0 gives negative infinity.
        /// </summary>
        public static double RMSToDB(double rms) => 20.0 * Math.Log10(rms);

        #endregion

        #region Microphone

        /// <summary>
        /// Records the microphone's offset from a reading of measuredPower (mean power spectral density, dB) for a known
        /// levelSPL: for one frequency, or broadband when frequency is NaN.
        /// </summary>
        public static void SubmitMicCalibrationOffset(double measuredPower, double levelSPL, double frequency)
        {
            Load();
            // The offset is the level that was known minus the level that was measured. For
            // example, with 94 dB SPL known and 60 dB measured, the offset is 34.
            double offset = levelSPL - measuredPower;
            if (double.IsNaN(frequency))
            {
                micOffset = offset;
            }
            else
            {
                // A later reading at the same frequency overwrites the earlier one.
                micFrequencyOffsets[frequency] = offset;
            }
            Save();
        }

        /// <summary>A broadband microphone power reading (mean power spectral density, dB) in dB SPL.</summary>
        public static double GetCorrectedMicLevel(double power)
        {
            Load();
            return power + (double.IsNaN(micOffset) ? 0.0 : micOffset);
        }

        /// <summary>A microphone power reading around the frequency in dB SPL (the broadband offset where that frequency has none).</summary>
        public static double GetCorrectedMicLevel(double power, double frequency)
        {
            Load();
            // The broadband offset is used only when no per-frequency offsets exist at all. Once
            // any exist, every frequency is interpolated from them.
            if (micFrequencyOffsets.Count == 0)
            {
                return GetCorrectedMicLevel(power);
            }
            return power + RETSPLManager.Interpolate(micFrequencyOffsets, frequency);
        }

        #endregion

        #region Storage

        private static CalibrationProfile GetProfile(Source source)
        {
            switch (source)
            {
                case Source.Raw:
                    return rawResults;
                case Source.PureTone:
                    return GetCustomCalibration();
                default:
                    throw new ArgumentException($"Unexpected Source: {source}", nameof(source));
            }
        }

        private static IEnumerable<KeyValuePair<double, double>> GetRETSPL(Source source)
        {
            switch (source)
            {
                case Source.Raw:
                    // With no calibration in progress, the Raw table is empty.
                    return rawResults?.RETSPL ?? Enumerable.Empty<KeyValuePair<double, double>>();
                case Source.PureTone:
                    // The order of precedence is the validation's RETSPL, then the active
                    // profile's, then an empty table.
                    return validationRETSPL ?? (IEnumerable<KeyValuePair<double, double>>)GetCustomCalibration()?.RETSPL
                        ?? Enumerable.Empty<KeyValuePair<double, double>>();
                default:
                    throw new ArgumentException($"Unexpected Source: {source}", nameof(source));
            }
        }

        private static CalibrationProfile RequireRawResults() =>
            rawResults ?? throw new InvalidOperationException("No audiometric calibration was initiated.");

        private static ValidationResults RequirePendingValidation() =>
            pendingValidation ?? throw new InvalidOperationException("No audiometric validation was initiated.");

        /// <summary>
        /// JSON has no NaN or infinity, so both are written as null. JsonToNumber reads null back
        /// as NaN, which means a saved infinity returns as NaN.
        /// </summary>
        internal static JsonValue NumberToJson(double value) => double.IsNaN(value) || double.IsInfinity(value) ? JsonValue.Null : new JsonValue(value);

        internal static double JsonToNumber(JsonValue value) => value.IsNull ? double.NaN : value.AsNumber;

        // Loads the file once per data folder (tests and runs may point PROGRAM_DATA elsewhere).
        private static void Load()
        {
            string path = FilePath;
            if (loaded && path == loadedPath)
            {
                return;
            }

            loaded = true;
            loadedPath = path;
            // State is reset before reading so that nothing from another folder's file carries
            // over; a missing file leaves these defaults in place.
            historicProfiles.Clear();
            selectedProfile = -1;
            validationResults = null;
            errorThreshold = DefaultErrorThreshold;
            micOffset = double.NaN;
            micFrequencyOffsets.Clear();

            if (!File.Exists(path))
            {
                return;
            }

            FileReader.ReadJsonFile(path, json =>
            {
                // A missing Profiles entry yields no profiles, and the file's order is kept, so
                // index 0 stays the newest.
                foreach (JsonValue profile in json["Profiles"].AsJsonArray ?? new JsonArray())
                {
                    historicProfiles.Add(CalibrationProfile.Deserialize(profile));
                }
                // The index is not range-checked here; GetCustomCalibration reads an out-of-range
                // value as no active profile.
                selectedProfile = json["Selected"].IsNull ? -1 : json["Selected"].AsInteger;
                if (!json["Validation"].IsNull)
                {
                    validationResults = ValidationResults.Deserialize(json["Validation"]);
                }
                if (!json["ErrorThreshold"].IsNull)
                {
                    errorThreshold = json["ErrorThreshold"].AsNumber;
                }
                micOffset = JsonToNumber(json["MicOffset"]);
                foreach (JsonValue pair in json["MicFrequencyOffsets"].AsJsonArray ?? new JsonArray())
                {
                    // Each entry is a [frequency, offset] pair, as Save writes them.
                    micFrequencyOffsets[pair[0].AsNumber] = pair[1].AsNumber;
                }
            });
        }

        private static void Save()
        {
            // Every save writes the whole state, not just the part that changed.
            JsonArray profiles = new JsonArray();
            foreach (CalibrationProfile profile in historicProfiles)
            {
                profiles.Add(profile.Serialize());
            }

            JsonArray micOffsets = new JsonArray();
            foreach (KeyValuePair<double, double> pair in micFrequencyOffsets)
            {
                micOffsets.Add(new JsonArray(pair.Key, pair.Value));
            }

            FileWriter.WriteJson(FilePath, () => new JsonObject()
                .Add("Profiles", profiles)
                .Add("Selected", selectedProfile)
                .Add("Validation", validationResults?.Serialize())
                .Add("ErrorThreshold", errorThreshold)
                .Add("MicOffset", NumberToJson(micOffset))
                .Add("MicFrequencyOffsets", micOffsets));
        }

        #endregion
    }
}
