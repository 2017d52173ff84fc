using System;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Variable-key searches (<c>ExtractVariables</c>, <c>InitializeParameters</c>) do not descend into this property;
    /// the group there handles its own keys.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeySearchTerminatorAttribute : Attribute
    {
    }
}
