using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

/// <summary>
/// Disk cache keyed by filename. Each entry has a ".data" body and a ".info" JSON metadata file.
/// Entries are evicted least-recently-used first when capacity is positive. Only capacity -1 is
/// documented as unlimited; with capacity 0 or below no LRU list is kept and nothing is ever
/// evicted.
/// </summary>
public class DownloadCache
{
    public const string DATA_FILE_EXT = ".data";
    private const string RESOURCE_URI_PROTOCOL = "res:";

    private string name;
    private int capacity;
    private bool encrypted;

    private Dictionary<string, PendingRequest> pendingFetches = new Dictionary<string, PendingRequest>();
    private Dictionary<string, System.WeakReference> textureCache = new Dictionary<string, WeakReference>();

    /// Init download cache.
    /// Will clean old entries if the capacity is exceeded.
    /// Simply stale entries will be refetched.
    /// 
    /// @param name - name of sub-folder cache will live, (stored in application temp directory)
    /// @param maxCachedFileCount - max number of entries to hold (-1 for unlimited)
    public DownloadCache(string name, bool useTemporaryCache = true, int maxCachedFileCount = -1, bool encrypt = false)
    {
        this.name = name;
        this.capacity = maxCachedFileCount;
        encrypted = encrypt;
        // cachePath always ends in "/", and GetPath and Init build and strip filenames by plain
        // string concatenation against it.
        string cacheDir = useTemporaryCache ? GetTemporaryCacheDirectory() : GetPersistantDataDirectory();
        cachePath = cacheDir + "/" + this.name + "/";
        Init();
        // Clean has to run after Init, because Init builds the LRU list and can leave more entries
        // than capacity.
        Clean();
    }

    public string cachePath { get; private set; }

    /// <summary>
    /// Number of CacheFileInfos in our hash (files may not exist)
    /// </summary>
    public int FileCount { get { return filesDict.Count; } }

    /// <summary>
    /// Files in cacheDirectory may not actually exist, be a subset of this
    /// </summary>
    public IEnumerable<string> FileNames { get { return filesDict.Keys; } }


    /// <summary>
    /// Makes sure the cache directory exists
    /// </summary>
    /// <returns></returns>
    private bool EnsureDirectory()
    {
        try
        {
            if (!Directory.Exists(cachePath))
                Directory.CreateDirectory(cachePath);
            return true;
        }
        catch
        {
            // ignored
        }
        return false;
    }

    /// <summary>
    /// Get directory path for a temporary cache directory
    /// </summary>
    /// <returns></returns>
    public static string GetTemporaryCacheDirectory()
    {
        return android.app.Activity.current.getCacheDir();
    }

    public static string GetPersistantDataDirectory()
    {
        return android.app.Activity.current.getFilesDir();
    }

    /// <summary>
    /// Get cache path of specified filename
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public string GetPath(string filename)
    {
        return cachePath + filename + DATA_FILE_EXT;
    }

    /// <summary>
    /// Makes initial hash of files in our cache directory
    /// </summary>
    private void Init()
    {
        // tbh not really sure theyre any benefit to precaching file hash
        filesDict = new Dictionary<string, CacheFileInfo>(capacity != -1 ? capacity : 1);
        if (capacity > 0)
        {
            // lru queue
            filesLru = new LinkedList<CacheFileInfo>();
        }

        // init from files in cache dir
        try
        {
            // A missing directory leaves the cache empty. The directory is created lazily, through
            // EnsureDirectory, before the first write.
            if (Directory.Exists(cachePath))
            {
                // find data files
                foreach (string dataPath in Directory.GetFiles(cachePath, "*", SearchOption.TopDirectoryOnly))
                {
                    // ignore other file types
                    if (!DraranorString.EndsWith(dataPath, DATA_FILE_EXT))
                        continue;

                    // strip filename
                    int filenameLen = dataPath.Length - cachePath.Length - DATA_FILE_EXT.Length;
                    // Example: with cachePath "/c/x/" and dataPath "/c/x/ab.data", length 13 - 5 -
                    // 5 = 3, which gives "ab".
                    CacheFileInfo cfi = new CacheFileInfo(dataPath.Substring(cachePath.Length, filenameLen));

                    // load meta
                    cfi.LoadMeta(cachePath, encrypted);

                    filesDict.Add(cfi.filename, cfi);
                }

                // if caching, trim a bit
                if (capacity > 0)
                {
                    // assumes OS ticks access times (lastmodified should be ticked for compat)
                    SortedList<DateTime, CacheFileInfo> sortedFiles = new SortedList<DateTime, CacheFileInfo>(new DescendedDateComparer());
                    foreach (CacheFileInfo cfi in filesDict.Values)
                    {
                        DateTime atime = File.GetLastAccessTimeUtc(GetPath(cfi.filename));
                        sortedFiles.Add(atime, cfi);
                    }
                    // add ordered list to lru queue
                    foreach (CacheFileInfo cfi in sortedFiles.Values)
                    {
                        cfi.lruNode = filesLru.AddFirst(cfi);
                    }
                }
            }
        }
        catch
        {
            /* ignored */
        }
    }

