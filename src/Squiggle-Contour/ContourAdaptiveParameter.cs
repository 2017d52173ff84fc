/*
 * Turns a ContourAdaptiveParameter into the fixed text written when it is serialized.
 * OrientationJitter and SpatialJitter shorten to "Orientation" and "Spatial". Any value outside
 * the four cases logs a Unity error and yields an empty string.
 */
namespace Vision
{
    public static class ContourAdaptiveParameterSerialization
    {
        public static string ToSerializationString(this ContourAdaptiveParameter parameter)
        {
            switch (parameter)
            {
                case ContourAdaptiveParameter.None:
                    return "None";

                case ContourAdaptiveParameter.OrientationJitter:
                    return "Orientation";

                case ContourAdaptiveParameter.SpatialJitter:
                    return "Spatial";

                case ContourAdaptiveParameter.Count:
                    return "Count";
            }

            UnityEngine.Debug.LogError($"Unknown ContourAdaptiveParameter: {parameter}");
            return "";
        }
    }
}
