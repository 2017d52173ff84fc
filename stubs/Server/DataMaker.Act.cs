// Part of the stand-in server's data maker: the ACT group's downloads. The AVDAT digit recordings (AVDAT_Library:
// Modules/AVDAT.zip and AVDAT_SP.zip holding Digit_NN.wav), the ACT module (ACT_Library: Modules/ACT.zip holding the
// word pairs {pair}{A|B}-word.wav, the questions Q1-Q8 and stories Story1-2 as .ogg, Boston##/NewBoston##-*.png) and
// the multiple-choice word list (WordListMultipleChoiceStageInfo: Images/ShipleyWords.json).
using System.IO;
using System.IO.Compression;
using RALNOFEN.Audio;

namespace StandInServer
{
    public static partial class DataMaker
    {
        private static readonly string[] wordPairs =
        {
            "Apple", "Table", "River", "Candle", "Garden", "Window", "Pencil", "Mirror",
            "Blanket", "Ladder", "Basket", "Hammer", "Bottle", "Feather", "Button", "Carpet",
        };

        static partial void WriteAct(string root)
        {
            foreach (var (archive, frequency) in new[] { ("AVDAT", 500.0), ("AVDAT_SP", 600.0) })
            {
                string staging = Path.Combine("PART", "Modules", archive);
                for (int digit = 1; digit <= 9; digit++)
                {
                    WriteWav(root, Path.Combine(staging, $"Digit_{digit:D2}.wav"), 0.4, frequency + 50 * digit);
                }
                Zip(root, staging);
            }

            string act = Path.Combine("PART", "Modules", "ACT");
            for (int pair = 1; pair <= 8; pair++)
            {
                WriteWav(root, Path.Combine(act, $"{pair}A-{wordPairs[2 * pair - 2]}.wav"), 0.5, 400 + 20 * pair);
                WriteWav(root, Path.Combine(act, $"{pair}B-{wordPairs[2 * pair - 1]}.wav"), 0.5, 700 + 20 * pair);
            }
            for (int question = 1; question <= 8; question++)
            {
                WriteOgg(root, Path.Combine(act, $"Q{question}-Question.ogg"), 1.0, 300 + 25 * question);
            }
            WriteOgg(root, Path.Combine(act, "Story1-AnnaThompson.ogg"), 2.0, 350);
            WriteOgg(root, Path.Combine(act, "Story2-RobertMiller.ogg"), 2.0, 450);
            for (int image = 1; image <= 23; image++)
            {
                WritePng(root, Path.Combine(act, $"Boston{image:00}-Picture.png"));
                WritePng(root, Path.Combine(act, $"NewBoston{image:00}-Picture.png"));
            }
            Zip(root, act);

            WriteText(root, Path.Combine("PART", "Images", "ShipleyWords.json"),
                "{\"words\":[" +
                "{\"prompt\":\"TALK\",\"correct\":\"speak\",\"choices\":[\"draw\",\"eat\",\"speak\",\"sleep\"]}," +
                "{\"prompt\":\"LARGE\",\"correct\":\"big\",\"choices\":[\"big\",\"red\",\"silent\",\"wet\"]}," +
                "{\"prompt\":\"BEGIN\",\"correct\":\"start\",\"choices\":[\"pretend\",\"start\",\"rest\",\"fold\"]}" +
                "]}");
        }

        /// <summary>A mono Ogg Vorbis tone, encoded as the app encodes its recordings.</summary>
        private static void WriteOgg(string root, string relative, double seconds, double frequency)
        {
            const int sampleRate = 22050;
            var samples = new float[(int)(seconds * sampleRate)];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(0.25 * System.Math.Sin(2 * System.Math.PI * frequency * i / sampleRate));
            }
            using (var stream = new MemoryStream())
            {
                using (var compressor = new OggCompressor(stream, 1, sampleRate, 0.5f))
                {
                    compressor.CompressSamples(samples);
                }
                WriteFile(root, relative, stream.ToArray());
            }
        }

        /// <summary>Packs a written folder into the .zip beside it that a library downloads, and drops the folder.</summary>
        private static void Zip(string root, string relative)
        {
            string folder = Path.Combine(root, relative);
            string archive = folder + ".zip";
            File.Delete(archive);
            ZipFile.CreateFromDirectory(folder, archive);
            Directory.Delete(folder, true);
        }
    }
}
