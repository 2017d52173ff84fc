using System;
using System.IO;
using LightJson;
using UnityEngine;

namespace RALNOFEN.IO
{
    public static class FileWriter
    {
        /// <summary>
        /// Writes the object that <paramref name="createJson"/> builds to <paramref name="path"/>, through a temporary
        /// file so a failed write leaves the old file whole. Returns false, and logs why, on failure.
        /// </summary>
        public static bool WriteJson(string path, Func<JsonObject> createJson)
        {
            string tempPath = path + ".tmp";
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(tempPath, createJson().ToString(true));
                File.Move(tempPath, path, true);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to write JSON file " + path + ": " + e.Message);
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
                return false;
            }
        }
    }
}
