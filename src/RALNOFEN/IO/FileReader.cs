using System;
using System.IO;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

namespace RALNOFEN.IO
{
    public static class FileReader
    {
        /// <summary>
        /// Parses the JSON object in a file and hands it to <paramref name="parsingCallback"/>.
        /// Returns false, and logs why, when the file is missing, unreadable or not an object, or the callback throws.
        /// </summary>
        public static bool ReadJsonFile(string path, Action<JsonObject> parsingCallback)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to read missing file: " + path);
                return false;
            }

            try
            {
                JsonObject json = JsonReader.Parse(File.ReadAllText(path)).AsJsonObject;
                if (json == null)
                {
                    Debug.LogError("File does not hold a JSON object: " + path);
                    return false;
                }
                parsingCallback(json);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read JSON file " + path + ": " + e.Message);
                return false;
            }
        }
    }
}