    /// <summary>
    /// Trim cache if exceeds capacity
    /// </summary>
    private void Clean()
    {
        if (filesLru == null)
            return;

        // Each RemoveFile call shrinks filesLru by one, so the loop always ends.
        while (filesLru.Count > capacity)
        {
            // dispose of oldest files
            RemoveFile(filesLru.First.Value);
        }
    }


    ////////////////////////////////////////////////////////////////////////////////
    // Files

    /// <summary>
    /// All info about the file should be stored separately
    /// </summary>
    public class CacheFileInfo
    {
        public const string FILE_EXT = ".info";

        public string filename;
        public string uri; // may differ from responseUrl
        public string responseUri;
        public string contentType;
        public DateTime expiry;
        public DateTime lastModified = DateTime.MinValue;
        public bool bExpires;
        public string etag;
        public int partialStart;
        public int partialEnd;
        public int length;

        /// <summary>
        /// Node belonging to LRU queue, maybe null if the owner does not use LRU (not cooperative but whatever)
        /// </summary>
        public LinkedListNode<CacheFileInfo> lruNode;

        public CacheFileInfo(string filename)
        {
            this.filename = filename;
            bExpires = false;
        }

        public void SaveMeta(string path, bool encrypted)
        {
            // Fields holding their default value are left out of the JSON. LoadMeta then leaves
            // those fields at their defaults, so a round trip keeps the same state.
            Dictionary<string, object> dict = new Dictionary<string, object>(1);

            if (uri != null)
                dict.Add("uri", uri);
            if (responseUri != null)
                dict.Add("responseUri", responseUri);
            if (contentType != null)
                dict.Add("contentType", contentType);
            if (bExpires)
                dict.Add("expires", DraranorHttp.DateString(expiry));
            if (etag != null)
                dict.Add("etag", etag);
            if (lastModified > DateTime.MinValue)
                dict.Add("lastModified", DraranorHttp.DateString(lastModified));

            if (length != 0)
                dict.Add("length", length);
            if (partialStart != 0)
                dict.Add("partialStart", partialStart);
            if (partialEnd != 0)
                dict.Add("partialEnd", partialEnd);

            try
            {
                Persist.WriteAllText(path + filename + FILE_EXT, Json.Serialize(dict), encrypted);
            }
            catch
            {
                /* ignored */
            }
        }

        public void LoadMeta(string path, bool encrypted)
        {
            string file = path + filename + FILE_EXT;
            if (!File.Exists(file))
                return;

            try
            {
                // MiniJSON returns whole numbers as long, which is why numeric fields are unboxed
                // as long before being narrowed to int. Any other type throws, and the catch then
                // keeps the fields already read.
                Dictionary<string, object> dict = Json.Deserialize(Persist.ReadAllText(file, encrypted)) as Dictionary<string, object>;
                object obj;
                if (dict.TryGetValue("uri", out obj))
                    uri = obj as string;
                if (dict.TryGetValue("responseUri", out obj))
                    responseUri = obj as string;
                if (dict.TryGetValue("contentType", out obj))
                    contentType = obj as string;
                // An expiry stored as a long is read as a Windows file time. SaveMeta always
                // writes a date string.
                if (dict.TryGetValue("expires", out obj))
                {
                    bExpires = true;
                    if (obj is String)
                        DraranorHttp.TryParseDate(obj as string, out expiry);
                    else if (obj is long)
                        expiry = DateTime.FromFileTimeUtc((long)obj);
                }
                if(dict.TryGetValue("etag", out obj))
                    etag = obj as string;
                if (dict.TryGetValue("lastModified", out obj))
                    DraranorHttp.TryParseDate(obj as string, out lastModified);
                if (dict.TryGetValue("length", out obj))
                    length = (int)(long)obj;
                if (dict.TryGetValue("partialStart", out obj))
                    partialStart = (int)(long)obj;
                if (dict.TryGetValue("partialEnd", out obj))
                    partialEnd = (int)(long)obj;
            }
            catch
            {
                /* ignored */
            }
        }

