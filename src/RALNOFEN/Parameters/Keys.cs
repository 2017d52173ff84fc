namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Default names of the script variables that stages write their results to.
    /// </summary>
    public static class Keys
    {
        public const string AmbientNoiseStage_Output_Power = "AmbientNoisePower";
    }
}
