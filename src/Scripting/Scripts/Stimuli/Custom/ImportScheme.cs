/*
 * Declares a property group that returns a file path for each target flag value.
 */
namespace Stimuli.Custom
{
    [RALNOFEN.Parameters.PropertyGroupTitle("Import Scheme", "")]
    public interface IImportScheme : RALNOFEN.Parameters.IPropertyGroup
    {
        string GetFilepath(bool target);
    }
}
