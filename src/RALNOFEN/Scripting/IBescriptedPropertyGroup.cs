using RALNOFEN.Parameters;

namespace RALNOFEN.Scripting
{
    /// <summary>A property group that runs a script: it is set up from the battery's variables before its stage generates.</summary>
    public interface IBescriptedPropertyGroup : IPropertyGroup
    {
        /// <summary>Lower values are initialized first.</summary>
        int InitPriority { get; }

        void Initialize(GlobalRuntimeContext globalContext);
    }
}
