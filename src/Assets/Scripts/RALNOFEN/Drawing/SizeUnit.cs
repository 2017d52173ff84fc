/*
 * Three units for a size: inches, centimeters or pixels.
 */
namespace RALNOFEN.Drawing
{
    public enum SizeUnit
    {
        Inches,
        Centimeters,
        Pixels
    }
}
