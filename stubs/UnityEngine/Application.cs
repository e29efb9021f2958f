// Stand-in for UnityEngine.Application (Unity engine): an Android player whose data folders sit under GAME_DATA_DIR.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer, Android }

    public enum SystemLanguage
    {
        ChineseSimplified, ChineseTraditional, Czech, Danish, English, French, German, Indonesian, Italian, Japanese,
        Korean, Norwegian, Portuguese, Russian, Spanish, Swedish, Thai, Vietnamese, Unknown
    }

    public static class Application
    {
        public delegate void LowMemoryCallback();
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LowMemoryCallback lowMemory;

        // Folders under $GAME_DATA_DIR (default: the temp folder's game-data), read at each call and created on read.
        static string DataFolder(string name)
        {
            string root = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "game-data");
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string persistentDataPath { get { return DataFolder("persistent"); } }
        public static string temporaryCachePath { get { return DataFolder("cache"); } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0"; } }
        public static string identifier { get { return Environment.GetEnvironmentVariable("GAME_IDENTIFIER") ?? "com.example.game"; } }
        public static string productName { get { return Environment.GetEnvironmentVariable("GAME_PRODUCT_NAME") ?? "Game"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;

        // No browser: the URL is recorded in EngineLoop.OpenedUrls.
        public static void OpenURL(string url) { EngineLoop.OpenedUrls.Add(url); }

        // There is no advertising identifier on this player: the request is refused and the callback is not called.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

        internal static void RaiseLowMemory() { lowMemory?.Invoke(); }
        internal static void Reset() { targetFrameRate = -1; lowMemory = null; }
    }
}
