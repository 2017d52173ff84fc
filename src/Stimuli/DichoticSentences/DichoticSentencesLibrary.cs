/*
 * Downloads a language's sentence archive over HTTP, unpacks it into that language's folder under
 * the shared module directory, and loads the unpacked wave files on request. The download first
 * wipes any earlier archive and folder. If any step fails, it removes both again and rethrows, so
 * a partial unpack is not left looking installed unless that cleanup itself fails, which is only
 * logged. Availability is judged from the first sentence file alone.
 */
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Stimuli.DichoticSentences
{
    /// <summary>
    /// The recorded sentences of the dichotic sentences task, one module per language: downloaded as an archive
    /// (DichoticSentences.zip, DichoticSentences_SP.zip) and unpacked into Modules/DichoticSentences/EN or SP as
    /// Sentence_01.wav ... Sentence_06.wav.
    /// </summary>
    public static class DichoticSentencesLibrary
    {
        /// <summary>The recorded sentences of a language, as the task's response buttons list them.</summary>
        public const int SentenceCount = 6;

        private const string BASE_ADDRESS = "https://downloads.example/PART/Modules";
        /// <summary>
        /// Resolved on first use and then cached for the life of the process; null only means not
        /// yet resolved.
        /// </summary>
        private static string _sentencesModuleDirectory = null;
        private static string SentencesModuleDirectory =>
            _sentencesModuleDirectory ??= DataManagement.PathForDataSubDirectory("Modules", "DichoticSentences");

        /// <summary>
        /// Any language other than Spanish falls back to the EN folder.
        /// </summary>
        private static string LanguageDirectory(SentenceLanguage language) => language == SentenceLanguage.Spanish ? "SP" : "EN";
        /// <summary>
        /// Any language other than Spanish falls back to the unsuffixed archive name.
        /// </summary>
        private static string ArchiveName(SentenceLanguage language) => language == SentenceLanguage.Spanish ? "DichoticSentences_SP" : "DichoticSentences";
        /// <summary>
        /// Sentences are counted from 0 but files from 1, padded to two digits: sentence 0 gives
        /// Sentence_01.wav and sentence 5 gives Sentence_06.wav.
        /// </summary>
        private static string SentenceFilePath(SentenceLanguage language, int sentence) =>
            Path.Combine(SentencesModuleDirectory, LanguageDirectory(language), $"Sentence_{sentence + 1:D2}.wav");

        public static async Task DownloadDichoticSentences(SentenceLanguage language)
        {
            string archiveName = ArchiveName(language);
            string localArchiveName = Path.Combine(SentencesModuleDirectory, archiveName + ".zip");
            string localLanguageDirectory = Path.Combine(SentencesModuleDirectory, LanguageDirectory(language));

            // The stale archive must go, because the FileStream below opens with
            // FileMode.CreateNew, which throws if the file already exists.
            if (File.Exists(localArchiveName))
            {
                File.Delete(localArchiveName);
            }
            // A recursive delete ensures that no files from an earlier unpack stay mixed in with
            // the new ones.
            if (Directory.Exists(localLanguageDirectory))
            {
                Directory.Delete(localLanguageDirectory, true);
            }
            Directory.CreateDirectory(localLanguageDirectory);

            Uri resource = new Uri($"{BASE_ADDRESS}/{archiveName}.zip");

            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(RALNOFEN.Web.Web.Resolve(resource)))
                {
                    // Throwing here sends a failed request through the same cleanup as any other
                    // error.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
                    }
                    using (FileStream fileStream = new FileStream(localArchiveName, FileMode.CreateNew))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                // DecompressFile reports failure by returning false, so that result is turned into
                // an exception to trigger the cleanup.
                if (!Zip.DecompressFile(localArchiveName, localLanguageDirectory))
                {
                    throw new Exception($"Unable to unarchive asset: {localArchiveName}");
                }
                // After a successful unpack, only the language folder of wave files remains.
                File.Delete(localArchiveName);
            }
            catch (Exception e)
            {
                // The nested try keeps a failing delete from replacing the original error; the
                // delete failure is only logged.
                try
                {
                    if (File.Exists(localArchiveName))
                    {
                        File.Delete(localArchiveName);
                    }
                    if (Directory.Exists(localLanguageDirectory))
                    {
                        Directory.Delete(localLanguageDirectory, true);
                    }
                }
                catch (Exception delete_exception)
                {
                    UnityEngine.Debug.LogException(delete_exception);
                }
                // The original error is kept as InnerException.
                throw new Exception("Failed to acquire DichoticSentences stimuli", e);
            }
        }

        /// <summary>A recorded sentence (counted from 0), mono.</summary>
        public static RALNOFEN.Audio.IBGCStream GetSentenceClip(SentenceLanguage language, int sentence)
        {
            // A failed load becomes a FileNotFoundException that names the expected path.
            if (!RALNOFEN.Audio.WaveEncoding.LoadRALNOFENStream(SentenceFilePath(language, sentence), out RALNOFEN.Audio.IBGCStream clip))
            {
                throw new FileNotFoundException("Dichotic sentence missing", SentenceFilePath(language, sentence));
            }
            return clip;
        }

        public static bool GetDichoticSentencesAvailable(SentenceLanguage language)
        {
            // Only the first sentence is checked, so a folder holding Sentence_01.wav but missing
            // later files still counts as available.
            return File.Exists(SentenceFilePath(language, 0));
        }
    }
}
