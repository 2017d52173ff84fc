/*
 * Builds a flanker trial order by filling a bag with a Left and a Right entry per count for each
 * enabled trial type, then drawing the whole bag. A draw that makes four trials in a row with the
 * same direction, or with the same type when both types are on, discards the list and starts the
 * draw over. It returns once a full pass gets through.
 */
using RALNOFEN.DataStructures.Generic;
using System.Collections.Generic;
using RALNOFEN.Utility;

public static class FlankerSetMaker
{
    public enum TrialType { Congruent, Incongruent, MAX }
    public enum Direction { Left, Right, MAX }

    /// <summary>
    /// Returns 2 × trialsForEachStimType entries per enabled type; for example, both flags on with
    /// 3 gives 12 trials, 6 of each type and 6 of each direction.
    /// </summary>
    public static List<(TrialType type, Direction dir)> ConstructSet(bool usingCongruent, bool usingIncongruent,
        int trialsForEachStimType)
    {
        List<(TrialType type, Direction dir)> constructed = new List<(TrialType type, Direction dir)>();
        var goodSet = false;

        DepletableBag<(TrialType type, Direction dir)> oBag = new DepletableBag<(TrialType type, Direction dir)>();

        if (usingCongruent)
        {
            // we want to use congruent trials
            // adding this many trials in each direction
            for (int i = 0; i < trialsForEachStimType; i++)
            {
                oBag.Add((TrialType.Congruent, Direction.Left));
                oBag.Add((TrialType.Congruent, Direction.Right));
            }
        }

        if (usingIncongruent)
        {
            // we want to use incongruent trials
            // adding this many trials in each direction
            for (int i = 0; i < trialsForEachStimType; i++)
            {
                oBag.Add((TrialType.Incongruent, Direction.Left));
                oBag.Add((TrialType.Incongruent, Direction.Right));
            }
        }
        
        while(goodSet == false)
        {
            goodSet = true;
            // Every retry calls Reset before reading Count, so each pass is sized by the bag as it
            // stands after Reset.
            oBag.Reset();
            var originalBagCount = oBag.Count;

            for(int i = 0; i < originalBagCount; i++)
            {
                // add a random trial to construction array
                constructed.Add(oBag.PopNext());

                // constructed is cleared on each rejection and gains one entry per i, so here it
                // holds i + 1 items. Checks start at i = 3, the first point where a run of four
                // exists.
                if(i >= 3)
                {
                    // With only one type in use, every window of four would match, so this test is
                    // skipped.
                    if(usingCongruent && usingIncongruent)
                    {
                        //check last 4 trialtypes for all being the same
                        if(constructed[i].type == constructed[i-1].type && 
                            constructed[i].type == constructed[i-2].type &&
                            constructed[i].type == constructed[i-3].type)
                        {
                            goodSet = false;
                            constructed.Clear();
                            // break leaves only the for loop; since goodSet is false, the while
                            // loop starts a fresh pass.
                            break;
                        }
                    }

                    if(constructed[i].dir == constructed[i-1].dir &&
                        constructed[i].dir == constructed[i-2].dir &&
                        constructed[i].dir == constructed[i-3].dir)
                    {
                        goodSet = false;
                        constructed.Clear();
                        break;
                    }
                }
            }
        }
        return constructed;
    }
}