        /// <summary>
        /// A file may have expired if cache-control specified max-age
        /// </summary>
        /// <returns></returns>
        public bool HasExpired()
        {
            return bExpires && DateTime.UtcNow >= expiry;
        }

        /// <summary>
        /// Try to convert range ends to bytes, with end defaulting to length-1 if not specified
        /// </summary>
        /// <returns>If there is enough information to build range slice</returns>
        public bool TryConvertRange(ref int start, ref int end)
        {
            if (start < 0 || end < 0)
                return false;

            // if end not specified default to end of file
            if (end == 0)
            {
                if (length == 0)
                    return false;
                end = length - 1;
            }
            else if (length > 0 && end >= length)
                end = length - 1;

            return end >= start;
        }

        public bool CanSatisfyRange(int start, int end)
        {
            // An entry with partialStart and partialEnd both 0 counts as a whole file and
            // satisfies any range. A stored partial entry that starts at byte 0 and ends at byte 0
            // is treated the same way.
            return (partialStart == 0 && partialEnd == 0) ||
                    (TryConvertRange(ref start, ref end) &&
                    partialStart <= start &&
                    end <= partialEnd);
        }
    }

    /// <summary>
    /// Cache of known files
    /// </summary>
    private Dictionary<string, CacheFileInfo> filesDict;

    /// <summary>
    /// Un-ordered queue of files, least-recently used ones at the begining, oldest ones at the end
    /// </summary>
    private LinkedList<CacheFileInfo> filesLru;

    /// <summary>
    /// Event for any actions before files are removed
    /// </summary>
    public Action<string> onRemoveFile;

