using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A script variable that a stage reads or writes: its key and the type of its value.
    /// </summary>
    public class KeyInfo
    {
        public readonly string key;
        public readonly Type valueType;

        public KeyInfo(string key, Type valueType)
        {
            this.key = key;
            this.valueType = valueType;
        }
    }
}
