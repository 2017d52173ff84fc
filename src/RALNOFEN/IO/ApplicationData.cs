namespace RALNOFEN.IO
{
    public static class ApplicationData
    {
        /// <summary>The app's name, under which the study servers file its uploads.</summary>
        public const string Name = "PART";
    }
}
