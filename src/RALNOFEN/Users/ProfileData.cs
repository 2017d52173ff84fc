using System;
using System.IO;
using LightJson;
using UnityEngine;

namespace RALNOFEN.Users
{
    /// <summary>
    /// A set of named values (numbers, flags, text, any JSON) kept in a JSON file under
    /// <see cref="Application.persistentDataPath"/>: <see cref="Serialize"/> writes the file and
    /// <see cref="Deserialize"/> reads it back.
    /// </summary>
    public abstract class ProfileData
    {
        private JsonObject values = new JsonObject();

        /// <summary>The file the values are kept in.</summary>
        protected abstract string FilePath { get; }

        public bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void RemoveKey(string key)
        {
            values.Remove(key);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            JsonValue value = values[key];
            return value.Type == JsonValueType.Number ? value.AsInteger : defaultValue;
        }

        public void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            JsonValue value = values[key];
            return value.Type == JsonValueType.Boolean ? value.AsBoolean : defaultValue;
        }

        public void SetBool(string key, bool value)
        {
            values[key] = value;
        }

        public string GetString(string key, string defaultValue = "")
        {
            JsonValue value = values[key];
            return value.Type == JsonValueType.String ? value.AsString : defaultValue;
        }

        public void SetString(string key, string value)
        {
            values[key] = value;
        }

        public void SetJsonValue(string key, JsonValue value)
        {
            values[key] = value;
        }

        /// <summary>Writes the values to the file; false if it could not be written.</summary>
        public bool Serialize()
        {
            try
            {
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString(true));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"Unable to save {FilePath}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Replaces the values with those in the file; false (and no values) if there is no readable file.
        /// </summary>
        public bool Deserialize()
        {
            values = new JsonObject();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                JsonValue parsed = JsonValue.Parse(File.ReadAllText(path));
                if (parsed.Type != JsonValueType.Object)
                {
                    Debug.LogError($"{path} does not hold a JSON object.");
                    return false;
                }

                values = parsed.AsJsonObject;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Unable to read {path}: {e.Message}");
                return false;
            }
        }
    }
}
