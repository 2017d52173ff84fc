// Stand-in for the namespace UnityEngine.Assertions (Unity engine): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker
    {
    }
}
