// Part of the stand-in server's data maker: the auditory modules, as the app's libraries download them
// (PART/Modules/<archive>.zip, unpacked into the module's folder).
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

            // SpatialReleaseLibrary: one archive a talker (Talker0..7, TalkerSP0..7), each holding every CRM sentence
            // as <callsign><color><number>.wav (two digits each: 8 callsigns, 4 colors, 8 numbers).
            foreach (string language in new[] { "", "SP" })
            {
                for (int talker = 0; talker < 8; talker++)
                {
                    WriteCrmTalker(root, $"Talker{language}{talker}", 200 + 20 * talker);
                }
            }

            // PreBuiltNoiseLibrary: TEN.zip holding TEN.wav.
            WriteWavArchive(root, "TEN", "TEN.wav", 0, 1);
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

        /// <summary>A talker's archive of the 256 CRM sentences, each a short tone whose pitch tells its words.</summary>
        private static void WriteCrmTalker(string root, string talker, double baseFrequency)
        {
            string folder = Path.Combine(root, "PART", "Modules", talker);
            for (int callsign = 0; callsign < 8; callsign++)
            {
                for (int color = 0; color < 4; color++)
                {
                    for (int number = 0; number < 8; number++)
                    {
                        WriteWav(folder, $"{callsign:D2}{color:D2}{number:D2}.wav", 0.1,
                            baseFrequency + 40 * callsign + 10 * color + number);
                    }
                }
            }

            string zip = folder + ".zip";
            File.Delete(zip);
            ZipFile.CreateFromDirectory(folder, zip);
            Directory.Delete(folder, true);
        }
    }
}
