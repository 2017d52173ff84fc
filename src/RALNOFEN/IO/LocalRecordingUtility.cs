namespace RALNOFEN.IO
{
    /// <summary>
    /// Helpers for recordings kept on the device. PeripheryTask imports this class with `using static`
    /// and calls none of its members, so none are written.
    /// </summary>
    public static class LocalRecordingUtility
    {
    }
}
