using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// File reads and writes for the save game, the missions user and the download and bundle caches.
/// A save with backup writes the new data to the .tmp file, keeps the current .dat as .old and then
/// moves .tmp into place, so whichever step a crash interrupts, a whole copy remains; a load tries
/// .dat, then .tmp, then .old. The encrypted flag selects no cipher: the first commit holds no key,
/// so every file is written as it is.
/// </summary>
public static class Persist
{
    public delegate void SaveDataHandler(Stream output);

    /// <summary>
    /// Returns false, or throws, when the data is unreadable; either makes the load fall back.
    /// </summary>
    public delegate bool LoadDataHandler(Stream input);

    /// <summary>
    /// Background writes run one at a time in call order, so an older save never lands after a
    /// newer one.
    /// </summary>
    static Task<bool> writeQueue = Task.FromResult(true);
    static readonly object writeLock = new object();

    #region Saves with backup

    /// <summary>
    /// The handler runs at once on the calling thread, so it sees the data as it is now; only the
    /// disk work is done in the background. Returns false when the handler failed, otherwise true
    /// for a write that was started.
    /// </summary>
    public static bool SaveDataWithBackup(string dat, string tmp, string old, SaveDataHandler handler, bool encrypted)
    {
        byte[] bytes = Serialize(handler);
        if (bytes == null)
        {
            return false;
        }
        QueueWrite(() => WriteWithBackup(dat, tmp, old, bytes));
        return true;
    }

    /// <summary>
    /// Returns only when the file is in place (after any earlier queued write), and reports whether
    /// it got there.
    /// </summary>
    public static bool SaveDataWithBackupSync(string dat, string tmp, string old, SaveDataHandler handler, bool encrypted)
    {
        byte[] bytes = Serialize(handler);
        if (bytes == null)
        {
            return false;
        }
        return QueueWrite(() => WriteWithBackup(dat, tmp, old, bytes)).Result;
    }

    /// <summary>
    /// Waits for queued writes first, so a load reads what the last save wrote.
    /// </summary>
    public static bool LoadDataOrBackup(string dat, string tmp, string old, LoadDataHandler handler, bool encrypted)
    {
        WaitForWrites();
        return LoadDataFromPath(dat, handler, encrypted)
            || LoadDataFromPath(tmp, handler, encrypted)
            || LoadDataFromPath(old, handler, encrypted);
    }

    static byte[] Serialize(SaveDataHandler handler)
    {
        try
        {
            using (MemoryStream stream = new MemoryStream())
            {
                handler(stream);
                return stream.ToArray();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    static Task<bool> QueueWrite(Func<bool> write)
    {
        lock (writeLock)
        {
            writeQueue = writeQueue.ContinueWith(previous => write(), TaskScheduler.Default);
            return writeQueue;
        }
    }

    static void WaitForWrites()
    {
        Task<bool> pending;
        lock (writeLock)
        {
            pending = writeQueue;
        }
        pending.Wait();
    }

    static bool WriteWithBackup(string dat, string tmp, string old, byte[] bytes)
    {
        try
        {
            CreateFolderFor(dat);
            using (FileStream stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(true);
            }
            if (File.Exists(dat))
            {
                File.Move(dat, old, true);
            }
            File.Move(tmp, dat);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion

    #region Single files

    public static bool SaveDataToPath(string path, SaveDataHandler handler, bool encrypted)
    {
        try
        {
            CreateFolderFor(path);
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                handler(stream);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool LoadDataFromPath(string path, LoadDataHandler handler, bool encrypted)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return handler(stream);
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Throws on failure; the callers catch.
    /// </summary>
    public static void WriteAllBytes(string path, byte[] bytes, bool encrypted)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static void WriteAllText(string path, string text, bool encrypted)
    {
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Null when the file cannot be read.
    /// </summary>
    public static byte[] ReadAllBytes(string path, bool encrypted)
    {
        try
        {
            return File.ReadAllBytes(path);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string ReadAllText(string path, bool encrypted)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception)
        {
            return null;
        }
    }

    #endregion

    #region Asynchronous reads

    /// <summary>
    /// The file is read on a worker thread and the callback runs on the main thread, with null when
    /// the read failed. The returned instruction can be yielded on to wait for the callback.
    /// </summary>
    public static YieldInstruction ReadAllBytesAsync(string path, Action<byte[]> callback, bool encrypted)
    {
        return Deliver(() => ReadAllBytes(path, encrypted), callback);
    }

    public static YieldInstruction ReadAllTextAsync(string path, Action<string> callback, bool encrypted)
    {
        return Deliver(() => ReadAllText(path, encrypted), callback);
    }

    /// <summary>
    /// Gives fewer bytes when the file ends inside the range, and null when it cannot be read.
    /// </summary>
    public static YieldInstruction ReadByteRangeAsync(string path, long start, long length, Action<byte[]> callback)
    {
        return Deliver(() => ReadByteRange(path, start, length), callback);
    }

    static byte[] ReadByteRange(string path, long start, long length)
    {
        try
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                stream.Seek(start, SeekOrigin.Begin);
                byte[] bytes = new byte[length];
                int total = 0;
                int read;
                while (total < bytes.Length && (read = stream.Read(bytes, total, bytes.Length - total)) > 0)
                {
                    total += read;
                }
                if (total < bytes.Length)
                {
                    Array.Resize(ref bytes, total);
                }
                return bytes;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The read runs on a worker thread and releases Global's waiter, which runs the callback on the
    /// main thread. Without Global there is no main-thread loop to hand the result to, so the read
    /// runs at once and so does the callback.
    /// </summary>
    static YieldInstruction Deliver<T>(Func<T> read, Action<T> callback)
    {
        if (Global.instance == null)
        {
            callback(read());
            return null;
        }
        T result = default(T);
        Coroutine waiter;
        Semaphore done = Global.CreateWaiter(() => callback(result), out waiter);
        Task.Run(() =>
        {
            result = read();
            Global.ReleaseWaiter(done);
        });
        return waiter;
    }

    #endregion

    static void CreateFolderFor(string path)
    {
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }
}
