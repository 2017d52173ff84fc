/*
 * Turns a ContourRegeneration value into the text used when it is serialized. Each of the three
 * known values maps to its own name, and any other value logs a Unity error and yields an empty
 * string.
 */
namespace Vision
{
    public static class ContourRegenerationSerialization
    {
        public static string ToSerializationString(this ContourRegeneration regeneration)
        {
            switch (regeneration)
            {
                case ContourRegeneration.None:
                    return "None";

                case ContourRegeneration.Orientation:
                    return "Orientation";

                case ContourRegeneration.Contour:
                    return "Contour";
            }

            UnityEngine.Debug.LogError($"Unknown ContourRegeneration: {regeneration}");
            return "";
        }
    }
}
