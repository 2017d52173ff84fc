using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RALNOFEN.IO;
using RALNOFEN.Web.Utility;
using UnityEngine;

/// <summary>
/// Downloads files by URL once and keeps them under DownloadCache/ in the data folder, so later runs
/// (and runs without a connection) read them from there.
/// </summary>
public class DownloadCache : MonoBehaviour
{
    private const string CacheDirectory = "DownloadCache";

    public bool IsCached(string url)
    {
        return File.Exists(CachePath(url));
    }

    /// <summary>Hands the URL's content to <paramref name="onSuccess"/>, downloading it first if it isn't cached.</summary>
    public void GetURL(string url, Action<byte[]> onSuccess, Action<string> onError)
    {
        string path = CachePath(url);
        if (File.Exists(path))
        {
            onSuccess?.Invoke(File.ReadAllBytes(path));
            return;
        }

        Rest.GetRequest(url, null, response =>
        {
            if (response.HasError)
            {
                onError?.Invoke($"Failed to download {url}: {response.Error}");
                return;
            }

            File.WriteAllBytes(path, response.DownloadBytes);
            onSuccess?.Invoke(response.DownloadBytes);
        });
    }

    private static string CachePath(string url)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url ?? ""));
            string name = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            return DataManagement.PathForDataFile(CacheDirectory, name + ".bin");
        }
    }
}
