namespace RALNOFEN
{
    public static class RALNOFENServer
    {
        /// <summary>The name the study server knows the app by.</summary>
        public const string GameName = "PART";
    }
}
