// Part of the stand-in server's data maker: the auditory modules, as the app's libraries download them
// (PART/Modules/<archive>.zip, unpacked into the module's language folder).
using System.IO;
using System.IO.Compression;

namespace StandInServer
{
    public static partial class DataMaker
    {
        static partial void WriteAuditory(string root)
        {
            // DigitSequenceLibrary: Digit_NN.wav
            foreach (string archive in new[] { "Digits", "Digits_SP" })
            {
                WriteWavArchive(root, archive, "Digit_{0:D2}.wav", 0, 10);
            }

            // DichoticSentencesLibrary: Sentence_01.wav ... Sentence_06.wav
            foreach (string archive in new[] { "DichoticSentences", "DichoticSentences_SP" })
            {
                WriteWavArchive(root, archive, "Sentence_{0:D2}.wav", 1, 6);
            }
        }

        /// <summary>PART/Modules/archive.zip holding short tones named by the pattern, numbered first..first+count-1.</summary>
        private static void WriteWavArchive(string root, string archive, string pattern, int first, int count)
        {
            string folder = Path.Combine(root, "PART", "Modules", archive);
            for (int i = first; i < first + count; i++)
            {
                WriteWav(folder, string.Format(pattern, i), 0.3, 300 + 50 * i);
            }

            string zip = folder + ".zip";
            File.Delete(zip);
            ZipFile.CreateFromDirectory(folder, zip);
            Directory.Delete(folder, true);
        }
    }
}
