using System.Collections.Generic;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A property group (an algorithm) that drives controlled parameters. It offers one or more
    /// sources (e.g. one per staircase track); a template names a source by the source group's
    /// path (Controller) and the source's index (ControllerParameter).
    /// </summary>
    public interface IControlSource : IPropertyGroup
    {
        /// <summary>How many sources this group offers.</summary>
        int GetSourceCount();

        /// <summary>The name a user picks the source by.</summary>
        string GetSourcePathDisplayName(int index);

        /// <summary>Takes the templates linked to this group; it steps them from now on.</summary>
        void RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledParameters);

        /// <summary>Drops the templates registered.</summary>
        void CleanupLinks();

        /// <summary>Writes the source's results (thresholds, ...) to the script context.</summary>
        void PopulateScriptContext(GlobalRuntimeContext scriptContext);
    }
}
