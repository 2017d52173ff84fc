// Stand-in for UnityEngine.SerializeField and UnityEngine.RequireComponent (Unity engine). SerializeField marks a field that
// Instantiate copies and that gets a placeholder when null; RequireComponent makes AddComponent add the named components first.
using System;

namespace UnityEngine
{
    // No AttributeUsage, as in Unity: the app also puts it on a property, where it has no effect.
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
