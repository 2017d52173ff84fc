/*
 * Maps each ContourClass to the short label used when it is serialized. Most labels drop the
 * _General suffix or keep the enum name, but several are renamed, so the label cannot be rebuilt
 * from the enum name alone. A value not listed logs a Unity error and produces an empty string, so
 * any new ContourClass member needs its own case here.
 */
namespace Vision
{
    public static class ContourClassSerialization
    {
        public static string ToSerializationString(this ContourClass contour)
        {
            switch (contour)
            {
                // General variants of each family serialize to the bare family name; for example,
                // Circle_General becomes "Circle".
                case ContourClass.Circle_General:
                    return "Circle";
                case ContourClass.SemiCircle_General:
                    return "SemiCircle";
                case ContourClass.Ellipse_General:
                    return "Ellipse";
                // Fixed ellipse variants keep only the axis letter: Ellipse_V_Fixed becomes
                // "Ellipse_V".
                case ContourClass.Ellipse_V_Fixed:
                    return "Ellipse_V";
                case ContourClass.Ellipse_H_Fixed:
                    return "Ellipse_H";
                case ContourClass.Ellipse_R_Fixed:
                    return "Ellipse_R";
                case ContourClass.Blob_General:
                    return "Blob";
                case ContourClass.Blob_1:
                    return "Blob_1";
                case ContourClass.Blob_2:
                    return "Blob_2";
                case ContourClass.Blob_3:
                    return "Blob_3";
                case ContourClass.Blob_4:
                    return "Blob_4";
                case ContourClass.Blob_5:
                    return "Blob_5";
                case ContourClass.Blob_6:
                    return "Blob_6";
                case ContourClass.Blob_7:
                    return "Blob_7";
                case ContourClass.Blob_8:
                    return "Blob_8";
                case ContourClass.Blob_9:
                    return "Blob_9";
                case ContourClass.Blob_10:
                    return "Blob_10";
                case ContourClass.Line_General:
                    return "Line";
                case ContourClass.Line_H:
                    return "Line_H";
                case ContourClass.Line_V:
                    return "Line_V";
                case ContourClass.Spiral_General:
                    return "Spiral";
                case ContourClass.SCurve_General:
                    return "SCurve";
                case ContourClass.Squiggle_General:
                    return "Squiggle";
                // Locked-LC squiggles put the axis letter last: Squiggle_H_Locked_LC becomes
                // "Squiggle_LC_H", not "Squiggle_H_LC".
                case ContourClass.Squiggle_H_Locked_LC:
                    return "Squiggle_LC_H";
                case ContourClass.Squiggle_V_Locked_LC:
                    return "Squiggle_LC_V";
                case ContourClass.Squiggle_H_Locked:
                    return "Squiggle_H";
                case ContourClass.Squiggle_V_Locked:
                    return "Squiggle_V";
                // The roving H and V squiggles get an "ish" suffix, while the roving R variant
                // serializes as plain "Squiggle_R".
                case ContourClass.Squiggle_H_Roving:
                    return "Squiggle_Hish";
                case ContourClass.Squiggle_V_Roving:
                    return "Squiggle_Vish";
                case ContourClass.Squiggle_R_Roving:
                    return "Squiggle_R";
                case ContourClass.Letter_General:
                    return "Letter";
                // Specific letters serialize as the single letter alone, and RandLetter below
                // becomes "Letter_Random".
                case ContourClass.Letter_P:
                    return "P";
                case ContourClass.Letter_B:
                    return "B";
                case ContourClass.Letter_Q:
                    return "Q";
                case ContourClass.Letter_D:
                    return "D";
                case ContourClass.RandLetter:
                    return "Letter_Random";
                case ContourClass.RandClosed_Easy:
                    return "RandClosed_Easy";
                case ContourClass.RandClosed_Hard:
                    return "RandClosed_Hard";
                case ContourClass.RandOpen:
                    return "RandOpen";
            }

            // Reached only for values with no case above; after logging, the method returns an
            // empty string instead of throwing.
            UnityEngine.Debug.LogError($"Unknown ContourClass: {contour}");
            return "";
        }
    }
}
