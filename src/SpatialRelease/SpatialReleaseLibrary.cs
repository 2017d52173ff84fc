/*
 * Manages per-talker clip folders under a data subdirectory resolved from "Modules" and
 * "CRMCorpus". It downloads and unpacks a talker's archive, reports whether folders are present,
 * and loads one clip for a track. DownloadCRMTalker must have filled a talker's folder before
 * GetSRClip can load that talker's clips. The availability checks only test that a folder holds at
 * least one file. Clip names are built from the track's callsign, color and number codes, and each
 * loaded clip is level-standardized, windowed and centered before it is returned.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.IO;
using RALNOFEN.Audio;
using RALNOFEN.IO.Compression;
using RALNOFEN.IO;
using RALNOFEN.Audio.Windowing;

namespace Stimuli.SpatialRelease
{
    public static class SpatialReleaseLibrary
    {
        /// <summary>
        /// Archives are requested at this base, then a slash, the asset name and ".zip".
        /// </summary>
        private const string BASE_ADDRESS = "https://downloads.example/PART/Modules";

        private static string crmModuleDirectory;
        /// <summary>
        /// The path is resolved on first access and kept in the static field, so every path below
        /// shares one root.
        /// </summary>
        private static string CRMModuleDirectory
        {
            get
            {
                if(crmModuleDirectory == null)
                {
                    crmModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "CRMCorpus");
                }
                return crmModuleDirectory;
            }
        }

        /// <summary>
        /// The talker's folder for the track's language must already hold the clip.
        /// </summary>
        public static IBGCStream GetSRClip(SpatialReleaseTrackInfo trackInfo)
        {
            return GetPreparedData(trackInfo);
        }

        /// <summary>
        /// Rebuilds a talker's folder from a freshly downloaded archive. A leftover archive is
        /// deleted, and a folder holding files is recreated empty, so unpacking starts without old
        /// top-level files. On any failure the archive and folder are removed and a wrapping
        /// exception is thrown, so the availability checks report the talker as missing unless that
        /// cleanup itself fails.
        /// </summary>
        public async static Task DownloadCRMTalker(Talker talker, TalkerLanguage language)
        {
            string talkerName = talker.ToAssetName(language);

            string archiveName = Path.Combine(CRMModuleDirectory, talkerName + ".zip");
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }
            string talkerDirectory = Path.Combine(CRMModuleDirectory, talkerName);
            if(!Directory.Exists(talkerDirectory))
            {
                Directory.CreateDirectory(talkerDirectory);
            }
            else if(Directory.GetFiles(talkerDirectory).Length > 0)
            {
                Directory.Delete(talkerDirectory, true);
                Directory.CreateDirectory(talkerDirectory);
            }

            Uri location = new Uri(BASE_ADDRESS + "/" + talkerName + ".zip");

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(location)))
                    {
                        // A non-success status throws inside the try, so it passes through the
                        // same cleanup as the other failures.
                        if (response.IsSuccessStatusCode)
                        {
                            using (FileStream fileStream = new FileStream(archiveName, FileMode.Create))
                            {
                                await response.Content.CopyToAsync(fileStream);
                            }
                        }
                        else
                        {
                            throw new System.Net.WebException($"Failed to retrieve {talker} resource: {response}");
                        }
                    }
                }

                if(!File.Exists(archiveName))
                {
                    throw new FileNotFoundException("Downloaded Archive does not exist", archiveName);
                }

                // DecompressFile reports failure through its return value, so the failure is
                // turned into an exception here to reach the cleanup.
                if (!Zip.DecompressFile(archiveName, talkerDirectory))
                {
                    throw new Exception("Unable to unarchive asset: " + archiveName);
                }
                else
                {
                    // Delete the zip file once we're done with it to save space
                    File.Delete(archiveName);
                }
            }
            catch(Exception e)
            {
                // Cleanup errors are only logged, so the exception thrown below still carries the
                // original failure as its inner exception.
                if(File.Exists(archiveName))
                {
                    try { File.Delete(archiveName); }
                    catch (Exception e2) { UnityEngine.Debug.LogException(e2); } // Eat this exception if there is any
                }
                if(Directory.Exists(talkerDirectory))
                {
                    try { Directory.Delete(talkerDirectory, true); }
                    catch (Exception e3) { UnityEngine.Debug.LogException(e3); } // Eat this exception if there is any
                }
                throw new Exception("Failed to acquire SpatialRelease stimuli", e);
            }
        }

        /// <summary>
        /// A folder counts as available once it holds at least one top-level file. The clip set is
        /// not checked for completeness.
        /// </summary>
        public static bool GetCRMTalkerAvailable(Talker talker, TalkerLanguage language)
        { 
            string talkerDirectory = Path.Combine(CRMModuleDirectory, talker.ToAssetName(language));
            return Directory.Exists(talkerDirectory) && Directory.GetFiles(talkerDirectory).Length > 0;
        }

        /// <summary>
        /// True only if every talker from _0 up to MAX has a non-empty folder for the language. The
        /// first missing folder returns false.
        /// </summary>
        public static bool GetCRMAvailable(TalkerLanguage language)
        {
            for (Talker talker = Talker._0; talker < Talker.MAX; talker++)
            {
                string talkerDirectory = Path.Combine(CRMModuleDirectory, talker.ToAssetName(language));
                if (!Directory.Exists(talkerDirectory) || Directory.GetFiles(talkerDirectory).Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = 0.02f;
        private static IBGCStream GetPreparedData(SpatialReleaseTrackInfo trackInfo)
        {
            // Example: Ringo, Red and _3 give "01" + "01" + "02" + ".wav" = "010102.wav", looked
            // up inside the talker's folder for its language.
            string filename = trackInfo.callsign.ToFilename() + trackInfo.color.ToFilename() + trackInfo.number.ToFilename() + ".wav";
            string fullFileName = Path.Combine(CRMModuleDirectory, trackInfo.talker.ToAssetName(trackInfo.language), filename);
            WaveEncoding.LoadRALNOFENStream(fullFileName, out IBGCStream clip);

            // 20 ms of samples, truncated to an int: roughly 882 at 44100 Hz.
            int windowSize = (int)(WINDOW_DURATION * clip.SamplingRate);
            // The level is standardized to the default RMS before windowing, and the padding
            // constant is passed for both arguments of Center.
            return clip.StandardizeRMS(StreamOperations.DefaultRMS).Window(Function.Hanning, windowSize).
                Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