    /// <summary>
    /// Call to retrieve cache information on a file. (Can differ from uri querys)
    /// </summary>
    /// <param name="name"> The name of the cache (or uri if <paramref name="getHash"/> is set)</param>
    /// <param name="getHash">Hash group will use filename that may match other calls where this file was fetched with a different uri</param>
    /// <returns>Has file info or null</returns>
    public CacheFileInfo GetFileInfo(string name, bool getHash = false)
    {
        string hashName = getHash ? GetHashFromUri(name) : name;
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(hashName, out cfi))
            return cfi;
        return null;
    }

    /// <summary>
    /// Touches a CFI to make it most-recently-used
    /// </summary>
    /// <param name="cfi"></param>
    private void SetFileUsed(CacheFileInfo cfi)
    {
        if (filesLru == null)
            return;

        // lruNode is reused rather than reallocated, so the node that RemoveFile later removes is
        // still the one in the list.
        filesLru.Remove(cfi.lruNode);
        filesLru.AddLast(cfi.lruNode);
    }

    /// <summary>
    /// Touches a CFI to make it most-recently-used, and creates it if it does not exist
    /// </summary>
    /// <param name="name">cache name</param>
    public CacheFileInfo SetFileUsed(string name)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(name, out cfi))
        {
            SetFileUsed(cfi);
        }
        else
        {
            cfi = new CacheFileInfo(name); 
            filesDict.Add(cfi.filename, cfi);
            if (filesLru != null)
            {
                // Clean can evict entries, but never this one, because the entry just added sits
                // at the back while eviction takes from the front.
                cfi.lruNode = filesLru.AddLast(cfi);

                // flush old entries
                Clean();
            }
        }
        return cfi;
    }

    /// <summary>
    /// Removes a CFI from memory and cache directory
    /// </summary>
    /// <param name="cfi"></param>
    private void RemoveFile(CacheFileInfo cfi)
    {
        string path = GetPath(cfi.filename);

        // notify
        if (onRemoveFile != null)
        {
            onRemoveFile(path);
        }

        // remove from cache
        if (cfi.lruNode != null)
            filesLru.Remove(cfi.lruNode);
        // The onRemoveFile handler runs before the entry is dropped from memory and before the
        // files are deleted, so it can still read the data path.
        filesDict.Remove(cfi.filename);

        // remove from file system
        try
        {
            if (File.Exists(path))
                File.Delete(path);
            if (File.Exists(path + CacheFileInfo.FILE_EXT))
                File.Delete(path + CacheFileInfo.FILE_EXT);
        }
        catch
        {
            /* ignored */
        }
    }

    /// <summary>
    /// Removes a cache entry and file if it exists
    /// </summary>
    /// <param name="name"></param>
    public void RemoveFile(string name)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(name, out cfi))
            RemoveFile(cfi);
    }


    /// <summary>
    /// Copy a file from persistent storage into our cache
    /// (in case user could copy file in like mods)
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="origin"></param>
    public void CopyFrom(string filename, string origin)
    {
        string filePath = GetPath(filename);
        try
        {
            // remove any old info files
            if (File.Exists(filePath + CacheFileInfo.FILE_EXT))
                File.Delete(filePath + CacheFileInfo.FILE_EXT);

            EnsureDirectory();

            File.Copy(origin, filePath, true);
            SetFileUsed(filename);
        }
        catch
        {
            /* ignored */
        }
    }

    /// <summary>
    /// Copy a file from the download cache 
    /// (users may want to share files, or download to export path)
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="dest"></param>
    public void CopyTo(string filename, string dest)
    {
        try
        {
            File.Copy(GetPath(filename), dest, true);
            SetFileUsed(filename);
        }
        catch
        {
            /* ignored */
        }
    }


    ////////////////////////////////////////////////////////////////////////////////
    // Downloads

    /// <summary>
    /// Makes a unique filename from a uri
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    private string GetHashFromUri(string uri)
    {
        string filename;
        // The filename is 32 lowercase hex characters. The same uri always maps to the same name,
        // and a uri that differs by even one character gets a different name.
        using (MD5 md5 = MD5.Create())
        {
            byte[] data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(uri));

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
                sb.Append(data[i].ToString("x2"));

            filename = sb.ToString();
        }
        return filename;
    }

    /// <summary>
    /// Breakdown Cache-Control header pairs
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private Dictionary<string, string> ParseCacheControl(string value)
    {
        string[] parts = value.Split(',');
        Dictionary<string, string> headers = new Dictionary<string, string>(parts.Length);
        foreach (string part in parts)
        {
            string trimmed = part.Trim(' ', '\t').ToLowerInvariant();
            int eq = trimmed.IndexOf('=');
            if (eq >= 0)
            {
                string val = trimmed.Substring(eq + 1);
                // Empty values such as "max-age=" make val[0] throw. The caller does not catch
                // this, so a malformed header surfaces as an exception from TryStoreCacheInfo.
                if (val[0] == '"' && val[val.Length - 1] == '"')
                    val = val.Substring(1, val.Length - 2);
                headers[trimmed.Substring(0, eq)] = val;
            }
            else
                headers[trimmed] = null;
        }
        return headers;
    }

    /// <summary>
    /// Reads headers and builds cache info object.
    /// If return is false the file should not be stored.
    /// </summary>
    /// <param name="http"></param>
    /// <param name="uri"></param>
    /// <param name="filename"></param>
    private bool TryStoreCacheInfo(DraranorHttp http, string uri, string filename)
    {
        string dateHeader = http.response.GetResponseHeader("Date");
        // A missing or unparsable Date header falls back to the local clock, so max-age then
        // counts from when the response is handled.
        if (dateHeader == null || !DraranorHttp.TryParseDate(dateHeader, out DateTime date))
            date = DateTime.UtcNow;

        bool shouldCache = false;
        bool needValidate = false;
        // This flag is stored in bExpires. True means the entry has an expiry time; when max-age
        // or Expires does not supply one, the expiry stays at DateTime.MinValue, which has already
        // passed.
        bool immutable = true;
        DateTime expires = DateTime.MinValue;

        // Cache-Control overrides to Expires
        string _cacheControl = http.response.GetResponseHeader("Cache-Control");
        if (!string.IsNullOrEmpty(_cacheControl))
        {
            // set from cache-control
            Dictionary<string, string> cacheControl = ParseCacheControl(_cacheControl);
            shouldCache = cacheControl.ContainsKey("public") || cacheControl.ContainsKey("private");

            string maxAge;
            if (cacheControl.TryGetValue("max-age", out maxAge))
            {
                shouldCache = true;
                needValidate = true;
                // Note: ignoring request age per comments saying should only be within a few seconds
                if (ulong.TryParse(maxAge, out ulong _sec))
                    expires = date.AddSeconds(_sec);
            }

            // An "immutable" directive clears the flag, so the entry is never considered expired.
            if (cacheControl.ContainsKey("immutable"))
                immutable = false;

            if (cacheControl.ContainsKey("no-cache") ||
                cacheControl.ContainsKey("must-revalidate") ||
                cacheControl.ContainsKey("no-store"))
            {
                shouldCache = false;
            }
        }
        // Expires is read only when there is no Cache-Control header, or when Cache-Control
        // allowed caching without giving a max-age.
        if (string.IsNullOrEmpty(_cacheControl) || (shouldCache && !needValidate))
        {
            // use expires
            string expiry = http.response.GetResponseHeader("Expires");
            if (!string.IsNullOrEmpty(expiry))
            {
                shouldCache = true;
                if (DraranorHttp.TryParseDate(expiry, out expires))
                {
                    // If it is outside about a year out, don't bother (probably a missconfigured server)
                    immutable = expires < DateTime.UtcNow.AddDays(365);
                }
            }
        }

        if (!shouldCache)
        {
            // A response that must not be cached also drops any entry already stored under this
            // name.
            RemoveFile(filename);
            return false;
        }

        // check partial:
        System.Net.HttpStatusCode scode = http.response.StatusCode;
        int partialStart = 0, partialEnd = 0, length = 0;
        if (scode == System.Net.HttpStatusCode.PartialContent)
        {
            try
            {
                System.Globalization.NumberStyles style = System.Globalization.NumberStyles.None;
                // Content-Range, e.g. 'bytes start-end/length'
                string partial = http.response.GetResponseHeader("Content-Range");
                // The offset 6 skips the "bytes " prefix. Example: "bytes 0-99/200" gives start 0,
                // end 99, length 200. A length of "*" leaves length at 0, meaning unknown.
                int partialMid = partial.IndexOf('-', 6); // chars before mid will be 'bytes ' (6) then 'start'
                int partialSlash = partial.IndexOf('/', partialMid); // chars after mid will be end char, end of end char is '/len'
                partialStart = int.Parse(partial.Substring(6, partialMid - 6), style);
                partialEnd = int.Parse(partial.Substring(partialMid + 1, partialSlash - partialMid - 1), style);
                string _length = partial.Substring(partialSlash + 1);
                if(_length != "*")
                    length = int.Parse(_length, style);

                // sanity checks
                if (partialEnd < partialStart)
                    return false;
                // An end byte at or past the total length is rejected, because offsets are
                // zero-based.
                if (length != 0 && length <= partialEnd)
                    return false;
            }
            catch
            {
                return false;
            }
        }

        EnsureDirectory();

        // update cache info
        CacheFileInfo cfi = SetFileUsed(filename);
        cfi.uri = uri;

        string _responseUri = http.response.ResponseUri.ToString();
        if (_responseUri != uri)
            cfi.responseUri = _responseUri;

        if (http.response.ContentType != null)
            cfi.contentType = http.response.ContentType;
        // On a 304 the stored Last-Modified is kept unless the response supplies a new one.
        if (scode != System.Net.HttpStatusCode.NotModified)
            cfi.lastModified = DateTime.MinValue; // always replace, next if will only execute on 200

        string lastMod = http.response.GetResponseHeader("Last-Modified");
        if (!string.IsNullOrEmpty(lastMod))
            DraranorHttp.TryParseDate(lastMod, out cfi.lastModified);

        string _etag = http.response.GetResponseHeader("ETag");
        if (!string.IsNullOrEmpty(_etag))
            cfi.etag = _etag;

        cfi.bExpires = immutable;
        cfi.expiry = expires;

        if (scode == System.Net.HttpStatusCode.PartialContent)
        {
            // if partial response update range
            cfi.partialStart = partialStart;
            cfi.partialEnd = partialEnd;
            cfi.length = length;
        }
        else if (scode != System.Net.HttpStatusCode.NotModified)
        {
            // otherwise this is an entire file swath, update
            cfi.partialStart = 0;
            cfi.partialEnd = 0;
            // ContentLength is -1 when the server does not send the header, and that value is
            // stored as the length.
            cfi.length = (int)http.response.ContentLength;
        }

        // Metadata is saved before the body is written, so a failed body write can leave a .info
        // file with no .data file.
        cfi.SaveMeta(cachePath, encrypted);

        return true;
    }

    /// <summary>
    /// Http response has valid partial content
    /// </summary>
    /// <returns></returns>
    private bool IsValidPartial(DraranorHttp http)
    {
        if (http.response == null || http.response.StatusCode != System.Net.HttpStatusCode.PartialContent)
            return false;

        string contentRange = http.response.GetResponseHeader("Content-Range");
        return contentRange != null && DraranorString.StartsWith(contentRange, "bytes ");
    }

    /// <summary>
    /// Attempts to fetch a uri and save results in cache
    /// </summary>
    /// <param name="filename"> cache filename, use to associate cache entry with differing uris</param>
    /// <param name="uri"> uri to fetch. this is used to persist the cache entry info </param>
    /// <param name="onCompletion"></param>
    private void FetchToCache(string filename, string uri, int rangeStart, int rangeEnd, Action<DraranorHttp, bool> onCompletion)
    {
        // build request but check cache-control first
        CacheFileInfo cacheInfo;
        PendingRequest req;
        bool cacheCanSatisfy = false;

        // skip if we have un-expired info already
        if (filesDict.TryGetValue(filename, out cacheInfo))
        {
            // be mindful of range requests:
            bool coverRange = cacheInfo.CanSatisfyRange(rangeStart, rangeEnd);
            cacheCanSatisfy = coverRange;
            // A cached range that is stored but expired falls through to a conditional request,
            // and cacheCanSatisfy lets a 304 serve the stored bytes.
            if (coverRange && !cacheInfo.HasExpired())
            {
                // treat as 200 send bytes back
                try
                {
                    SetFileUsed(cacheInfo);
                    onCompletion(null, true);
                }
                catch
                {
                    /* ignored */
                }
                return;
            }
        }

        // check if one is not already pending
        if (pendingFetches.TryGetValue(filename, out req))
        {
            // simply add to listeners
            req.onCompletion += onCompletion;
            return;
        }

        // queue a new one
        req = new PendingRequest();
        req.onCompletion += onCompletion;
        pendingFetches.Add(filename, req);

        // create http request
        System.Net.HttpWebRequest webReq = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
        webReq.Method = "GET";
        // if we have an old one, ask for update if modified
        if (cacheCanSatisfy)
        {
            if (cacheInfo.lastModified > DateTime.MinValue)
                webReq.IfModifiedSince = cacheInfo.lastModified;
            if (cacheInfo.etag != null)
                webReq.Headers.Add("If-None-Match", cacheInfo.etag);
        }
        if (rangeStart != 0 || rangeEnd != 0)
        {
            // check range
            if (rangeEnd == 0)
                webReq.AddRange(rangeStart);
            else
                webReq.AddRange(rangeStart, rangeEnd);
        }

        // handle request
        req.http = DraranorHttp.Request(webReq);

        req.http.onResponse = http =>
        {
            // The entry is removed first, so callbacks that start a new fetch of the same file
            // queue a new request instead of joining this finished one.
            pendingFetches.Remove(filename);

            // fix response if partial loaded and bytes are valid
            if (http.errorMessage != null && IsValidPartial(http))
            {
                http.errorMessage = null;
            }

            // No error, some data
            if (http.errorMessage == null && (http.bytes != null || http.text != null))
            {
                try
                {
                    // store cache info if possible
                    // this func checks range and handles requests
                    if (TryStoreCacheInfo(http, uri, filename))
                    {
                        EnsureDirectory();

                        if (http.bytes != null)
                            Persist.WriteAllBytes(GetPath(filename), http.bytes, encrypted);
                        else
                            Persist.WriteAllText(GetPath(filename), http.text, encrypted);
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError("WebCache: exception storing cache: " + e.Message);
                }

                // complete
                req.onCompletion(http, false);
            }
            else if (cacheInfo != null)
            {
                // patch info on 304:
                if (http.response != null && http.response.StatusCode == System.Net.HttpStatusCode.NotModified)
                    TryStoreCacheInfo(http, uri, filename);

                // Any failure with a stored entry, not only a 304, falls back to the cached bytes
                // when they cover the range.
                req.onCompletion(null, cacheCanSatisfy);
            }
            else
            {
                req.onCompletion(null, false);
            }
        };
    }

    /// <summary>
    /// Uri matches resource protocol, i.e. should not attempt unity or http transfer on it.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    private bool IsResourceUri(string uri) { return DraranorString.StartsWith(uri, RESOURCE_URI_PROTOCOL); }

    /// <summary>
    /// Attempts to load a resource
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    private void LoadFromResources<T>(string uri, Action<T> onCompletion) where T : UnityEngine.Object
    {
        string resourcePath = uri.Substring(RESOURCE_URI_PROTOCOL.Length);

        ResourceRequest req = UnityEngine.Resources.LoadAsync<T>(resourcePath);
        Global.After(req, () => onCompletion(req.asset as T));
    }


    /// <summary>
    /// Fetch content at the given uri, will serve cached bytes
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    public void FetchBytes(string uri, Action<byte[]> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<TextAsset>(uri, asset =>
            {
                onCompletion(asset != null ? asset.bytes : null);
            });
            return;
        }

        FetchBytes(GetHashFromUri(uri), uri, onCompletion);
    }

    /// <summary>
    /// Fetch content at the given uri with given cache filename
    /// </summary>
    /// <param name="filename">cache file to name, defaults to hash of uri if not uses</param>
    /// <param name="uri">uri to fetch, should be a complete uri, it will store response uri and do some misty logic with this name</param>
    /// <param name="onCompletion"></param>
    public void FetchBytes(string filename, string uri, Action<byte[]> onCompletion)
    {
        // The callback flag true means "read from disk". Otherwise the bytes come straight from
        // the response, whether or not they were stored.
        FetchToCache(filename, uri, 0, 0, (http, useCached) =>
        {
            if (useCached)
                Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
            else if (http != null)
                onCompletion(http.bytes);
            else
                onCompletion(null);
        });
    }

    /// <summary>
    /// Fetch byte range from cache, (http queries will stream more than just a slice)
    /// </summary>
    /// <param name="filename">filename to cache file under, will be a hash of uri if not specified</param>
    /// <param name="uri">uri to fetch</param>
    /// <param name="rangeStart">first byte in range</param>
    /// <param name="rangeEnd">last byte in range, avoid as 0 (or use length of file if you know it)</param>
    /// <param name="onCompletion">returns bytes requested, webcache will return whole file if not specifying proper http partial protocol responses</param>
    public void FetchBytes(string filename, string uri, int rangeStart, int rangeEnd, Action<byte[]> onCompletion)
    {
        if(filename == null)
            filename = GetHashFromUri(uri);

        FetchToCache(filename, uri, rangeStart, rangeEnd, (http, useCached) =>
        {
            int start = rangeStart, end = rangeEnd;
            byte[] ret;
            if (useCached)
            {
                if (rangeStart == 0 && rangeEnd == 0) // i.e. not specified
                    Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
                else if (filesDict[filename].TryConvertRange(ref start, ref end))
                    Persist.ReadByteRangeAsync(GetPath(filename), start, end - start + 1, onCompletion);
                else
                    onCompletion(null);
            }
            else if (http != null && http.bytes != null)
            {
                // A 206 response is returned as is, and may be wider than the requested range. A
                // 200 response is sliced locally to the requested range.
                if ((rangeStart == 0 && rangeEnd == 0) || http.response.StatusCode == System.Net.HttpStatusCode.PartialContent)
                    onCompletion(http.bytes);
                else
                {
                    ret = null;
                    if (filesDict[filename].TryConvertRange(ref start, ref end))
                    {
                        ret = new byte[end - start + 1];
                        Array.ConstrainedCopy(http.bytes, start, ret, 0, ret.Length);
                    }
                    // return slice
                    onCompletion(ret);
                }
            }
            else
                onCompletion(null);
        });
    }


    /// <summary>
    /// Fetch text at the specified uri
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    public void FetchText(string uri, Action<string> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<TextAsset>(uri, asset =>
            { 
                onCompletion(asset != null ? asset.text : null);
            });
            return;
        }

        FetchText(GetHashFromUri(uri), uri, onCompletion);
    }

    /// <summary>
    /// Fetch text at the specified known (cached) uri, with a cache name
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    public void FetchText(string filename, string uri, Action<string> onCompletion)
    {
        FetchToCache(filename, uri, 0, 0, (http, useCached) =>
        {
            if (useCached)
                Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
            else if (http != null)
                onCompletion(http.text);
            else
                onCompletion(null);
        });
    }

    /// <summary>
    /// Read text from cache by filename if expiry has not been hit
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="onCompletion"></param>
    public void FetchCachedText(string filename, Action<string> onCompletion)
    {
        CacheFileInfo cfi;
        // CanSatisfyRange(0, 0) accepts any whole-file entry and checks no expiry, so stale text
        // is returned as well.
        if (filesDict.TryGetValue(filename, out cfi) && cfi.CanSatisfyRange(0, 0))
        {
            Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
        }
        else
            onCompletion(null);
    }

    /// <summary>
    /// Fetch byte content from cache
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    public void FetchSprite(string uri, Action<Sprite> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<Sprite>(uri, onCompletion);
            return;
        }

        FetchSprite(GetHashFromUri(uri), uri, onCompletion);
    }

    /// <summary>
    /// Fetch sprite by content at given uri and specified cache name
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="uri"></param>
    /// <param name="onCompletion"></param>
    public void FetchSprite(string filename, string uri, Action<Sprite> onCompletion)
    {
        // look in memory cache
        if (textureCache.TryGetValue(uri, out WeakReference wr))
        {
            // Unity's overloaded null check catches a destroyed texture whose managed object is
            // still referenced.
            if (wr.Target is Texture2D tex && tex != null)
            {
                onCompletion(CreateSprite(tex));
                return;
            }
            textureCache.Remove(uri);
        }

        // not in memory cache, fetch
        FetchBytes(filename, uri, bytes =>
        {
            if (bytes == null)
            {
                onCompletion(null);
                return;
            }

            // The 2x2 size is a placeholder, because LoadImage resizes the texture to the decoded
            // image.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);

            // check again (gui threads maybe?)
            if (textureCache.TryGetValue(uri, out WeakReference wr2))
            {
                onCompletion(CreateSprite(wr2.Target as Texture2D));
                return;
            }

            textureCache.Add(uri, new WeakReference(tex, false));

            onCompletion(CreateSprite(tex));
        });
    }

    /// <summary>
    /// Load sprite synchronously
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static Sprite LoadSprite(byte[] bytes)
    {
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);
        return CreateSprite(tex);
    }

    /// <summary>
    /// Create a sprite from a texture
    /// </summary>
    /// <param name="tex"></param>
    /// <returns></returns>
    public static Sprite CreateSprite(Texture2D tex)
    {
        Rect rect = new Rect(0, 0, tex.width, tex.height);
        Vector2 pivot = Vector2.zero;
        // The pivot is the bottom-left corner, and the rect covers the whole texture.
        return Sprite.Create(tex, rect, pivot);
    }


    /// <summary>
    /// Descending date comparer
    /// </summary>
    private class DescendedDateComparer : IComparer<DateTime>
    {
        public int Compare(DateTime x, DateTime y)
        {
            // Reversing the default comparison sorts newer dates first.
            return -Comparer<DateTime>.Default.Compare(x, y);
        }
    }

    /// <summary>
    /// An http request may have multiple listeners and coordinate with cache info
    /// </summary>
    private class PendingRequest
    {
        public DraranorHttp http;
        public Action<DraranorHttp, bool> onCompletion;
    }

}
