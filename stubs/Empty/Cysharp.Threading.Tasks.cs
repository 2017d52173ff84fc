// Stand-in for the namespace Cysharp.Threading.Tasks (UniTask library): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace Cysharp.Threading.Tasks
{
    internal static class NamespaceMarker
    {
    }
}
