/*
 * Gets, checks and loads the spoken-digit recordings for each language under the Modules/Digits
 * data folder. DownloadDigits empties the local folder for one language, downloads a zip and
 * unpacks it there. On any failure it removes the archive and the folder and throws a wrapping
 * exception. GetDigitClip goes through GetPreparedData and DigitFilePath to find Digit_NN.wav and
 * load it. It then evens the loudness, ramps the edges and pads the clip with silence.
 * Availability checks and path lookups fall back to English for unknown languages, whereas
 * DownloadDigits logs and returns.
 */
using AVDAT;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Stimuli.DigitSequence
{
    public static class DigitSequenceLibrary
    {
        private const string BASE_ADDRESS = "https://downloads.example/PART/Modules";
        /// <summary>
        /// The number of silent samples that Center places before and after each clip.
        /// </summary>
        private const int MONO_SILENT_SAMPLES = 1024;
        /// <summary>
        /// The window length in seconds. It is multiplied by the clip's sampling rate and cast to
        /// int, which truncates.
        /// </summary>
        private const float WINDOW_DURATION = 0.020f;
        private const string DigitsEnglishDirectory = "EN";
        private const string DigitsSpanishDirectory = "SP";
        private static string DigitsModuleDirectory => DataManagement.PathForDataSubDirectory("Modules", "Digits");

        public static IBGCStream GetDigitClip(int digit, AVDATLanguage language)
        {
            return GetPreparedData(digit, language);
        }

        public static async Task DownloadDigits(AVDATLanguage language)
        {
            string archiveName = "";
            string languageName = "";
            // Picks the archive to fetch and the subfolder to unpack into. An unsupported language
            // logs an error and returns without throwing.
            switch (language)
            {
                case AVDATLanguage.English:
                    archiveName = "Digits"; 
                    languageName = DigitsEnglishDirectory;
                    break;
                case AVDATLanguage.Spanish:
                    archiveName = "Digits_SP";
                    languageName = DigitsSpanishDirectory;
                    break;
                default:
                    UnityEngine.Debug.LogError($"Unknown language downloaded");
                    return;
            }
            string localArchiveName = Path.Combine(DigitsModuleDirectory, archiveName + ".zip");

            string localLanguageDirectory = Path.Combine(DigitsModuleDirectory, languageName);

            // The FileStream below uses FileMode.CreateNew, which throws if the file exists, so a
            // leftover archive must be removed first.
            if (File.Exists(localArchiveName))
            {
                File.Delete(localArchiveName);
            }
            // The language folder must exist and be empty before unpacking. A non-empty folder is
            // deleted and recreated so old files are not mixed with new ones.
            if (!Directory.Exists(localLanguageDirectory))
            {
                Directory.CreateDirectory(localLanguageDirectory);
            }
            else if (Directory.GetFiles(localLanguageDirectory).Length > 0)
            {
                Directory.Delete(localLanguageDirectory, true);
                Directory.CreateDirectory(localLanguageDirectory);
            }

            Uri resource = new Uri($"{BASE_ADDRESS}/{archiveName}.zip");

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(resource)))
                    {
                        // A non-success status throws inside the try, so it reaches the cleanup
                        // below like any other failure.
                        if (response.IsSuccessStatusCode)
                        {
                            using (FileStream fileStream = new FileStream(localArchiveName, FileMode.CreateNew))
                            {
                                await response.Content.CopyToAsync(fileStream);
                            }
                        }
                        else
                        {
                            throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
                        }
                    }
                }

                if (!File.Exists(localArchiveName))
                {
                    throw new FileNotFoundException($"Downloaded DichoticSentences archive appears to not exist.");
                }

                // DecompressFile reports failure by returning false, which is turned into an
                // exception here so that cleanup runs.
                if (!Zip.DecompressFile(localArchiveName, localLanguageDirectory))
                {
                    throw new Exception($"Unable to unarchive asset: {localArchiveName}");
                }
                // The archive is deleted only after a successful unpack, so the language folder
                // then holds the unpacked files alone.
                File.Delete(localArchiveName);
            }
            catch (Exception e)
            {
                // Each cleanup step catches and logs its own exception, so a failed delete does
                // not hide the original error, which is wrapped at the end.
                if (File.Exists(localArchiveName))
                {
                    try
                    {
                        File.Delete(localArchiveName);
                    }
                    catch (Exception delete_exception)
                    {
                        UnityEngine.Debug.LogException(delete_exception);
                    }
                }
                if (Directory.Exists(localLanguageDirectory))
                {
                    try
                    {
                        Directory.Delete(localLanguageDirectory, true);
                    }
                    catch (Exception delete_exception)
                    {
                        UnityEngine.Debug.LogException(delete_exception);
                    }
                }
                throw new Exception("Failed to acquire Digits stimuli", e);
            }
        }

        /// <summary>
        /// Only Digit_01.wav is checked as a marker that a language is present; the other digit
        /// files are not checked.
        /// </summary>
        public static bool GetDigitsAvailable(AVDATLanguage language)
        {
            switch (language)
            {
                case AVDATLanguage.English:
                    return File.Exists(Path.Combine(DigitsModuleDirectory, DigitsEnglishDirectory, "Digit_01.wav"));
                case AVDATLanguage.Spanish:
                    return File.Exists(Path.Combine(DigitsModuleDirectory, DigitsSpanishDirectory, "Digit_01.wav"));
            }
            UnityEngine.Debug.LogError($"Unknown language: {language}. Using English.");
            // Any other language logs an error and recurses once with English.
            return GetDigitsAvailable(AVDATLanguage.English);
        }

        private static string DigitFilePath(int digit, AVDATLanguage language)
        {
            try
            {
                switch (language)
                {
                    case AVDATLanguage.English:
                        // The D2 format pads to two digits, so digit 3 looks for Digit_03.wav.
                        // FirstOrDefault gives null when no file matches.
                        return Directory.EnumerateFiles(Path.Combine(DigitsModuleDirectory, DigitsEnglishDirectory), $"Digit_{digit:D2}.wav").FirstOrDefault();
                    case AVDATLanguage.Spanish:
                        return Directory.EnumerateFiles(Path.Combine(DigitsModuleDirectory, DigitsSpanishDirectory), $"Digit_{digit:D2}.wav").FirstOrDefault();
                }
                UnityEngine.Debug.LogError($"Unknown language: {language}. Using English.");
                return DigitFilePath(digit, AVDATLanguage.English);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null when no file is found or the WAV fails to load. Otherwise the clip has its
        /// RMS standardized, then a Hann window applied over the window duration, then
        /// MONO_SILENT_SAMPLES added on each side.
        /// </summary>
        private static IBGCStream GetPreparedData(int digit, AVDATLanguage language)
        {
            string filePath = DigitFilePath(digit, language);
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            IBGCStream result;
            if (!WaveEncoding.LoadRALNOFENStream(filePath, out result))
            {
                return null;
            }

            return result.StandardizeRMS(StreamOperations.DefaultRMS).Window(Function.Hann, (int)(WINDOW_DURATION * result.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
