/*
 * Parses a comma-separated list of trial lengths, each a whole number from 2 to 10, into a static
 * list shared by every instance.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Custom Trial Lengths Algorithm", "CustomTrialLengthsAlgorithm")]
    [StringFieldDisplay("CustomLengthTrials", "Custom Length Trials", "2, 3, 4, 5, 6, 7, 8, 9, 10")]
    public class CorsiBlocksCustomTrialLength : CommonPropertyGroup, ICorsiBlocksAlgorithm
    {
        public static List<int> CustomLengthTrialList = new();

        [DisplayInputField("CustomLengthTrials")] public string CustomLengthTrials { get; set; }

        public bool IsOnlyNumbersAndCommas()
        {
            // The list is cleared first, so a failed parse leaves only the entries read before the
            // failure: "2, 3, 11" leaves [2, 3] and returns false.
            CustomLengthTrialList.Clear();

            if (string.IsNullOrWhiteSpace(CustomLengthTrials))
                return false;

            var arr = CustomLengthTrials.Split(',').Select(x => x.Trim()).ToArray();
            for (int i = 0; i < arr.Length; i++)
            {
                string s = arr[i];
                // Empty tokens, such as from "2,,3" or a trailing comma, fail here, as does any
                // sign or other non-digit character. Duplicates such as "3, 3" are accepted.
                if (s.Length > 0 && !s.Any(c => c is < '0' or > '9'))
                {
                    // TryParse also rejects digit strings too long for an int.
                    if (!int.TryParse(s, out int num) || num is < 2 or > 10)
                    {
                        return false;
                    }

                    CustomLengthTrialList.Add(num);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
