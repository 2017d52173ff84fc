namespace RALNOFEN.Parameters
{
    /// <summary>
    /// How a roving value is drawn: uniformly within [LowerBound, UpperBound]; uniformly within
    /// CentralValue ± RovingRadius; or log-uniformly within [CentralValue / RovingRadialFactor, CentralValue * RovingRadialFactor].
    /// </summary>
    public enum RovingMethod
    {
        Bounds = 0,
        Radius,
        RadialFactor
    }
}
