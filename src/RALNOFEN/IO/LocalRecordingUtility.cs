namespace RALNOFEN.IO
{
    /// <summary>
    /// Helpers for recordings kept on the device.
    /// </summary>
    public static class LocalRecordingUtility
    {
    }
}
