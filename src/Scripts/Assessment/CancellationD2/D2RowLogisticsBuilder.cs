/*
 * Lazily lists every distinct ordering of the given numbers of targets (true) and non-targets
 * (false) and keeps only those with no three targets in a row. For 3 targets and 1 non-target,
 * TTTF, TTFT, TFTT and FTTT reduce to TTFT and TFTT.
 */
using System.Collections.Generic;
using UnityEngine;

public class D2RowLogisticsBuilder : MonoBehaviour {

    public static IEnumerable<bool [ ]> rowLogisticsBuilder (int targets, int nonTargets) {
        return FilterTriplets(GetAllPermutations(targets, nonTargets));

    }

    private static IEnumerable<bool [ ]> FilterTriplets(IEnumerable<bool [ ]> completeSequence) {
        foreach (var trialList in completeSequence) {
            // errorFound stays true until a run of three trues is seen, so true here means the
            // array is kept; arrays shorter than three always pass.
            var errorFound = true;
            for (var i = 0; i < trialList.Length - 2; i++) {
                if (trialList [ i ] && trialList [ i + 1 ] && trialList [ i + 2 ]) {
                    errorFound = false;
                    break;
                }
            }

            if (errorFound) {
                yield return trialList;
            }
        }
    }

    private static IEnumerable<bool [ ]> GetAllPermutations (int targets, int nonTargets) {
        var trialList = new List<bool>(targets + nonTargets);

        foreach (var array in RecursiveGetAllPermutations(trialList, targets, nonTargets)) {
            yield return array;
        }
    }

    private static IEnumerable<bool [ ]> RecursiveGetAllPermutations(List<bool> trialList, int targets, int nonTargets) {
        if (targets == 0 && nonTargets == 0) {
            // ToArray copies the one shared list, which the calls below restore by removing what
            // they add; with 0 and 0 as input a single empty array is yielded.
            yield return trialList.ToArray();
        }

        if (targets > 0) {
            trialList.Add(true);
            foreach (var array in RecursiveGetAllPermutations(trialList, targets - 1, nonTargets)) {
                yield return array;
            }
            trialList.RemoveAt(trialList.Count - 1);
        }

        if (nonTargets > 0) {
            trialList.Add(false);

            foreach (var array in RecursiveGetAllPermutations(trialList, targets, nonTargets - 1)) {
                yield return array;
            }
            trialList.RemoveAt(trialList.Count - 1);
        }

    }
}
