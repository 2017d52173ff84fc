using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Extensions;
using RALNOFEN.Mathematics;

namespace ACT.WordList
{
    /// <summary>
    /// The fixed word lists of the word list task (the CERAD ten-word list, its three trial orders, and the
    /// twenty-word recognition list of the ten words and ten distractors).
    /// </summary>
    public static class WordListPicker
    {
        private const int RecognitionGroupSize = 5;

        private static readonly string[][] trialWordLists =
        {
            new[] { "Butter", "Arm", "Shore", "Letter", "Queen", "Cabin", "Pole", "Ticket", "Grass", "Engine" },
            new[] { "Ticket", "Cabin", "Butter", "Shore", "Engine", "Arm", "Queen", "Letter", "Pole", "Grass" },
            new[] { "Queen", "Grass", "Arm", "Cabin", "Pole", "Shore", "Butter", "Engine", "Ticket", "Letter" },
        };

        // The standard order; its groups are the consecutive runs of RecognitionGroupSize words.
        private static readonly string[] recognitionWordList =
        {
            "Church", "Coffee", "Butter", "Dollar", "Arm",
            "Shore", "Five", "Letter", "Hotel", "Mountain",
            "Queen", "Cabin", "Slipper", "Pole", "Village",
            "String", "Ticket", "Tropics", "Grass", "Engine",
        };

        private static readonly HashSet<string> fixedWords =
            new HashSet<string>(trialWordLists[0], StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The words to show for a word order; <see cref="WordOrderType.Random"/> shuffles the ten words anew each call.
        /// A custom order comes from the stage itself.
        /// </summary>
        public static IEnumerable<string> GetWordList(WordOrderType wordOrderType)
        {
            switch (wordOrderType)
            {
                case WordOrderType.Trial1:
                    return trialWordLists[0].ToList();
                case WordOrderType.Trial2:
                    return trialWordLists[1].ToList();
                case WordOrderType.Trial3:
                    return trialWordLists[2].ToList();
                case WordOrderType.Random:
                    var words = trialWordLists[0].ToList();
                    words.Shuffle(new Random(CustomRandom.Next()));
                    return words;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wordOrderType), wordOrderType,
                        "The word list picker holds no list for this word order.");
            }
        }

        /// <summary>
        /// The words to ask about in recognition, the ten shown words mixed with ten distractors, in the order asked.
        /// </summary>
        public static IEnumerable<string> GetRecognitionWordList(RecognitionWordOrderType wordOrderType)
        {
            var randomizer = new Random(CustomRandom.Next());
            var groups = new List<List<string>>();
            for (int i = 0; i < recognitionWordList.Length; i += RecognitionGroupSize)
            {
                groups.Add(recognitionWordList.Skip(i).Take(RecognitionGroupSize).ToList());
            }

            switch (wordOrderType)
            {
                case RecognitionWordOrderType.Standard:
                    break;
                case RecognitionWordOrderType.RandomWithinGroups:
                    ShuffleEach(groups, randomizer);
                    break;
                case RecognitionWordOrderType.RandomGroupOrder:
                    groups.Shuffle(randomizer);
                    break;
                case RecognitionWordOrderType.RandomGroupOrderAndWithinGroups:
                    ShuffleEach(groups, randomizer);
                    groups.Shuffle(randomizer);
                    break;
                case RecognitionWordOrderType.RandomFull:
                    var words = recognitionWordList.ToList();
                    words.Shuffle(randomizer);
                    return words;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wordOrderType), wordOrderType,
                        "The word list picker holds no list for this word order.");
            }

            return groups.SelectMany(group => group).ToList();
        }

        /// <summary>
        /// True when the word is one of the ten words shown (the right answer in recognition is then "yes").
        /// </summary>
        public static bool IsFixedWord(string word)
        {
            return word != null && fixedWords.Contains(word.Trim());
        }

        private static void ShuffleEach(List<List<string>> groups, Random randomizer)
        {
            foreach (var group in groups)
            {
                group.Shuffle(randomizer);
            }
        }
    }
}
