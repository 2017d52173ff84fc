namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A fixed double with one value for the target and another ("StandardValue") for the standard.
    /// </summary>
    public abstract class SimpleDoubleValueStore : SimpleValueStore<double>
    {
        [DisplayInputField("StandardValue")]
        public double StandardValue { get; set; }

        public double GetValue(bool target)
        {
            return target ? Value : StandardValue;
        }
    }
}
