namespace RALNOFEN.Mathematics.Bessel
{
    /// <summary>
    /// A cache of Bessel function values. STMTask declares a property of this type and never reads it.
    /// </summary>
    public class DoubleBesselCache
    {
    }
}
