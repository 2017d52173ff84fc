// Stand-in for the namespace DG.Tweening.Plugins.Core.PathCore (DOTween): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace DG.Tweening.Plugins.Core.PathCore
{
    internal static class NamespaceMarker
    {
    }
}
