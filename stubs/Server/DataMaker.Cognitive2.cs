// Part of the stand-in server's data maker: the cognitive downloads of ER40 (Stimuli.ER40.ER40Library) and
// letter-number span / n-back audio letters (Stimuli.LetterNumber.LetterNumberLibrary), both zip modules under
// PART/Modules that the libraries unpack into their module folders.
using System.IO;
using System.IO.Compression;

namespace StandInServer
{
    public static partial class DataMaker
    {
        private const int ER40FacesPerEmotion = 8;

        static partial void WriteCognitive2(string root)
        {
            string er40 = Path.Combine("PART", "Modules", "ER40Stimuli");
            foreach (string emotion in new[] { "Happy", "Sad", "Angry", "Fearful", "Neutral" })
            {
                for (int i = 1; i <= ER40FacesPerEmotion; i++)
                {
                    WritePng(root, Path.Combine(er40, emotion, $"{emotion} {i}.png"));
                }
            }
            ZipFolder(root, er40);

            string letterNumber = Path.Combine("PART", "Modules", "LetterNumberAudio");
            foreach (string voice in new[] { "Male_Audio", "Female_Audio" })
            {
                for (char c = '1'; c <= '9'; c++)
                {
                    WriteWav(root, Path.Combine(letterNumber, voice, $"{c}.wav"), 0.4, 220 + 20 * (c - '0'));
                }
                for (char c = 'A'; c <= 'Z'; c++)
                {
                    WriteWav(root, Path.Combine(letterNumber, voice, $"{c}.wav"), 0.4, 440 + 20 * (c - 'A'));
                }
            }
            ZipFolder(root, letterNumber);
        }

        /// <summary>Replaces the folder written under root by a zip of its contents, named after it.</summary>
        private static void ZipFolder(string root, string relative)
        {
            string folder = Path.Combine(root, relative);
            string archive = folder + ".zip";
            File.Delete(archive);
            ZipFile.CreateFromDirectory(folder, archive);
            Directory.Delete(folder, true);
        }
    }
}
