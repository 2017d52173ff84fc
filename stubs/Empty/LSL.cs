// Stand-in for the namespace LSL (Lab Streaming Layer library, LSL4Unity): src/ imports it but uses nothing from it, and a using
// directive needs the namespace to exist, so this marker type declares it.
namespace LSL
{
    internal static class NamespaceMarker
    {
    }
}
