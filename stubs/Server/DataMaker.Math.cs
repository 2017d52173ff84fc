// Part of the stand-in server's data maker: the math/EF group's downloads, the Knowledge Builders question list
// (KBStageInfo.QuestionsJsonURL, read by KBDataLoader/KBDataSource) and its picture archive (KnowledgeBuilderLibrary).
using System.IO;
using System.IO.Compression;
using System.Text;

namespace StandInServer
{
    public static partial class DataMaker
    {
        // The difficulty starts at level 1 and can rise once a round: 15 rounds of 10 questions (the stage's
        // largest settings) may ask 150 questions of one level, or reach level 16.
        private const int KBLevels = 16;
        private const int KBQuestionsPerLevel = 150;
        private const int KBPictures = 3;

        static partial void WriteMath(string root)
        {
            var json = new StringBuilder("[\n");
            for (int level = 1; level <= KBLevels; level++)
            {
                for (int i = 1; i <= KBQuestionsPerLevel; i++)
                {
                    int sum = level + i;
                    // Every third question shows a picture; "" is the reader's 'no picture'.
                    string picture = i % 3 == 0 ? (i / 3 % KBPictures + 1).ToString() : "\"\"";
                    json.Append($"{{\"level\": \"{level}\", \"per level\": {i}, \"topic\": \"Sums\", \"TopicID\": 1, "
                        + $"\"question\": \"What is {level} + {i}?\", \"a\": \"{sum}\", \"b\": \"{sum + 1}\", "
                        + $"\"c\": \"{sum + 2}\", \"d\": \"{sum + 3}\", \"correct\": \"a\", "
                        + $"\"facts\": \"{level} + {i} = {sum}.\", \"picture number\": {picture}}}");
                    json.Append(level == KBLevels && i == KBQuestionsPerLevel ? "\n]\n" : ",\n");
                }
            }
            WriteText(root, "PART/Images/kbquestions.json", json.ToString());

            string pictures = Path.Combine(root, "PART/Images/kbpictures");
            for (int i = 1; i <= KBPictures; i++)
            {
                WritePng(root, $"PART/Images/kbpictures/pic{i:D4}.jpg");
            }
            string archive = Path.Combine(root, "PART/Images/kbpictures.zip");
            File.Delete(archive);
            ZipFile.CreateFromDirectory(pictures, archive);
            Directory.Delete(pictures, true);
        }
    }
}
