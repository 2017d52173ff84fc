using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RALNOFEN.IO
{
    /// <summary>
    /// Paths of the app's data, all under Application.persistentDataPath.
    /// </summary>
    public static class DataManagement
    {
        public static string RootDirectory => Application.persistentDataPath;

        /// <summary>Full path of a data directory; creates it unless forceCreate is false.</summary>
        public static string PathForDataDirectory(string dataDirectory, bool forceCreate = true)
        {
            string path = Path.Combine(RootDirectory, dataDirectory);
            if (forceCreate && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string PathForDataSubDirectory(params string[] dataDirectories)
        {
            return PathForDataDirectory(Path.Combine(dataDirectories));
        }

        /// <summary>Full path of a file in a data directory; creates the directory unless forceCreate is false.</summary>
        public static string PathForDataFile(string dataDirectory, string fileName, bool forceCreate = true)
        {
            return Path.Combine(PathForDataDirectory(dataDirectory, forceCreate), fileName);
        }

        public static bool DataDirectoryExists(string dataDirectory)
        {
            return Directory.Exists(Path.Combine(RootDirectory, dataDirectory));
        }

        public static IEnumerable<string> GetDataFiles(string dataDirectory)
        {
            return Directory.GetFiles(PathForDataDirectory(dataDirectory)).OrderBy(x => x, System.StringComparer.Ordinal);
        }
    }
}
