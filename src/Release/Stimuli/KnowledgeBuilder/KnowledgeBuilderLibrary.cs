/*
 * Downloads, unpacks and loads a folder of numbered JPEG pictures kept in a module subdirectory of
 * the data folder. DownloadKnowledgeBuilderStimuli empties that folder, fetches one zip archive
 * over HTTP, extracts it there and deletes the archive. On any failure it removes both the archive
 * and the folder before rethrowing. The lookup methods build each file name from an index, and the
 * loaders turn files into sprites, giving null wherever a file is absent or cannot be decoded.
 * GetStimuliAvailable checks for one file only.
 */
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Stimuli.KnowledgeBuilder
{
    /// <summary>
    /// Local library of pictures to use in the Knowledge Builder Task.
    /// </summary>
    public static class KnowledgeBuilderLibrary
    {
        private const string BASE_ADDRESS = "https://assets.example/PART/Images";
        /// <summary>
        /// Sets both the length of the sprite array and the loop bound in GetPreparedData, and
        /// ImageCount reports the same number.
        /// </summary>
        private const int MAX_STIMULI_INDEX = 9092;

        private static string knowledgeBuilderModuleDirectory;
        /// <summary>
        /// The directory path is computed on first use and cached in the backing field, so later
        /// calls skip PathForDataSubDirectory.
        /// </summary>
        private static string KnowledgeBuilderModuleDirectory => knowledgeBuilderModuleDirectory ?? (knowledgeBuilderModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "KnowledgeBuilderStimuli"));

        public static Sprite[] GetKnowledgeBuilderStimuli()
        {
            return GetPreparedData();
        }

        public static async Task DownloadKnowledgeBuilderStimuli()
        {
            // Any archive left from an earlier attempt is deleted first. Otherwise the FileStream
            // below, opened with CreateNew, would throw because the file already exists.
            string archiveName = Path.Combine(KnowledgeBuilderModuleDirectory, "KnowledgeBuilderStimuli.zip");
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            if (!Directory.Exists(KnowledgeBuilderModuleDirectory))
            {
                Directory.CreateDirectory(KnowledgeBuilderModuleDirectory);
            }
            else if (Directory.GetFiles(KnowledgeBuilderModuleDirectory).Length > 0)
            {
                Directory.Delete(KnowledgeBuilderModuleDirectory, true);
                Directory.CreateDirectory(KnowledgeBuilderModuleDirectory);
            }

            string address = $"{BASE_ADDRESS}/kbpictures.zip";

            try
            {
                using (var stimuliClient = new HttpClient())
                {
                    // The address is passed through Resolve before the request, and a non-success
                    // status is turned into a WebException that carries the response.
                    using (var response = await stimuliClient.GetAsync(RALNOFEN.Web.Web.Resolve(new Uri(address))))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new WebException($"Failed to retrieve Knowledge Builder resource: {response}");
                        }

                        using (var fileStream = new FileStream(archiveName, FileMode.CreateNew))
                        {
                            await response.Content.CopyToAsync(fileStream);
                        }
                    }
                }

                if (!File.Exists(archiveName))
                {
                    throw new FileNotFoundException("Downloaded Knowledge Builder archive appears to not exist.");
                }

                if (!Zip.DecompressFile(archiveName, KnowledgeBuilderModuleDirectory))
                {
                    throw new Exception($"Unable to unarchive asset: {archiveName}");
                }

                // The archive is deleted only after the extraction has succeeded.
                File.Delete(archiveName);
            }
            catch (Exception e)
            {
                // Each cleanup step has its own try/catch, so a failed delete is only logged and
                // the first error still reaches the caller, wrapped as the inner exception.
                if (File.Exists(archiveName))
                {
                    try
                    {
                        File.Delete(archiveName);
                    }
                    catch (Exception excep)
                    {
                        Debug.LogException(excep);
                    }
                }

                if (Directory.Exists(KnowledgeBuilderModuleDirectory))
                {
                    try
                    {
                        Directory.Delete(KnowledgeBuilderModuleDirectory, true);
                    }
                    catch (Exception excep)
                    {
                        Debug.LogException(excep);
                    }
                }

                throw new Exception("Failed to acquire Knowledge Builder stimuli", e);
            }
        }

        public static bool GetStimuliAvailable()
        {
            // Availability is judged only by whether pic0001.jpg exists.
            return File.Exists(Path.Combine(KnowledgeBuilderModuleDirectory, KBFileName(1)));
        }

        private static string KnowledgeBuilderFilePath(int fileIndex)
        {
            try
            {
                // Any exception while combining the path is swallowed and null is returned.
                // File.Exists returns false for null, so callers treat that index as missing.
                return Path.Combine(KnowledgeBuilderModuleDirectory, KBFileName(fileIndex)).ToString();
            }
            catch
            {
                // Intentional empty catch
            }

            return null;
        }

        public static Sprite LoadSprite(string FilePath)
        {
            Texture2D texture = null;
            if (File.Exists(FilePath))
            {
                byte[] fileData = File.ReadAllBytes(FilePath);
                // The 2x2 size is only a starting size, because LoadImage resizes the texture to
                // the decoded image. A decode failure returns null, and so does a missing file,
                // because texture stays null.
                texture = new Texture2D(2, 2);
                bool success = ImageConversion.LoadImage(texture, fileData);
                if (!success)
                {
                    return null;
                }
            }

            if (texture == null)
            {
                return null;
            }

            // The pivot is the bottom-left corner, at 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, (float)texture.width, (float)texture.height), new Vector2(0, 0), 100.0f);
        }

        private static string KBFileName(int fileIndex)
        {
            // The index is zero-padded to four digits, so 7 becomes pic0007.jpg and 1234 becomes
            // pic1234.jpg.
            return "pic" + fileIndex.ToString("D4") + ".jpg";
        }

        public static int ImageCount()
        {
            return MAX_STIMULI_INDEX;
        }

        /// <summary>
        /// Returns a file path to the asset at the requested index.  If the file at the index
        /// is missing, returns null.  Reasons this may occur include attempting to access an index
        /// less than 1 or greater than MaxIndex, failing to download the module, or any prior corruption
        /// of the files.
        /// </summary>
        public static string FilePathAtIndex(int index)
        {
            string path = KnowledgeBuilderFilePath(index);
            if (File.Exists(path))
            {
                return path;
            }

            return null;
        }

        /// <summary>
        /// Loads - and returns - the knowledge builder image stimuli from disk.
        /// Any file corruption or missing files will result in that element being
        /// given a null value.
        /// </summary>
        private static Sprite[] GetPreparedData()
        {
            // Slot i holds the sprite for index i, and any slot whose file is missing or fails to
            // load stays null.
            Sprite[] preparedStimuli = new Sprite[MAX_STIMULI_INDEX];

            for (int i = 0; i < MAX_STIMULI_INDEX; i++)
            {
                string filePath = KnowledgeBuilderFilePath(i);
                if (File.Exists(filePath))
                {
                    preparedStimuli[i] = LoadSprite(filePath);
                }
            }

            return preparedStimuli;
        }
    }
}
