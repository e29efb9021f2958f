// Stand-in for UnityEngine.SystemInfo and UnityEngine.Debug (Unity engine): device facts and the log.
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        // A random id made on first use and kept in persistentDataPath, as a device's id stays the same across runs.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (File.Exists(file)) return File.ReadAllText(file).Trim();
                string id = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, id);
                return id;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}
