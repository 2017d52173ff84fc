using System;

namespace RALNOFEN.Drawing
{
    public static class DrawingMath
    {
        private const float CentimetersPerInch = 2.54f;

        /// <summary>
        /// Converts a length in the given unit to pixels on a screen of dpi dots per inch.
        /// </summary>
        public static float ConvertToPixels(SizeUnit unit, float value, float dpi)
        {
            switch (unit)
            {
                case SizeUnit.Inches:
                    return value * dpi;
                case SizeUnit.Centimeters:
                    return value / CentimetersPerInch * dpi;
                case SizeUnit.Pixels:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unsupported size unit");
            }
        }
    }
}
