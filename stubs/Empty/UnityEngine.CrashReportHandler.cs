// Stand-in for the namespace UnityEngine.CrashReportHandler (Unity engine): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace UnityEngine.CrashReportHandler
{
    internal static class NamespaceMarker
    {
    }
}
