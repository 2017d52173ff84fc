namespace RALNOFEN.IO
{
    /// <summary>
    /// Where a user's log files live. Staging holds files waiting to be pushed to the study server;
    /// Permanent holds files kept on the device (pushed, or never meant to be).
    /// </summary>
    public static class LogDirectories
    {
        public const string LogsDirectory = "Logs";

        public static string UserPermanentDirectory(string loggingName)
        {
            return DataManagement.PathForDataSubDirectory(LogsDirectory, "Permanent", UserFolder(loggingName));
        }

        public static string UserStagingDirectory(string loggingName)
        {
            return DataManagement.PathForDataSubDirectory(LogsDirectory, "Staging", UserFolder(loggingName));
        }

        private static string UserFolder(string loggingName)
        {
            return FilePath.SanitizeForFilename(loggingName, '_', "Anonymous");
        }
    }
}
