// Stand-in for UnityEngine.RemoteSettings (Unity Remote Settings): values from persistentDataPath/remote-settings.json, else the caller's default.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        /// <summary>Raised each time the settings file is read: on ForceUpdate, or on first access when the file exists.</summary>
        public static event UpdatedEventHandler Updated;

        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
        static string loadedFrom;

        /// <summary>Reads the file again (a missing or broken file leaves no values) and raises Updated.</summary>
        public static void ForceUpdate()
        {
            Load();
            if (Updated != null)
                Updated();
        }

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "remote-settings.json"); }
        }

        static void Load()
        {
            string path = FilePath;
            loadedFrom = path;
            values = new Dictionary<string, JsonElement>();
            if (!File.Exists(path))
                return;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                        return;
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        values[p.Name] = p.Value.Clone();
                }
            }
            catch (JsonException)
            {
            }
        }

        /// <summary>The value for key; the file is read on first access (and again when persistentDataPath moves).</summary>
        static bool TryGet(string key, out JsonElement value)
        {
            if (loadedFrom != FilePath)
            {
                Load();
                if (File.Exists(loadedFrom) && Updated != null)
                    Updated();
            }
            return values.TryGetValue(key, out value);
        }

        public static int GetInt(string key, int defaultValue)
        {
            JsonElement e;
            int i;
            if (TryGet(key, out e) && e.ValueKind == JsonValueKind.Number)
                return e.TryGetInt32(out i) ? i : (int)e.GetDouble();
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            JsonElement e;
            if (TryGet(key, out e) && e.ValueKind == JsonValueKind.Number)
                return (float)e.GetDouble();
            return defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            JsonElement e;
            if (TryGet(key, out e) && e.ValueKind == JsonValueKind.String)
                return e.GetString();
            return defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            JsonElement e;
            if (TryGet(key, out e) && (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False))
                return e.GetBoolean();
            return defaultValue;
        }
    }
}
