/*
 * Property group that supplies a spatial offset as a double.
 */
using RALNOFEN.Parameters;


namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Spatial Offset", "")]
    public interface ISpatialOffset : IPropertyGroup
    {
        double GetOffset();
    }
}
