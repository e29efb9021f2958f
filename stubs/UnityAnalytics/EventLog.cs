// Helper with no vendor counterpart, shared by the analytics stand-ins (Unity Analytics, Google Analytics v4, AppsFlyer): one line per event sent.
using System.IO;
using UnityEngine;

internal static class EventLog
{
    static readonly object gate = new object();

    /// <summary>Appends "source TAB name TAB values-as-JSON" to the named file in Application.persistentDataPath.</summary>
    internal static void Append(string file, string source, string name, object values)
    {
        string line = source + "\t" + name + "\t" + MiniJSON.Json.Serialize(values) + "\n";
        lock (gate)
            File.AppendAllText(Path.Combine(Application.persistentDataPath, file), line);
    }
}
