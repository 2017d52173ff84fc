namespace RALNOFEN.Users
{
    /// <summary>
    /// Per-user run counters and access rights, kept among the logged-in user's values
    /// (and so saved with <see cref="PlayerData.Save"/>).
    /// </summary>
    public static class SettingsMenu
    {
        private const string BatteryNumberKey = "BatteryNumber";
        private const string RunNumberKey = "RunNumber";
        private const string AdminAccessKey = "AdminAccess";

        /// <summary>How many batteries the user has started; names the user's log files.</summary>
        public static int BatteryNumber
        {
            get { return PlayerData.GetInt(BatteryNumberKey, 0); }
            set { PlayerData.SetInt(BatteryNumberKey, value); }
        }

        /// <summary>The stage being run within the current battery; names the user's log files.</summary>
        public static int RunNumber
        {
            get { return PlayerData.GetInt(RunNumberKey, 0); }
            set { PlayerData.SetInt(RunNumberKey, value); }
        }

        /// <summary>Whether the user may manage other users (the "Admin" user has it).</summary>
        public static bool HasAdminAccess
        {
            get { return PlayerData.GetBool(AdminAccessKey); }
        }
    }
}
