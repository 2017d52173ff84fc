using System.IO;
using System.Text;

namespace RALNOFEN.IO
{
    public static class FilePath
    {
        // The characters no platform the app runs on accepts in a file name.
        private const string InvalidCharacters = "<>:\"/\\|?*";

        /// <summary>
        /// Replaces the characters that can't appear in a file name with <paramref name="replacement"/>;
        /// a name left empty or blank becomes <paramref name="fallback"/>.
        /// </summary>
        public static string SanitizeForFilename(this string fileName, char replacement = '_', string fallback = "Unnamed")
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fallback;
            }

            var builder = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                builder.Append(c < 32 || InvalidCharacters.IndexOf(c) >= 0 ? replacement : c);
            }

            string result = builder.ToString().Trim();
            if (result.Length == 0 || result == "." || result == "..")
            {
                return fallback;
            }
            return result;
        }

        /// <summary>
        /// The path itself when no file is there, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string NextAvailableFilePath(this string filePath)
        {
            if (!File.Exists(filePath))
            {
                return filePath;
            }

            string directory = Path.GetDirectoryName(filePath) ?? "";
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
