/*
 * Extracts zip archives, read from a file path or from a byte array in memory, into a directory.
 * Both public methods open the archive, pass it to Extract, dispose it, and turn any exception
 * into a logged false. Extract resolves each entry against the full output root and throws for any
 * entry that would land outside it.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace RALNOFEN.IO.Compression
{
    public static class Zip
    {
        /// <summary>Extracts a zip archive file into a directory, overwriting files there. False (logged) on failure.</summary>
        public static bool DecompressFile(string archivePath, string outputDirectory)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(archivePath))
                {
                    Extract(archive, outputDirectory);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to extract " + archivePath + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Extracts a zip archive held in memory into a directory, overwriting files there. False (logged) on failure.</summary>
        public static bool DecompressMemory(byte[] archiveData, string outputDirectory)
        {
            try
            {
                // The MemoryStream is not writable, and both it and the archive are disposed
                // before true is returned.
                using (var stream = new MemoryStream(archiveData, false))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    Extract(archive, outputDirectory);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to extract archive data: " + e.Message);
                return false;
            }
        }

        private static void Extract(ZipArchive archive, string outputDirectory)
        {
            string root = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(root);
            // The trailing separator makes the prefix check exact. With root C:\out, a target
            // C:\outside\x passes a bare StartsWith("C:\out") but fails against "C:\out\".
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // GetFullPath collapses ".." segments, so an entry such as ../a.txt resolves
                // outside root and is caught by the check below.
                string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                // A throw here stops the whole extraction, and entries already written stay on
                // disk. The public callers report it as false.
                if (!target.StartsWith(rootWithSeparator, StringComparison.Ordinal))
                {
                    throw new IOException("Archive entry escapes the output directory: " + entry.FullName);
                }

                // Entries ending in a separator are directories.
                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                // Parent folders are made here because an archive need not list a directory entry
                // before the files inside it.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }
    }
}
