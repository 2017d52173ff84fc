namespace Serialization
{
    /// <summary>
    /// The different folders that can be used to store batteries
    /// </summary>
    public enum BatteryFolder
    {
        /// <summary>
        /// This battery will be stored inside its own collection folder
        /// </summary>
        Custom,
        /// <summary>
        /// This battery will be stored inside the GameData folder
        /// </summary>
        Standard,
        /// <summary>
        /// This battery will be stored inside a user folder (managed by the mobile app)
        /// </summary>
        User,
    }
}
