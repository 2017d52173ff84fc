/*
 * Locates, downloads and loads the AVDAT spoken-digit recordings, which are kept in one subfolder
 * per language under the AVDAT module data directory. DownloadAVDATAudio fetches a per-language
 * zip, extracts it into that language folder and deletes the archive, and it removes the folder if
 * any step fails. DigitFilePath maps a digit and language to an exact file name, and GetDigitData
 * loads that file RMS-standardized, windowed and centered. Languages other than English or Spanish
 * are logged and handled as English.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace AVDAT
{
    public static class AVDATLibrary
    {
        private const string BASE_ADDRESS = "https://stimuli.example/PART/Modules";
        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = 0.02f;

        /// <summary>
        /// Cached result of PathForDataSubDirectory, filled on the first use of
        /// AvdatModuleDirectory and reused afterward.
        /// </summary>
        private static string avdatModuleDirectory;
        private static string AvdatModuleDirectory =>
            avdatModuleDirectory ?? (avdatModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "AVDAT"));

        private const string AvdatEnglishDirectory = "EN";
        private const string AvdatSpanishDirectory = "SP";

        /// <summary>
        /// Checks only that digit 1 resolves; DigitFilePath logs a language other than English or
        /// Spanish and looks it up as English.
        /// </summary>
        public static bool IsDigitsAvailable => DigitFilePath(1, AVDATLanguage.MAX) != null;
        public static bool IsAvailable => IsDigitsAvailable;

        public static IBGCStream GetDigitTrack(int digit, AVDATLanguage language)
        {
            return GetDigitData(digit,language);
        }

        public static async Task DownloadAVDATAudio(AVDATLanguage language)
        {
            // Both start empty, and the default branch leaves them that way. That gives an archive
            // named ".zip" in the module directory and a language folder equal to the module
            // directory itself.
            string archiveFilename = string.Empty;
            string languageDirectory = string.Empty;

            switch (language)
            {
                case AVDATLanguage.English:
                    archiveFilename = "AVDAT";
                    languageDirectory = AvdatEnglishDirectory;

                    break;
                
                case AVDATLanguage.Spanish:
                    archiveFilename = "AVDAT_SP";
                    languageDirectory = AvdatSpanishDirectory;
                    break;
                
                default:
                    Debug.LogError("Unknown language downloaded");
                    break;
            }
            string archiveName = Path.Combine(AvdatModuleDirectory, archiveFilename + ".zip");
            string avdatLanguageDirectory = Path.Combine(AvdatModuleDirectory, languageDirectory ?? "");

            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            // Clears stale files only when the language folder has files at its top level, since
            // Directory.GetFiles does not look into subfolders.
            if (!Directory.Exists(avdatLanguageDirectory))
            {
                Directory.CreateDirectory(avdatLanguageDirectory);
            }
            else if (Directory.GetFiles(avdatLanguageDirectory).Length > 0)
            {
                Directory.Delete(avdatLanguageDirectory, true);
                Directory.CreateDirectory(avdatLanguageDirectory);
            }

            Uri address = new Uri($"{BASE_ADDRESS}/{archiveFilename}.zip");
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(address)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // CreateNew throws if the archive already exists, which the deletion above
                        // rules out.
                        using (FileStream fileStream = new FileStream(archiveName, FileMode.CreateNew))
                            await response.Content.CopyToAsync(fileStream);
                    }
                    else
                    {
                        throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
                    }
                }

                if (!File.Exists(archiveName))
                {
                    throw new FileNotFoundException("Downloaded DichoticSentences archive appears to not exist.");
                }

                // Extracts into the language folder rather than the module folder, so each
                // language keeps its own set of identically named digit files.
                if (!Zip.DecompressFile(archiveName, avdatLanguageDirectory))
                {
                    throw new Exception("Unable to unarchive asset: " + archiveName);
                }

                File.Delete(archiveName);
            }
            catch (Exception e)
            {
                // Cleanup removes the partial archive and the whole language folder, so
                // GetAVDATAudioAvailable reports false for that language afterward. Cleanup errors
                // are logged, and the original failure is rethrown wrapped.
                if (File.Exists(archiveName))
                {
                    try { File.Delete(archiveName); } catch (Exception ex) { Debug.LogException(ex); }
                }
                if (Directory.Exists(avdatLanguageDirectory))
                {
                    try { Directory.Delete(avdatLanguageDirectory, true); } catch (Exception ex) { Debug.LogException(ex); }
                }

                throw new Exception("Failed to acquire AVDAT stimuli", e);
            }
        }

        #region Digit

        /// <summary>
        /// Formats the digit to two places, so 7 looks for exactly "Digit_07.wav" in the language
        /// folder. Any exception, such as a missing folder, is swallowed and gives null.
        /// </summary>
        private static string DigitFilePath(int digit, AVDATLanguage language)
        {
            try
            {
                switch (language)
                {
                    case AVDATLanguage.English:

                        return Directory.EnumerateFiles(Path.Combine(AvdatModuleDirectory,AvdatEnglishDirectory), $"Digit_{digit:D2}.wav" ).FirstOrDefault();
                
                    case AVDATLanguage.Spanish:
                        return Directory.EnumerateFiles(Path.Combine(AvdatModuleDirectory,AvdatSpanishDirectory), $"Digit_{digit:D2}.wav" ).FirstOrDefault();
                
                    default:
                        Debug.LogError($"Unknown language: {language}. Using English.");
                        return DigitFilePath(digit, AVDATLanguage.English);
                
                }
            }
            catch
            {
                // Ignored
            }

            return null;
        }
        
        /// <summary>
        /// Unlike DigitFilePath, this checks one fixed file, Digit_01.wav, with File.Exists, which
        /// returns false rather than throwing when the folder is absent.
        /// </summary>
        public static bool GetAVDATAudioAvailable(AVDATLanguage language)
        {
            switch (language)
            {
                case AVDATLanguage.English:
                
                    return File.Exists(Path.Combine(AvdatModuleDirectory,AvdatEnglishDirectory ,"Digit_01.wav"));
                
                case AVDATLanguage.Spanish:
                    return File.Exists(Path.Combine(AvdatModuleDirectory,AvdatSpanishDirectory ,"Digit_01.wav"));
                
                default:
                    Debug.LogError($"Unknown language: {language}. Using English.");
                    return GetAVDATAudioAvailable(AVDATLanguage.English);
                
            }
        }

        private static IBGCStream GetDigitData(int digit, AVDATLanguage language)
        {
            string filename = DigitFilePath(digit, language);
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            if (!filename.LoadRALNOFENStream(out IBGCStream stream))
            {
                return null;
            }

            // Unlike the ACT word pairs, no final Normalize is applied. The window is 20 ms of
            // samples (882 at 44100 Hz), and 1024 is passed as both Center arguments.
            return stream.StandardizeRMS().Window(Function.BlackmanHarris, (int)(WINDOW_DURATION * stream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }

        #endregion
    }
}
