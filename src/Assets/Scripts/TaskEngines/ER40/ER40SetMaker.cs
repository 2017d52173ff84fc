/*
 * Builds a trial order from a DepletableBag holding the same number of copies of each of five
 * emotions, and redraws the whole order whenever four identical emotions fall in a row.
 */
using System.Collections.Generic;
using RALNOFEN.DataStructures.Generic;

public static class ER40SetMaker
{
    /// <summary>
    /// Each attempt draws bag.Count entries after Reset, so for 2, the ten emotions added go into
    /// the set; 0 adds nothing and one pass returns an empty list.
    /// </summary>
    public static List<Emotion> ConstructSet(int trialsForEachStimType)
    {
        List<Emotion> bigOlSet = new List<Emotion>();
        bool badSet = false;

        DepletableBag<Emotion> bag = new DepletableBag<Emotion>();
        // Create the bag.
        for (int i = 0; i < trialsForEachStimType; ++i)
        {
            bag.Add(Emotion.Happy);
            bag.Add(Emotion.Sad);
            bag.Add(Emotion.Angry);
            bag.Add(Emotion.Fearful);
            bag.Add(Emotion.Neutral);
        }

        while (!badSet)
        {
            badSet = true;
            bag.Reset();
            var bagCount = bag.Count;
            for (int i = 0; i < bagCount; ++i)
            {
                bigOlSet.Add(bag.PopNext());

                // Check the last four to determine if we're in a bad condition.
                if (i >= 3)
                {
                    // The check runs as each entry is added, so an attempt stops at its first run
                    // of four and starts again from Reset.
                    if (bigOlSet[i] == bigOlSet[i-1] &&
                            bigOlSet[i] == bigOlSet[i-2] &&
                            bigOlSet[i] == bigOlSet[i-3])
                    {
                        // Reconstruct the set.
                        badSet = false;
                        bigOlSet.Clear();
                        break;
                    }
                }
            }
        }

        return (bigOlSet);
    }
    #region types
    public enum Emotion{ Happy, Sad, Angry, Fearful, Neutral, MAX}
    #endregion
}
