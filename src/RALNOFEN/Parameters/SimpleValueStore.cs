namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A choice holding one value, edited through the class's field display named "Value".
    /// </summary>
    public abstract class SimpleValueStore<T> : StimulusPropertyGroup
    {
        [DisplayInputField("Value")]
        public T Value { get; set; }
    }
}
