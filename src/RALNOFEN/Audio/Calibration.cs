using System;
using System.IO;
using LightJson;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.IO;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// The headphone calibration: the level (dB SPL) that each ear measured for a tone of the reference RMS. Levels
    /// in dB SPL turn into sample RMS through it. Kept in System/Calibration.json under the data folder.
    /// </summary>
    public static class Calibration
    {
        public enum Tone
        {
            T250 = 0,
            T500,
            T1000,
            T2000,
            T4000,
            T8000,
            MAX
        }

        /// <summary>Default uses the uncalibrated reference levels, Custom the measured calibration.</summary>
        public enum Source
        {
            Custom = 0,
            Default,
            MAX
        }

        /// <summary>RMS of the calibration stimulus.</summary>
        public const double ReferenceRMS = 0.03125;

        /// <summary>The level assumed for the reference RMS before any calibration.</summary>
        public const double DefaultLevel = 91.0;

        // Raised when the stored calibration was made by an older procedure.
        private const int CurrentVersion = 2;

        private const string DataDirectory = "System";
        private const string FileName = "Calibration.json";

        private static bool loaded;
        private static string loadedPath;
        private static double levelLeft = DefaultLevel;
        private static double levelRight = DefaultLevel;
        private static bool recalibrationNeeded;

        private static string FilePath => DataManagement.PathForDataFile(DataDirectory, FileName);

        /// <summary>True when the stored calibration predates the current procedure (until the app clears it).</summary>
        public static bool RecalibrationNeeded
        {
            get
            {
                Load();
                return recalibrationNeeded;
            }
            set
            {
                Load();
                recalibrationNeeded = value;
            }
        }

        public static double GetFrequency(Tone tone)
        {
            if (tone < 0 || tone >= Tone.MAX)
            {
                throw new ArgumentException($"Unexpected Tone: {tone}", nameof(tone));
            }
            return 250.0 * Math.Pow(2.0, (int)tone);
        }

        public static string GetToneName(Tone tone) => $"{GetFrequency(tone)} Hz";

        public static string GetStimulusTypeName(AudiometricCalibration.CalibrationSet set)
        {
            switch (set)
            {
                case AudiometricCalibration.CalibrationSet.PureTone: return "Pure Tone";
                case AudiometricCalibration.CalibrationSet.Narrowband: return "Narrowband Noise";
                case AudiometricCalibration.CalibrationSet.Broadband: return "Broadband Noise";
                default: throw new ArgumentException($"Unexpected CalibrationSet: {set}", nameof(set));
            }
        }

        /// <summary>Starts a calibration run; returns the current (left, right) levels as the starting values.</summary>
        public static (double, double) InitiateCalibration()
        {
            Load();
            return (levelLeft, levelRight);
        }

        /// <summary>Stores the levels measured for the reference RMS in each ear.</summary>
        public static void FinishCalibration(double measuredLevelLeft, double measuredLevelRight)
        {
            Load();
            levelLeft = measuredLevelLeft;
            levelRight = measuredLevelRight;
            recalibrationNeeded = false;
            FileWriter.WriteJson(FilePath, () => new JsonObject()
                .Add("Version", CurrentVersion)
                .Add("LevelLeft", levelLeft)
                .Add("LevelRight", levelRight));
        }

        /// <summary>The sample RMS (left, right) that presents levelSPL (dB SPL).</summary>
        public static (double left, double right) GetLevelFactors(double levelSPL, Source source = Source.Custom)
        {
            Load();
            double left = source == Source.Custom ? levelLeft : DefaultLevel;
            double right = source == Source.Custom ? levelRight : DefaultLevel;
            return (ReferenceRMS * Math.Pow(10.0, (levelSPL - left) / 20.0), ReferenceRMS * Math.Pow(10.0, (levelSPL - right) / 20.0));
        }

        // Loads the file once per data folder, again when PROGRAM_DATA points elsewhere.
        private static void Load()
        {
            string path = FilePath;
            if (loaded && path == loadedPath)
            {
                return;
            }

            loaded = true;
            loadedPath = path;
            levelLeft = DefaultLevel;
            levelRight = DefaultLevel;
            recalibrationNeeded = false;

            if (!File.Exists(path))
            {
                return;
            }

            FileReader.ReadJsonFile(path, json =>
            {
                levelLeft = json["LevelLeft"].AsNumber;
                levelRight = json["LevelRight"].AsNumber;
                recalibrationNeeded = json["Version"].IsNull || json["Version"].AsInteger < CurrentVersion;
            });
        }
    }
}
