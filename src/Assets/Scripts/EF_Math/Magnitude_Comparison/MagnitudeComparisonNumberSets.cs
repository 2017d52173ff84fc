/*
 * Holds fixed practice and test lists of whole numbers and of fractions, and turns the chosen list
 * into left/right pairs by position.
 */
using System.Collections.Generic;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonNumberSets
  {
    /// <summary>
    /// MAX is not a set: GetPairs treats every value except Fractions, MAX included, as whole
    /// numbers.
    /// </summary>
    public enum NumberSet
    {
      WholeNumbers,
      Fractions,
      MAX
    }

    /// <summary>
    /// Four practice entries make two pairs, (3, 8) and (6, 2).
    /// </summary>
    private static readonly string[] wholeNumbersPractice = { "3", "8", "6", "2" };
    /// <summary>
    /// Forty entries make twenty test pairs, and no pair in this list has equal numbers.
    /// </summary>
    private static readonly string[] wholeNumbers = { "1", "2", "8", "3", "4", "9", "7", "6", "2", "5",
                                                      "9", "1", "3", "7", "6", "4", "5", "8", "9", "8",
                                                      "1", "6", "7", "2", "3", "4", "8", "5", "2", "9",
                                                      "6", "3", "4", "1", "5", "7", "9", "6", "3", "2" };

    private static readonly string[] fractionsPractice = { "1/2", "1/4", "1/3", "2/3" };
    /// <summary>
    /// Forty entries here as well, giving twenty fraction pairs for a test stage.
    /// </summary>
    private static readonly string[] fractions = { "1/2", "1/3", "2/5", "3/4", "5/6", "2/3", "1/4", "1/8", "3/8", "5/8",
                                                   "7/10", "1/2", "1/5", "1/6", "2/3", "3/5", "4/9", "5/7", "5/8", "3/4",
                                                   "1/3", "3/10", "7/8", "9/10", "2/7", "1/4", "3/5", "4/7", "1/10", "1/9",
                                                   "6/7", "5/6", "2/9", "1/3", "4/5", "3/4", "1/6", "2/11", "9/10", "8/9" };

    /// <summary>
    /// The pairs of a stage, each two consecutive numbers of the set being one pair (left, right).
    /// </summary>
    public static List<MagnitudeComparisonNumberPair> GetPairs(NumberSet numberSet, bool isPractice)
    {
      string[] numbers;
      if (numberSet == NumberSet.Fractions)
      {
        numbers = isPractice ? fractionsPractice : fractions;
      }
      else
      {
        numbers = isPractice ? wholeNumbersPractice : wholeNumbers;
      }

      List<MagnitudeComparisonNumberPair> pairs = new List<MagnitudeComparisonNumberPair>();
      // The i + 1 bound drops a last entry that has no partner, if a list ever has an odd length.
      for (int i = 0; i + 1 < numbers.Length; i += 2)
      {
        pairs.Add(new MagnitudeComparisonNumberPair(numbers[i], numbers[i + 1]));
      }
      return pairs;
    }
  }
}
