/*
 * Checks for and fetches the TEN noise file, which is kept in a module folder under the data
 * folder. The folder path is worked out once and then cached, and availability only means that the
 * unpacked wave file exists there. A download first deletes any old archive and wave file. It then
 * fetches the zip over HTTP, saves it, unpacks it into the same folder, deletes it, and confirms
 * that the wave file appeared. A failure at any step removes a leftover archive and is rethrown
 * wrapped in one exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;

namespace Stimuli.PreBuiltNoise
{
    /// <summary>
    /// The downloadable pre-built noises: the threshold-equalizing noise (TEN) module, kept in Modules/PreBuiltNoise
    /// under the data folder.
    /// </summary>
    public static class PreBuiltNoiseLibrary
    {
        private const string BASE_ADDRESS = "https://downloads.example/PART/Modules";
        private const string TENArchiveName = "TEN";
        private const string TENFileName = "TEN.wav";
        private static string _noiseModuleDirectory = null;
        /// <summary>
        /// The path is resolved on first use and reused afterwards, so later calls don't ask
        /// DataManagement again.
        /// </summary>
        private static string NoiseModuleDirectory => _noiseModuleDirectory ??= DataManagement.PathForDataSubDirectory("Modules", "PreBuiltNoise");

        public static bool GetTENAvailable() => File.Exists(Path.Combine(NoiseModuleDirectory, TENFileName));

        /// <summary>Downloads and unpacks the TEN module, replacing what was there.</summary>
        public static async Task DownloadTEN()
        {
            string localArchiveName = Path.Combine(NoiseModuleDirectory, TENArchiveName + ".zip");
            string localTENFile = Path.Combine(NoiseModuleDirectory, TENFileName);

            // Both files are cleared first so that the CreateNew stream below can start on an
            // empty name. If the download then fails, GetTENAvailable reports false rather than
            // pointing at the old file.
            if (File.Exists(localArchiveName))
            {
                File.Delete(localArchiveName);
            }
            if (File.Exists(localTENFile))
            {
                File.Delete(localTENFile);
            }

            // The archive's address is built from the base address and the archive name, with the
            // .zip extension added.
            Uri resource = new Uri($"{BASE_ADDRESS}/{TENArchiveName}.zip");

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(resource)))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new WebException($"Failed to retrieve TEN resource: {response}");
                        }

                        using (FileStream fileStream = new FileStream(localArchiveName, FileMode.CreateNew))
                        {
                            await response.Content.CopyToAsync(fileStream);
                        }
                    }
                }

                // The archive is unpacked straight into the module folder, so the wave file has to
                // end up directly in that folder for the check below to find it.
                if (!Zip.DecompressFile(localArchiveName, NoiseModuleDirectory))
                {
                    throw new Exception($"Unable to unarchive asset: {localArchiveName}");
                }
                File.Delete(localArchiveName);

                if (!File.Exists(localTENFile))
                {
                    throw new FileNotFoundException($"The TEN archive holds no {TENFileName}.");
                }
            }
            catch (Exception e)
            {
                // Only the archive is cleaned up here; anything already unpacked stays. The delete
                // is guarded, so a second failure is logged and doesn't hide the first error,
                // which is passed on as the inner exception.
                if (File.Exists(localArchiveName))
                {
                    try
                    {
                        File.Delete(localArchiveName);
                    }
                    catch (Exception deleteException)
                    {
                        UnityEngine.Debug.LogException(deleteException);
                    }
                }
                throw new Exception("Failed to acquire TEN noise", e);
            }
        }
    }
}
