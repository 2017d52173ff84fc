// Stand-in for UnityEngine.Resources (Unity engine): loads assets from the files under every folder named "Resources" in the
// source tree. The root is the environment variable PROGRAM_SRC, else the nearest folder "src" holding Program.csproj above the
// working folder or the program's folder. Data files (.txt .json .csv .bytes .xml) load as TextAssets, PNG/JPEG files as
// Texture2D or Sprite. Prefabs and art are not in the tree: a GameObject or art asset that is missing comes back as a blank
// placeholder named after the path's last part; missing data comes back null. The same path and type give the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly object Gate = new object();
        private static readonly Dictionary<(string, Type), Object> Loaded = new Dictionary<(string, Type), Object>();
        private static readonly Lazy<string> Root = new Lazy<string>(FindSourceRoot);
        private static List<string> folders;

        // The source folder that Resources folders are searched under, or null when none is found.
        internal static string SourceRoot => Root.Value;

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string relative = Normalize(path);
            foreach (string folder in ResourceFolders())
            {
                string directory = Path.Combine(folder, relative);
                if (!Directory.Exists(directory))
                {
                    continue;
                }
                foreach (string file in Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string assetPath = (relative.Length == 0 ? "" : relative + "/") + Path.GetFileNameWithoutExtension(file);
                    if (FromFile(assetPath, file, typeof(T)) is T asset)
                    {
                        found.Add(asset);
                    }
                }
            }
            // Here, when the path names a single file of another type, Load adds a blank
            // placeholder for the art types, so the array is not empty. Unity gives an empty array
            // there.
            if (found.Count == 0 && FindFile(relative) != null && Load(path, typeof(T)) is T single)
            {
                found.Add(single);
            }
            return found.ToArray();
        }

        private static Object Load(string path, Type type)
        {
            string relative = Normalize(path);
            lock (Gate)
            {
                if (Loaded.TryGetValue((relative.ToLowerInvariant(), type), out Object cached) && cached != null)
                {
                    return cached;
                }
            }
            string file = FindFile(relative);
            Object asset = file != null ? FromFile(relative, file, type) : null;
            // A missing file, or one that can't be read as the asked type, gives a cached blank
            // placeholder here for GameObject and the art types in Placeholder. Unity's
            // Resources.Load gives null in both cases.
            return asset ?? Placeholder(relative, type);
        }

        // Builds the asset a file holds, or null when the file can't be read as that type.
        private static Object FromFile(string relative, string file, Type type)
        {
            var key = (relative.ToLowerInvariant(), type);
            lock (Gate)
            {
                if (Loaded.TryGetValue(key, out Object cached) && cached != null)
                {
                    return cached;
                }
            }
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset = null;
            if (TextExtensions.Contains(extension) && type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (ImageExtensions.Contains(extension) && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(1, 1);
                if (texture.LoadImage(File.ReadAllBytes(file)))
                {
                    texture.name = name;
                    // Here any PNG or JPEG loads as a Sprite over the whole texture with a centre
                    // pivot. Unity gives a Sprite only when the image was imported as one, and
                    // null otherwise.
                    asset = type == typeof(Sprite)
                        ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                        : texture;
                }
            }
            if (asset == null)
            {
                return null;
            }
            asset.name = name;
            lock (Gate)
            {
                Loaded[key] = asset;
            }
            return asset;
        }

        private static Object Placeholder(string relative, Type type)
        {
            string name = relative.Substring(relative.LastIndexOf('/') + 1);
            Object asset;
            if (type == typeof(GameObject))
            {
                asset = StandIn.Placeholders.Create(name);
            }
            else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(AudioClip)
                || type == typeof(Font) || type == typeof(Material) || type == typeof(AnimationClip))
            {
                asset = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
                asset.name = name;
            }
            else
            {
                return null;
            }
            lock (Gate)
            {
                Loaded[(relative.ToLowerInvariant(), type)] = asset;
            }
            return asset;
        }

        private static string FindFile(string relative)
        {
            if (relative.Length == 0)
            {
                return null;
            }
            string directoryPart = Path.GetDirectoryName(relative) ?? "";
            string namePart = Path.GetFileName(relative);
            foreach (string folder in ResourceFolders())
            {
                string directory = Path.Combine(folder, directoryPart);
                if (!Directory.Exists(directory))
                {
                    continue;
                }
                string match = Directory.GetFiles(directory)
                    .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), namePart, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => TextExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())
                        || ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        private static List<string> ResourceFolders()
        {
            lock (Gate)
            {
                if (folders == null)
                {
                    folders = new List<string>();
                    if (SourceRoot != null)
                    {
                        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, MatchCasing = MatchCasing.CaseSensitive };
                        folders.AddRange(Directory.EnumerateDirectories(SourceRoot, "Resources", options).OrderBy(f => f, StringComparer.Ordinal));
                    }
                }
                return folders;
            }
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        private static string FindSourceRoot()
        {
            string configured = Environment.GetEnvironmentVariable("PROGRAM_SRC");
            if (!string.IsNullOrEmpty(configured) && Directory.Exists(configured))
            {
                return Path.GetFullPath(configured);
            }
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (dir.Name == "src" && File.Exists(Path.Combine(dir.FullName, "Program.csproj")))
                    {
                        return dir.FullName;
                    }
                    string child = Path.Combine(dir.FullName, "src");
                    if (File.Exists(Path.Combine(child, "Program.csproj")))
                    {
                        return child;
                    }
                }
            }
            return null;
        }
    }
}
