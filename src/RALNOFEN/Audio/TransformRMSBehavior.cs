namespace RALNOFEN.Audio
{
    /// <summary>
    /// What a shaping operation (filter, envelope, padding) reports as the RMS of its output.
    /// </summary>
    public enum TransformRMSBehavior
    {
        /// <summary>The RMS is measured on the shaped output.</summary>
        None = 0,

        /// <summary>The output keeps reporting its input's RMS, so that level setting downstream is based on the unshaped signal.</summary>
        BlockToRMS
    }
}
