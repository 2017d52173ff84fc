namespace RALNOFEN.Audio.Synthesis
{
    /// <summary>
    /// Home of the spectro-temporal-modulation (STM) clip synthesis. The STM and REABX task files import it
    /// with `using static` and take nothing from it yet, so it declares no members.
    /// </summary>
    public static class ChiSTMAudioClip
    {
    }
}
