/*
 * Manages the ACT stimulus files: it downloads and unpacks the module archive, finds files in the
 * module data directory by name pattern, and loads them as processed audio streams or textures.
 * Word pairs are WAV files. Questions and stories are Ogg files whose per-channel RMS is measured
 * once for the whole directory and cached. Boston images are PNG files in an original and a new
 * series. Public methods take zero-based indices and add one before building file names, and the
 * tables at the end map display names to indices and define play orders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using RALNOFEN.Mathematics;
using NVorbis;
using UnityEngine;
using ACT.Utility;

namespace ACT
{
    public static class ACTLibrary
    {
        private const string BASE_ADDRESS = "https://stimuli.example/PART/Modules";
        /// <summary>
        /// Passed as both arguments of Center whenever an audio stream is prepared.
        /// </summary>
        private const int MONO_SILENT_SAMPLES = 1024;
        /// <summary>
        /// Window length in seconds, multiplied by each stream's sampling rate; at 44100 Hz, 0.02 s
        /// gives 882 samples.
        /// </summary>
        private const float WINDOW_DURATION = 0.02f;

        private static string ActModuleDirectory =>
            DataManagement.PathForDataSubDirectory("Modules", "ACT");
      
        /// <summary>
        /// Each flag checks only the first file of its kind: pair 1 word A, Q1, Story1, and image
        /// 01 of each Boston series.
        /// </summary>
        public static bool IsWordPairAvailable => WordPairFilePath(1,0) != null;
        public static bool IsQuestionAvailable => OggFilePath("Q1") != null;
        public static bool IsStoryAvailable => OggFilePath("Story1") != null;
        public static bool IsBostonImageAvailable => BostonFilePath(1) != null && NewBostonFilePath(1) != null;
        /// <summary>
        /// Requires all four groups, and Boston counts only when both the original and the new
        /// series are present.
        /// </summary>
        public static bool IsAvailable => IsWordPairAvailable && IsQuestionAvailable && IsStoryAvailable && IsBostonImageAvailable;

        #region API

        public class RALNOFENStreamInfo
        {
            public readonly string filename;
            public readonly IBGCStream stream;

            public RALNOFENStreamInfo(string filename, IBGCStream stream)
            {
                this.filename = filename;
                this.stream = stream;
            }
        }

        public static string GetWordPairPath(int pairIndex, int wordIndex)
        {
            // Converts the zero-based pair index to the one-based number in the file name, so pair
            // 0, word 1 looks for "1B-*.wav".
            return WordPairFilePath(pairIndex + 1, wordIndex);
        }

        public static RALNOFENStreamInfo GetWordPairTrack(int pairIndex, int wordIndex)
        {
            return GetWordPairData(pairIndex + 1, wordIndex);
        }

        // Questions and stories are returned RMS standardized
        public static IBGCStream GetQuestionTrack(string questionName)
        {
            // An unknown name is logged by GetQuestionIndex and maps to 0; "Presidents" is also 0,
            // so both load the Ogg file whose name starts with Q1.
            return GetQuestionTrack(GetQuestionIndex(questionName));
        }
        public static IBGCStream GetQuestionTrack(int questionIndex)
        {
            return GetOggData($"Q{questionIndex + 1}");
        }
        public static IBGCStream GetStoryTrack(string storyName)
        {
            return GetStoryTrack(GetStoryIndex(storyName));
        }
        public static IBGCStream GetStoryTrack(int storyIndex)
        {
            return GetOggData($"Story{storyIndex + 1}");
        }

        /// <summary>
        /// Index 0 gives Boston01. A missing or unreadable file gives Texture2D.redTexture, so the
        /// result is never null.
        /// </summary>
        public static Texture2D GetBostonImage(int imageIndex)
        {
            return GetBostonData(imageIndex + 1);
        }
        
        public static Texture2D GetNewBostonImage(int imageIndex)
        {
            return GetNewBostonData(imageIndex + 1);
        }

        public static IEnumerable<string> GetQuestionNames()
        {
            return questionNames.Keys;
        }
        
        /// <summary>
        /// The name lookups below all work the same way: a name not in the table is logged as an
        /// error and 0 is returned, which selects the first entry instead of failing.
        /// </summary>
        public static int GetQuestionIndex(string questionName)
        {
            if (questionNames.TryGetValue(questionName, out var index))
            {
                return index;
            }

            Debug.LogError("Unknown question name: " + questionName);
            return 0;
        }
        
        public static IEnumerable<string> GetStoryNames()
        {
            return storyNames.Keys;
        }
        
        public static int GetStoryIndex(string storyName)
        {
            if (storyNames.TryGetValue(storyName, out var index))
            {
                return index;
            }
            
            Debug.LogError("Unknown story name: " + storyName);
            return 0;
        }

        public static IEnumerable<string> GetWordPairOrderNames()
        {
            return wordPairOrderNames.Keys;
        }
        
        public static int GetWordPairOrderIndex(string wordPairOrderName)
        {
            if (wordPairOrderNames.TryGetValue(wordPairOrderName, out var index))
            {
                return index;
            }

            Debug.LogError("Unknown word pair order name: " + wordPairOrderName);
            return 0;
        }

        /// <summary>
        /// Lazy iterator, so nothing is loaded until it is enumerated, and each step loads both
        /// words of one pair. An index outside the four orders yields nothing, and an entry is null
        /// where a word's file is missing or fails to load.
        /// </summary>
        public static IEnumerable<(RALNOFENStreamInfo, RALNOFENStreamInfo)> GetTrainingWordPairs(int wordPairOrderIndex)
        {
            if (wordPairOrderIndex < 0 || wordPairOrderIndex >= wordPairTrainOrders.Length)
            {
                yield break;
            }

            var order = wordPairTrainOrders[wordPairOrderIndex];
            foreach (var index in order)
            {
                var wordPair0 = GetWordPairTrack(index, 0);
                var wordPair1 = GetWordPairTrack(index, 1);
                yield return (wordPair0, wordPair1);
            }
        }

        /// <summary>
        /// For each pair in the recall order, yields the first word as audio and the second word
        /// only as its file name without extension; a missing second file gives null for that text.
        /// </summary>
        public static IEnumerable<(RALNOFENStreamInfo, string)> GetRecallWords(int wordPairOrderIndex)
        {
            if (wordPairOrderIndex < 0 || wordPairOrderIndex >= wordPairTrainOrders.Length)
            {
                yield break;
            }

            var order = wordPairRecallOrders[wordPairOrderIndex];
            foreach (var index in order)
            {
                var word = GetWordPairTrack(index, 0);
                var words = Path.GetFileNameWithoutExtension(GetWordPairPath(index, 1));
                yield return (word, words);
            }
        }

        public static IEnumerable<string> GetBostonSetNames()
        {
            return bostonSetNames.Keys;
        }

        public static int GetBostonSetIndex(string bostonSetName)
        {
            if (bostonSetNames.TryGetValue(bostonSetName, out var index))
            {
                return index;
            }
            
            Debug.LogError("Unknown Boston set name: " + bostonSetName);
            return 0;
        }

        /// <summary>
        /// Yields one set's images in its listed order, loading each texture only when iteration
        /// reaches it; useNewImages selects the NewBoston series for every image.
        /// </summary>
        public static IEnumerable<Texture2D> GetBostonImages(int bostonSetIndex, bool useNewImages)
        {
            var order = bostonSetOrder[bostonSetIndex];
            foreach (int index in order)
            {
                yield return useNewImages ? GetNewBostonImage(index) : GetBostonImage(index);
            }
        }

        public static async Task Download()
        {
            // The archive is written inside the same directory it is extracted into, so that
            // directory is prepared before the download and the archive is deleted after
            // extraction.
            string archiveName = Path.Combine(ActModuleDirectory, "ACT.zip");
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            // An existing directory with any top-level file is deleted and recreated, so old
            // stimuli cannot mix with the new archive's contents; a directory holding only
            // subfolders is kept as it is.
            if (!Directory.Exists(ActModuleDirectory))
            {
                Directory.CreateDirectory(ActModuleDirectory);
            }
            else if (Directory.GetFiles(ActModuleDirectory).Length > 0)
            {
                Directory.Delete(ActModuleDirectory, true);
                Directory.CreateDirectory(ActModuleDirectory);
            }

            Uri address = new Uri(BASE_ADDRESS + "/ACT.zip");
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(address)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (FileStream fileStream = new FileStream(archiveName, FileMode.CreateNew))
                            await response.Content.CopyToAsync(fileStream);
                    }
                    else
                    {
                        throw new WebException($"Failed to retrieve ACT resource: {response}");
                    }
                }

                if (!File.Exists(archiveName))
                {
                    throw new FileNotFoundException("Downloaded ACT archive appears to not exist.");
                }

                // Zip.DecompressFile reports failure by returning false, which is turned into an
                // exception so the cleanup below runs.
                if (!Zip.DecompressFile(archiveName, ActModuleDirectory))
                {
                    throw new Exception("Unable to unarchive asset: " + archiveName);
                }

                File.Delete(archiveName);
            }
            catch (Exception e)
            {
                // Any failure, including a non-success HTTP status, removes the archive and the
                // whole module directory, so IsAvailable reports false afterward. Cleanup errors
                // are only logged, and the original exception is rethrown wrapped.
                if (File.Exists(archiveName))
                {
                    try { File.Delete(archiveName); } catch (Exception ex) { Debug.LogException(ex); }
                }
                if (Directory.Exists(ActModuleDirectory))
                {
                    try { Directory.Delete(ActModuleDirectory, true); } catch (Exception ex) { Debug.LogException(ex); }
                }

                throw new Exception("Failed to acquire ACT stimuli", e);
            }
        }

        #endregion

        #region Word Pairs

        private static string WordPairFilePath(int pairIndex, int wordIndex)
        {
            try
            {
                // The pair number is followed by 'A' for word 0 or 'B' for word 1, so pair 3, word
                // 1 gives "3B-*.wav". The first match is used, and any exception, such as a
                // missing directory, yields null.
                string searchPattern = $"{pairIndex}{(char)('A' + wordIndex)}-*.wav";
                return Directory.EnumerateFiles(ActModuleDirectory, searchPattern).FirstOrDefault();
            }
            catch
            {
                // Ignored
            }

            return null;
        }

        private static RALNOFENStreamInfo GetWordPairData(int pairIndex, int wordIndex)
        {
            string filename = WordPairFilePath(pairIndex, wordIndex);
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            if (!filename.LoadRALNOFENStream(out IBGCStream stream))
            {
                return null;
            }

            // Standardizes RMS, applies a Blackman-Harris window 20 ms long in samples, calls
            // Center with 1024 for both arguments, then normalizes the result.
            IBGCStream windowed = stream.StandardizeRMS().Window(Function.BlackmanHarris, (int)(WINDOW_DURATION * stream.SamplingRate)).Center( MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
            IBGCStream normalized = windowed.Normalize();

            return new RALNOFENStreamInfo(Path.GetFileNameWithoutExtension(filename), normalized);
        }
        #endregion

        #region Ogg

        /// <summary>
        /// Per-channel RMS values keyed by the full path from Directory.EnumerateFiles, the same
        /// path form that OggFilePath returns later.
        /// </summary>
        private static readonly Dictionary<string, double[]> rmsLookup = new Dictionary<string, double[]>();

        /// <summary>
        /// Decodes every Ogg file in the module directory once. A file that fails to decode is
        /// logged and left out, so a later lookup for it gives null RMS.
        /// </summary>
        private static void FillRMSLookup()
        {
            const int bufferLength = 16384;
            float[] buffer = new float[bufferLength];

            foreach (var filename in Directory.EnumerateFiles(ActModuleDirectory, "*.ogg"))
            {
                try
                {
                    using (var vorbisReader = new VorbisReader(File.OpenRead(filename), true))
                    {
                        int channels = vorbisReader.Channels;
                        var squaredAccumulators = new StatsAccumulator[channels];
                        for (int i = 0; i < channels; i++)
                        {
                            squaredAccumulators[i] = new StatsAccumulator();
                        }

                        int sampleCount;
                        while ((sampleCount = vorbisReader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                        {
                            // Samples arrive interleaved by channel, so each pass takes one frame:
                            // with 2 channels, buffer[0] goes to channel 0 and buffer[1] to
                            // channel 1, then j advances by 2.
                            for (int j = 0; j < sampleCount;)
                            {
                                for (int i = 0; i < channels; i++)
                                {
                                    float f = buffer[j + i];
                                    squaredAccumulators[i].Append(f * f);
                                }
                                j += channels;
                            }
                        }

                        // RMS is the square root of the mean of the squared samples; samples 0.5
                        // and -0.5 give a mean of 0.25 and an RMS of 0.5.
                        rmsLookup[filename] = squaredAccumulators.Select(x => Math.Sqrt(x.Mean)).ToArray();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error calculating RMS for ogg file: {e}");
                }
            }
        }

        private static string OggFilePath(string filePrefix)
        {
            // Prefix match, so "Q1" matches any Ogg file whose name starts with Q1, and the first
            // one enumerated is used.
            return Directory.EnumerateFiles(ActModuleDirectory, filePrefix + "*.ogg").FirstOrDefault();
        }

        private static IBGCStream GetOggData(string filePrefix)
        {
            // The lock stops concurrent first calls from filling the cache at the same time. If
            // the directory has no readable Ogg files, the cache stays empty and the scan repeats
            // on every call.
            lock (rmsLookup)
            {
                if (rmsLookup.Count == 0)
                {
                    FillRMSLookup();
                }
            }

            try
            {
                string filename = OggFilePath(filePrefix);
                if (filename == null)
                {
                    throw new FileNotFoundException("Ogg file does not exist with prefix: " + filePrefix);
                }

                // A path with no cached entry leaves rms null, and that null is passed to the
                // stream as it is.
                rmsLookup.TryGetValue(filename, out var rms);
                var stream = new OggRALNOFENStream(File.OpenRead(filename), rms, true);
                IBGCStream windowed = stream.StandardizeRMS().Window(Function.BlackmanHarris, (int)(WINDOW_DURATION * stream.SamplingRate)).Center( MONO_SILENT_SAMPLES,MONO_SILENT_SAMPLES);
                IBGCStream normalized = windowed.Normalize();
                return normalized;
            }
            catch (Exception e)
            {
                Debug.LogError($"Error getting Ogg data: {e}");
            }

            return null;
        }
        #endregion

        #region Boston

        private static string BostonFilePath(int imageIndex) {
            // Two-digit format, so index 1 searches for "Boston01-*.png" and index 23 for
            // "Boston23-*.png".
            return Directory.EnumerateFiles(ActModuleDirectory, $"Boston{imageIndex:00}-*.png").FirstOrDefault();
        }

        private static Texture2D GetBostonData(int imageIndex)
        {
            try
            {
                var filename = BostonFilePath(imageIndex);
                if (filename == null) {
                	throw new FileNotFoundException($"Boston image file does not exist: \"Boston{imageIndex}-*.png\"");
                }

				var rawData = File.ReadAllBytes(filename);
				// The 4x4 size is only a starting value, because LoadImage replaces the texture's
				// size and contents. Passing true marks the texture non-readable afterward.
				var texture = new Texture2D(4, 4);
                if (!texture.LoadImage(rawData, true))
                {
                    throw new InvalidDataException("LoadImage failed for file: " + filename);
                }
                texture.name = Path.GetFileNameWithoutExtension(filename);
                return texture;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error getting Boston texture data (index {imageIndex}): {ex}");
            }

            // Failures return Unity's built-in red texture instead of null, so iteration over a
            // set keeps going.
            return Texture2D.redTexture;
        }

        private static string NewBostonFilePath(int imageIndex)
        {
            // Same lookup and loading as the original series but with the NewBoston prefix, so
            // index 1 searches for "NewBoston01-*.png".
            return Directory.EnumerateFiles(ActModuleDirectory, $"NewBoston{imageIndex:00}-*.png").FirstOrDefault();
        }

        private static Texture2D GetNewBostonData(int imageIndex)
        {
            try
            {
                var filename = NewBostonFilePath(imageIndex);
                if (filename == null)
                {
                    throw new FileNotFoundException($"Boston image file does not exist: \"NewBoston{imageIndex}-*.png\"");
                }

                var rawData = File.ReadAllBytes(filename);
                var texture = new Texture2D(4, 4);
                if (!texture.LoadImage(rawData, true))
                {
                    throw new InvalidDataException("LoadImage failed for file: " + filename);
                }

                texture.name = Path.GetFileNameWithoutExtension(filename);
                return texture;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error getting New Boston texture data (index {imageIndex}): {ex}");
            }

            return Texture2D.redTexture;

        }
        #endregion
        #region Data
        /// <summary>
        /// Display names mapped to zero-based question indices; index n loads the Ogg file whose
        /// name starts with Q(n+1).
        /// </summary>
        private static readonly Dictionary<string, int> questionNames = new Dictionary<string, int>
        {
            { "Presidents", 0 },
            { "Panama", 1 },
            { "Labor Day", 2 },
            { "King", 3 },
            { "Clothes", 4 },
            { "Envelope", 5 },
            { "Borrow", 6 },
            { "Movies", 7 },
        };

        private static readonly Dictionary<string, int> storyNames = new Dictionary<string, int>
        {
            { "Anna Thompson", 0 },
            { "Robert Miller", 1 },
        };
        
        /// <summary>
        /// Names for the four word-pair orders; each index selects the same row in both
        /// wordPairTrainOrders and wordPairRecallOrders.
        /// </summary>
        private static readonly Dictionary<string, int> wordPairOrderNames = new Dictionary<string, int>
        {
            { "Set 1", 0 },
            { "Set 2", 1 },
            { "Set 3", 2 },
            { "Recall Delayed", 3 },
        };

        /// <summary>
        /// Each row lists the zero-based pairs 0 to 7 exactly once, giving the order in which the
        /// pairs are trained.
        /// </summary>
        private static readonly int[][] wordPairTrainOrders = new[]
        {
            // 1st order: train sequence
            new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
            // 2nd order
            new[] { 4, 7, 5, 6, 3, 0, 2, 1 },
            // 3rd order
            new[] { 1, 2, 3, 4, 7, 6, 5, 0 },
            // 4th sequence
            new[] { 4, 0, 3, 7, 1, 2, 5, 6 },
        };
        /// <summary>
        /// Recall order for the matching row. Each row is also a permutation of 0 to 7, and the
        /// fourth row equals the fourth training order.
        /// </summary>
        private static readonly int[][] wordPairRecallOrders = new[]
        {
            // 1st order
            new[] { 6, 5, 4, 1, 7, 0, 3, 2 },
            // 2nd order
            new[] { 7, 1, 0, 3, 4, 2, 6, 5 },
            // 3rd order
            new[] { 5, 6, 1, 0, 2, 3, 4, 7 },
            // 4th sequence
            new[] { 4, 0, 3, 7, 1, 2, 5, 6 },
        };

        /// <summary>
        /// Names shown in the Boston stage's Image Set dropdown, each mapped to a row of
        /// bostonSetOrder.
        /// </summary>
        private static readonly Dictionary<string, int> bostonSetNames = new Dictionary<string, int>
        {
            { "ADPR", 0 },
            { "CERAD", 1 },
            { "R21", 2 },
            { "All", 3 },
        };

        /// <summary>
        /// Zero-based image indices, shifted by one in file names. ADPR holds 10 images and CERAD
        /// 15. R21 holds all 23 except indices 4 and 7 (files 05 and 08), so 21, and All holds 23.
        /// </summary>
        private static readonly int[][] bostonSetOrder = new[]
        {
            // ADPR
            new[] {4, 7, 11, 12, 13, 17, 19, 20, 21, 22},
            // CERAD
            new[] {0, 1, 2, 3, 5, 6, 8, 9, 10, 12, 14, 15, 16, 18, 21},
            // R21
            Enumerable.Range(0, 23).Where(i => i != 4 && i != 7).ToArray(),
            // All
            Enumerable.Range(0, 23).ToArray(),
        };
        #endregion
    }
}
