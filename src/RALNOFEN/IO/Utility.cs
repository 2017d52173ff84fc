using System;
using System.IO;
using UnityEngine;

namespace RALNOFEN.IO
{
    public static class Utility
    {
        /// <summary>
        /// Moves a file, creating the destination's directory. An existing destination is replaced when
        /// <paramref name="overwrite"/> is set, else the file goes to the next free name beside it.
        /// Returns false, and logs why, when the move fails.
        /// </summary>
        public static bool SafeMove(string sourcePath, string destinationPath, bool overwrite)
        {
            try
            {
                string directory = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (!overwrite)
                {
                    destinationPath = destinationPath.NextAvailableFilePath();
                }
                File.Move(sourcePath, destinationPath, overwrite);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to move " + sourcePath + " to " + destinationPath + ": " + e.Message);
                return false;
            }
        }
    }
}
