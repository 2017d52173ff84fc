/*
 * Static data for the activity: a choice of number set, with bounds and value lists for each.
 * Whole numbers run from 0 to 1000 and fractions from 0 to 1. Each set has three practice values
 * and a trial list of 22. The values are kept as strings so fractions stay as written.
 */
using System.Collections.Generic;

namespace EvvoNexNumberLine
{
    public class NumberLineNumberSets
    {
        public enum NumberSet
        {
            WholeNumbers,
            Fractions,
            MAX
        }

        public static int wholeNumbersMinValue = 0;
        public static int wholeNumbersMaxValue = 1000;

        public static int fractionsMinValue = 0;
        public static int fractionsMaxValue = 1;

        public static List<string> wholeNumbersPractice = new List<string>() { "500", "850", "150" };
        public static List<string> wholeNumbers = new List<string>() {"3", "7", "19", "52", "103", "158", "240", "297", "346",
                                                                      "391", "438", "475", "502", "586", "613", "690", "721", 
                                                                      "760", "835", "874", "907", "962" };

        public static List<string> fractionsPractice = new List<string>() { "1/2", "2/6", "6/8" };
        public static List<string> fractions = new List<string>()     { "1/15", "1/12", "1/10", "1/8", "1/6", "1/5", "2/9", "1/4", 
                                                                   "3/10", "1/3", "3/8", "5/12", "4/9", "3/5", "5/8", "2/3", 
                                                                   "3/4", "4/5", "5/6", "7/8", "10/11", "13/14"};

    }
}
