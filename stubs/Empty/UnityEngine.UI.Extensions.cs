// Stand-in for the namespace UnityEngine.UI.Extensions (Unity UI Extensions package): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
