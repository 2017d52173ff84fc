// Stand-in for the namespace UnityEngine.UIElements (Unity engine): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker
    {
    }
}
