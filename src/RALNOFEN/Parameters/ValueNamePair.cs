namespace RALNOFEN.Parameters
{
    /// <summary>
    /// One entry of an <see cref="EnumDropdownDisplayAttribute"/> list: the stored value and its shown name.
    /// </summary>
    public class ValueNamePair
    {
        public readonly int value;
        public readonly string name;

        public ValueNamePair(int value, string name)
        {
            this.value = value;
            this.name = name;
        }
    }
}
