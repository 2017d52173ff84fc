/*
 * Maps the Callsign, SelectionColor, SelectionNumber, Talker and TalkerLanguage enums to display
 * text, two-digit file codes, asset names and integers, and draws random enum values. Each of the
 * first four enums uses its MAX member as a "none" sentinel. Their string mappers turn MAX into
 * "None" or an empty string. The random draws treat MAX as "no exclusion", and GetRandomElement
 * returns MAX for an empty list. Any value without a case logs an error and falls back to an empty
 * string. The clip library joins the ToFilename codes and the ToAssetName names into clip paths,
 * so those strings have to match the files on disk.
 */
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    public static class SpatialReleaseEnumExtensions
    {
        // Callsign -------------------------------------------
        public static string ToCleanString(this Callsign callsign, TalkerLanguage language = TalkerLanguage.English)
        {
            // Any language other than Spanish gets the English name. MAX yields "None" in both
            // languages.
            switch (callsign)
            {
                case Callsign.Charlie:
                    return language == TalkerLanguage.Spanish ? "Carlos" : "Charlie";
                case Callsign.Ringo:
                    return language == TalkerLanguage.Spanish ? "Bravo" : "Ringo";
                case Callsign.Laker:
                    return language == TalkerLanguage.Spanish ? "Delta" : "Laker";
                case Callsign.Hopper:
                    return language == TalkerLanguage.Spanish ? "Lima" : "Hopper";
                case Callsign.Arrow:
                    return language == TalkerLanguage.Spanish ? "Flecha" : "Arrow";
                case Callsign.Tiger:
                    return language == TalkerLanguage.Spanish ? "Tigre" : "Tiger";
                case Callsign.Eagle:
                    return language == TalkerLanguage.Spanish ? "Sierra" : "Eagle";
                case Callsign.Baron:
                    return language == TalkerLanguage.Spanish ? "Tango" : "Baron";
                case Callsign.MAX:
                    return language == TalkerLanguage.Spanish ? "None" : "None";
                default:
                    Debug.LogError($"Unexpected Callsign: {callsign}");
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the callsign's zero-padded position, from Charlie "00" to Baron "07". The clip
        /// loader joins these codes with the color and number codes into a file name, so changing a
        /// code changes which file is looked up. MAX gives an empty code.
        /// </summary>
        public static string ToFilename(this Callsign callsign)
        {
            switch (callsign)
            {
                case Callsign.Charlie:
                    return "00";
                case Callsign.Ringo:
                    return "01";
                case Callsign.Laker:
                    return "02";
                case Callsign.Hopper:
                    return "03";
                case Callsign.Arrow:
                    return "04";
                case Callsign.Tiger:
                    return "05";
                case Callsign.Eagle:
                    return "06";
                case Callsign.Baron:
                    return "07";
                case Callsign.MAX:
                    return "";
                default:
                    Debug.LogError($"Unexpected Callsign: {callsign}");
                    return "";
            }
        }

        /// <summary>
        /// Draws a uniform value from 0 to maxValue - 1 while skipping up to two excluded values,
        /// using one draw and no retry loop. An exclusion equal to maxValue means "none". The range
        /// shrinks by one for each real exclusion, and the draw is then shifted up past each
        /// excluded value in ascending order. Example: maxValue 8, exclusions 5 and 2. After the
        /// swap exclude1 = 2 and exclude2 = 5, and the range becomes 0..5. A draw of 4 passes 2 and
        /// becomes 5, then passes 5 and becomes 6, so 2 and 5 can never be returned.
        /// </summary>
        private static int GenerateNewValue(System.Random random, int exclude1, int exclude2, int maxValue)
        {
            // The shifting below needs exclude1 <= exclude2. With 5 first and 2 second, a draw of
            // 4 would skip the first test and the second would move it onto 5.
            if(exclude2 < exclude1)
            {
                // exchange them!
                int temp = exclude1;
                exclude1 = exclude2;
                exclude2 = temp;
            }
            else if(exclude2 != maxValue && exclude1 == exclude2)
            {
                // Identical exclusions count once. The second one becomes the "none" marker, so
                // the range shrinks by one and not two.
                exclude2 = maxValue;
            }

            // Shrink the range only for exclusions that lie inside it. An exclusion equal to
            // maxValue removes nothing.
            if(exclude2 < maxValue)
            {
                maxValue--;
            }
            if(exclude1 < maxValue)
            {
                maxValue--;
            }

            // System.Random.Next has an exclusive upper bound, so the draw lies in 0..maxValue-1
            // of the shrunk range.
            int result = random.Next(0, maxValue);
            // Each exclusion at or below the running value pushes it up by one. Doing the lower
            // exclusion first maps the shrunk range onto exactly the allowed values.
            if (exclude1 <= result)
            {
                result++;
            }
            if (exclude2 <= result)
            {
                result++;
            }

            return result;
        }

        /// <summary>
        /// The result depends only on random and the exclusions. With both exclusions left at MAX
        /// every callsign below MAX is equally likely, and MAX itself is never returned.
        /// </summary>
        public static Callsign NewRandomValue(this Callsign callsign, System.Random random,
            Callsign exclude1 = Callsign.MAX, Callsign exclude2 = Callsign.MAX)
        {
            return (Callsign)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)Callsign.MAX);
        }

        public static int ToInt(this Callsign callsign)
        {
            return (int)callsign;
        }

        // Color -----------------------------------------------

        public static string ToCleanString(this SelectionColor color)
        {
            // MAX reads as "None" for display, while ToFilename gives it an empty code.
            switch (color)
            {
                case SelectionColor.Blue:
                    return "Blue";
                case SelectionColor.Red:
                    return "Red";
                case SelectionColor.White:
                    return "White";
                case SelectionColor.Green:
                    return "Green";
                case SelectionColor.MAX:
                    return "None";
                default:
                    Debug.LogError($"Unexpected SelectionColor: {color}");
                    return "";
            }
        }

        /// <summary>
        /// Blue "00" to Green "03" form the middle two digits of a clip file name, between the
        /// callsign and number codes.
        /// </summary>
        public static string ToFilename(this SelectionColor color)
        {
            switch (color)
            {
                case SelectionColor.Blue:
                    return "00";
                case SelectionColor.Red:
                    return "01";
                case SelectionColor.White:
                    return "02";
                case SelectionColor.Green:
                    return "03";
                case SelectionColor.MAX:
                    return "";
                default:
                    Debug.LogError($"Unexpected SelectionColor: {color}");
                    return "";
            }
        }

        public static int ToInt(this SelectionColor color)
        {
            return (int)color;
        }

        /// <summary>
        /// Same exclusion rules as the callsign overload, over the colors below MAX.
        /// </summary>
        public static SelectionColor NewRandomValue(this SelectionColor color, System.Random random,
            SelectionColor exclude1 = SelectionColor.MAX, SelectionColor exclude2 = SelectionColor.MAX)
        {
            return (SelectionColor)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)SelectionColor.MAX);
        }

        // Number -------------------------------------------------


        public static string ToCleanString(this SelectionNumber number)
        {
            switch (number)
            {
                case SelectionNumber._1:
                    return "One";
                case SelectionNumber._2:
                    return "Two";
                case SelectionNumber._3:
                    return "Three";
                case SelectionNumber._4:
                    return "Four";
                case SelectionNumber._5:
                    return "Five";
                case SelectionNumber._6:
                    return "Six";
                case SelectionNumber._7:
                    return "Seven";
                case SelectionNumber._8:
                    return "Eight";
                case SelectionNumber.MAX:
                    return "None";
                default:
                    Debug.LogError($"Unexpected SelectionNumber: {number}");
                    return "";
            }
        }

        /// <summary>
        /// Codes are zero-based: _1 maps to "00" and _8 to "07". They form the last two digits
        /// before ".wav".
        /// </summary>
        public static string ToFilename(this SelectionNumber number)
        {
            switch (number)
            {
                case SelectionNumber._1:
                    return "00";
                case SelectionNumber._2:
                    return "01";
                case SelectionNumber._3:
                    return "02";
                case SelectionNumber._4:
                    return "03";
                case SelectionNumber._5:
                    return "04";
                case SelectionNumber._6:
                    return "05";
                case SelectionNumber._7:
                    return "06";
                case SelectionNumber._8:
                    return "07";
                case SelectionNumber.MAX:
                    return "";
                default:
                    Debug.LogError($"Unexpected SelectionNumber: {number}");
                    return "";
            }
        }

        /// <summary>
        /// Unlike the other ToInt methods, this adds one to the underlying value, so a value stored
        /// as 0 gives 1 while ToFilename stays zero-based.
        /// </summary>
        public static int ToInt(this SelectionNumber number)
        {
            return 1 + ((int)number);
        }

        public static SelectionNumber NewRandomValue(this SelectionNumber number, System.Random random,
            SelectionNumber exclude1 = SelectionNumber.MAX, SelectionNumber exclude2 = SelectionNumber.MAX)
        {
            // Same exclusion rules as the other overloads, over the numbers below MAX.
            return (SelectionNumber)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)SelectionNumber.MAX);
        }

        // Talker -------------------------------------------------

        public static string ToCleanString(this Talker talker)
        {
            // Talkers _0 to _3 are labelled male and _4 to _7 female. The index matches ToLogName
            // and ToAssetName.
            switch (talker)
            {
                case Talker._0:
                    return "Talker 0 (Male)";
                case Talker._1:
                    return "Talker 1 (Male)";
                case Talker._2:
                    return "Talker 2 (Male)";
                case Talker._3:
                    return "Talker 3 (Male)";
                case Talker._4:
                    return "Talker 4 (Female)";
                case Talker._5:
                    return "Talker 5 (Female)";
                case Talker._6:
                    return "Talker 6 (Female)";
                case Talker._7:
                    return "Talker 7 (Female)";
                case Talker.MAX:
                    return "None";
                default:
                    Debug.LogError($"Unexpected Talker: {talker}");
                    return "";
            }
        }

        /// <summary>
        /// Builds the per-talker folder name used for both downloading and clip lookup: "Talker",
        /// then the language code, then the digit. For example, _3 gives "Talker3" in English,
        /// whose code is empty, and "TalkerSP3" in Spanish. MAX returns "None", not an empty
        /// string.
        /// </summary>
        public static string ToAssetName(this Talker talker, TalkerLanguage language)
        {
            // A language without a case logs an error and gives an empty code, which yields the
            // English-style name.
            string prefix = language.ToLanguageCode();

            switch (talker)
            {
                case Talker._0:
                    return "Talker" + prefix + "0";
                case Talker._1:
                    return "Talker" + prefix + "1";
                case Talker._2:
                    return "Talker" + prefix + "2";
                case Talker._3:
                    return "Talker" + prefix + "3";
                case Talker._4:
                    return "Talker" + prefix + "4";
                case Talker._5:
                    return "Talker" + prefix + "5";
                case Talker._6:
                    return "Talker" + prefix + "6";
                case Talker._7:
                    return "Talker" + prefix + "7";
                case Talker.MAX:
                    return "None";
                default:
                    Debug.LogError($"Unexpected Talker: {talker}");
                    return "";
            }
        }

        /// <summary>
        /// Two-digit talker index. MAX gives an empty string.
        /// </summary>
        public static string ToLogName(this Talker talker)
        {
            switch (talker)
            {
                case Talker._0:
                    return "00";
                case Talker._1:
                    return "01";
                case Talker._2:
                    return "02";
                case Talker._3:
                    return "03";
                case Talker._4:
                    return "04";
                case Talker._5:
                    return "05";
                case Talker._6:
                    return "06";
                case Talker._7:
                    return "07";
                case Talker.MAX:
                    return "";
                default:
                    Debug.LogError($"Unexpected Talker: {talker}");
                    return "";
            }
        }

        /// <summary>
        /// English has an empty code, so English asset names carry no language part. ToAssetName
        /// inserts this code between "Talker" and the digit.
        /// </summary>
        public static string ToLanguageCode(this TalkerLanguage language)
        {
            switch(language)
            {
                case TalkerLanguage.English:
                    return string.Empty;
                case TalkerLanguage.Spanish:
                    return "SP";
                default:
                    Debug.LogError($"Unexpected Language: {language}");
                    return string.Empty;
            }
        }

        /// <summary>
        /// Values without a case, including MAX, log an error and return an empty string.
        /// </summary>
        public static string ToDisplayName(this TalkerLanguage language)
        {
            switch (language)
            {
                case TalkerLanguage.English:
                    return "English";
                case TalkerLanguage.Spanish:
                    return "Spanish";
                default:
                    Debug.LogError($"Unexpected Language: {language}");
                    return string.Empty;
            }
        }

        public static int ToInt(this Talker talker)
        {
            return (int)talker;
        }

        /// <summary>
        /// Same exclusion scheme as the other NewRandomValue overloads, over the talkers below MAX.
        /// </summary>
        public static Talker NewRandomValue(this Talker number, System.Random random,
            Talker exclude1 = Talker.MAX, Talker exclude2 = Talker.MAX)
        {
            return (Talker)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)Talker.MAX);
        }

        // List Extensions --------------------------------
        public static Talker GetRandomElement(this System.Collections.Generic.List<Talker> list, System.Random randomizer)
        {
            // An empty list returns the MAX sentinel instead of throwing, so callers must treat
            // MAX as "no talker".
            if (list.Count == 0)
            {
                return Talker.MAX;
            }
            // Next's upper bound is exclusive, so the index stays within 0..Count-1. A value
            // listed twice is twice as likely to be picked.
            int index = randomizer.Next(0, list.Count);
            return list[index];
        }

        public static Callsign GetRandomElement(this System.Collections.Generic.List<Callsign> list, System.Random randomizer)
        {
            // Same empty-list rule: returns Callsign.MAX.
            if (list.Count == 0)
            {
                return Callsign.MAX;
            }
            int index = randomizer.Next(0, list.Count);
            return list[index];
        }

        public static SelectionNumber GetRandomElement(this System.Collections.Generic.List<SelectionNumber> list, System.Random randomizer)
        {
            // Same empty-list rule: returns SelectionNumber.MAX.
            if (list.Count == 0)
            {
                return SelectionNumber.MAX;
            }
            int index = randomizer.Next(0, list.Count);
            return list[index];
        }

        public static SelectionColor GetRandomElement(this System.Collections.Generic.List<SelectionColor> list, System.Random randomizer)
        {
            // Same empty-list rule: returns SelectionColor.MAX.
            if (list.Count == 0)
            {
                return SelectionColor.MAX;
            }
            int index = randomizer.Next(0, list.Count);
            return list[index];
        }
    }
}
