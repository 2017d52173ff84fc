using System.Collections.Generic;
using RALNOFEN.Audio;

namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// Choice lists named by <see cref="EnumDropdownDisplayAttribute"/>s whose group classes don't declare them;
    /// the views search this class after the group's own (see <c>StimulusView.FallbackSetupMethodsClass</c>).
    /// </summary>
    public static class SetupMethods
    {
        public static List<ValueNamePair> GetRMSBehaviorChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TransformRMSBehavior.None, "None"),
                new ValueNamePair((int)TransformRMSBehavior.BlockToRMS, "Block To RMS")
            };
        }
    }
}
