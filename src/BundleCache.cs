/*
 * Keeps a directory of files under the app's cache directory, described by a JSON manifest whose
 * items carry a name, a source path, a size and an MD5. SetConfig must run first. Scan then
 * matches files on disk, each stored under its MD5 as file name, against the manifest, deletes
 * wrong-sized ones and counts what is still needed; Clean deletes files no item claims.
 * DownloadAll fetches missing items up to six at a time, checks size and MD5 before writing, and
 * chains further downloads from each completion until none are needed or one fails.
 */
using android;
using android.app;
using System.IO;

using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System;

using UnityEngine;


public class BundleCache
{
	public const string PLATFORM = "android";

	string cachePath;
	string sourceUri;

	/// <summary>
	/// One manifest entry; exists and downloading track its state in this cache.
	/// </summary>
	public struct Item
	{
		public string fullName;

		public int size;
		public string source;
		public string md5;
		public int crc;

		public bool exists;
		public bool downloading;

		public void Load (Dictionary<string, object> json)
		{
			object value;
			if (json.TryGetValue ("name", out value)) {
				fullName = value as string;
			}
			if (json.TryGetValue ("src", out value)) {
				source = value as string;
			}
			if (json.TryGetValue ("size", out value)) {
				// MiniJSON yields whole numbers as long, so the boxed value is unboxed as long
				// before narrowing to int.
				size = (int)(long)value;
			}
			if (json.TryGetValue ("md5", out value)) {
				md5 = value as string;
			}
			if (json.TryGetValue ("crc", out value)) {
				crc = (int)(long)value;
			}
			// Without a src field, the item's name is used as its relative download path.
			if (string.IsNullOrEmpty (source)) {
				source = fullName;
			}
		}
	}

	Item[] items;
	Dictionary<string, int> itemLookup;

	/// <summary>
	/// Bytes and items still to fetch; they start at the manifest totals and drop as Scan finds
	/// files or downloads finish, and IsReady waits for neededItems to reach zero.
	/// </summary>
	int neededSize;
	int neededItems;
	bool scanned;

	/// <summary>
	/// Names of files Scan found on disk that match no item's MD5; Clean deletes them.
	/// </summary>
	string[] unused;

	const int MAX_CONCURRENT_DOWNLOADS = 6;
	List<DraranorHttp> currentReq = new List<DraranorHttp> (MAX_CONCURRENT_DOWNLOADS);

	/// <summary>
	/// Set by DownloadAll; SendCompletionResult calls it at most once and then clears it.
	/// </summary>
	Action<bool> completionHandler;

	bool pauseDownload;

	public BundleCache (string name)
	{
		// Ends with a slash so an MD5 file name can be appended directly.
		cachePath = GetParentDirectory () + '/' + name + '/';
	}

	public void SetConfig (string config, string defaultUri = null)
	{
		sourceUri = defaultUri;

		// Resets all state from any earlier manifest, including what Scan found, so Scan must run
		// again afterwards.
		items = null;
		itemLookup = null;
		neededSize = 0;
		neededItems = 0;
		scanned = false;

		unused = null;

		Dictionary<string, object> json = MiniJSON.Json.Deserialize (config) as Dictionary<string, object>;
		object value;

		if (json.TryGetValue ("src", out value)) {
			sourceUri = value as string;
		}

		if (json.TryGetValue ("items", out value)) {
			List<object> jsonItems = value as List<object>;
			int itemCount = jsonItems.Count;

			items = new Item[itemCount];
			itemLookup = new Dictionary<string, int> (itemCount);

			neededSize = 0;
			neededItems = itemCount;

			for (int i = 0; i < itemCount; ++i) {

				items[i].Load (jsonItems[i] as Dictionary<string, object>);

				neededSize += items [i].size;
				// Add throws if two items share a name.
				itemLookup.Add (items [i].fullName, i);
			}
		}
	}

	public static string GetParentDirectory ()
	{
		return Activity.current.getCacheDir ();
	}

	public bool Exists ()
	{
		return Directory.Exists (cachePath);
	}

	public bool IsReady ()
	{
		return items != null && neededItems == 0;
	}

	public void Scan ()
	{
		scanned = true;
		if (!Directory.Exists (cachePath)) {
			return;
		}

		// Any I/O error ends the scan quietly, leaving the counts wherever they had reached.
		try {
			string[] files = Directory.GetFiles (cachePath);
			files = Array.ConvertAll (files,
				(file) => {
					// Strips the directory prefix so the names compare with the items' MD5 values.
					return file.Substring (cachePath.Length);
				}
			);

			var fileInfo = new Dictionary<string, bool> (files.Length);
			for (var i = 0; i < files.Length; ++i) {
				fileInfo.Add (files [i], false);
			}

			for (int i = 0; i < items.Length; ++i) {

				bool found;
				if (fileInfo.TryGetValue (items [i].md5, out found)) {
					string key = items[i].md5;
					fileInfo [key] = true;

					var info = new FileInfo (cachePath + key);
					// A size mismatch means the file is incomplete or different; it is deleted and
					// the item stays needed.
					if (info.Length != items[i].size) {
						File.Delete (cachePath + key);
					} else if (!items[i].exists) {
						items[i].exists = true;
						neededSize -= items[i].size;
						--neededItems;
					}
				}
			}

			var remainder = new List<string> ();
			foreach (var f in fileInfo) {
				if (!f.Value) {
					remainder.Add (f.Key);
				}
			}
			unused = remainder.ToArray ();
		} catch {
		}
	}

	public void Clean ()
	{
		try {
			// Relies on Scan having filled unused; if it is null, the loop throws and the catch
			// ignores it.
			for (var i = 0; i < unused.Length; ++i) {
				string file = unused [i];
				File.Delete (cachePath + file);
			}
			unused = null;
		} catch {
		}
	}

	public int GetRemainingDownloadSize ()
	{
		return neededSize;
	}

	bool EnsureDirectory ()
	{
		try {
			if (!Directory.Exists (cachePath)) {
				Directory.CreateDirectory (cachePath);
			}
			return true;
		} catch {
		} 
		return false;
	}

	public static string CalcMD5String (byte[] data)
	{
		using (var md5 = MD5.Create ()) {
			var hashData = md5.ComputeHash (data);
			var sild = new StringBuilder ();
			for (var i = 0; i < hashData.Length; ++i) {
				// x2 gives two lowercase hex digits per byte, so the 16-byte hash becomes 32
				// characters, the form compared with each item's md5.
				sild.Append (hashData [i].ToString ("x2"));
			}
			return sild.ToString ();
		}
	}

	public IEnumerator PopulateFromResources (string packFilePath)
	{
		ResourceRequest request = Resources.LoadAsync (packFilePath, typeof(TextAsset));
		yield return request;

		// The bytes are read before the asset is unloaded.
		byte[] data = (request.asset as TextAsset).bytes;
		Resources.UnloadAsset (request.asset);

		Semaphore done = PopulateFromPackDataAsync (data);
		// WaitOne(0) polls without blocking, so the coroutine checks once per frame until the
		// worker releases the semaphore.
		while (!done.WaitOne (0)) {
			yield return null;
		}
	}

	public Semaphore PopulateFromPackDataAsync (byte[] packData)
	{
		// Starts at zero and is released once by the worker in its finally block, whether the
		// writes succeed or throw.
		Semaphore done = new Semaphore (0, 1);
		ThreadPool.QueueUserWorkItem ((state) => {
			try {
				EnsureDirectory ();
				int offset = 0;

				// The pack holds the items' contents back to back in manifest order; with sizes
				// 100 and 50, bytes 0-99 go to the first file and 100-149 to the second.
				for (int i = 0; i < items.Length; ++i) {

					string filePath = GetFilePath (i);

					using (var sw = new FileStream (filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
						sw.Write (packData, offset, items [i].size);
						sw.Close ();
					}

					offset += items [i].size;
				}
			} finally {
				(state as Semaphore).Release ();
			}
		}, done);

		return done;
	}

	DraranorHttp FetchToCache (int item, Action<int, DraranorHttp, bool> onCompletion)
	{
		// The item's source path is appended directly to the base URI.
		string uri = sourceUri + items [item].source;
		DraranorHttp request = DraranorHttp.Request ("GET", uri, null);

		items[item].downloading = true;
		request.onResponse = (http) => {
			items[item].downloading = false;

			// Length is checked before hashing, so a failed or short response is rejected without
			// computing an MD5.
			if (http.errorMessage != null || http.bytes == null || http.bytes.Length != items[item].size) {
				onCompletion (item, http, false);
				return;
			}
			if (items [item].md5 != CalcMD5String(http.bytes)) {
				onCompletion (item, http, false);
				return;
			}

			try {
				EnsureDirectory ();
				Persist.WriteAllBytes (GetFilePath (item), http.bytes, false);
				items[item].exists = true;
				// The counters change only after the file has been written.
				neededSize -= items[item].size;
				--neededItems;
				onCompletion (item, http, true);
			} catch (System.Exception) {
				onCompletion (item, http, false);
			}
		};

		return request;
	}

	int DownloadNext (int item, Action<int, DraranorHttp, bool> onComplete)
	{
		if (item >= items.Length) {
			item = 0;
		}
		// Wraps around from the end; callers must ensure at least one item is neither present nor
		// downloading, or this loop never ends.
		while (items[item].exists || items[item].downloading) {
			if (++item >= items.Length) {
				item = 0;
			}
		}

		currentReq.Add (FetchToCache (item, onComplete));
		return item;
	}

	void SendCompletionResult (bool success)
	{
		if (completionHandler != null) {
			completionHandler (success);
		}
		completionHandler = null;
	}

	void OnDownloadComplete (int item, DraranorHttp http, bool success)
	{
		bool removed = currentReq.Remove (http);

		// Checked first so the final download reports success even while paused.
		if (neededItems == 0) {
			// all items finished downloading
			// trust that if we've downloaded them all thien they've been verified
			SendCompletionResult (true);
			return;
		} else if (pauseDownload) {
			// send a completion result as false if all current requests are finished
			if (currentReq.Count == 0) {
				// While paused, the failure is sent only once the last in-flight request has
				// reported back.
				SendCompletionResult (false);
			}
			return;
		} else if (!success) {
			// no use continuing download if something failed
			SendCompletionResult (false);
			return;
		} else if (completionHandler != null && currentReq.Count < neededItems) {
			// start the next download if we have a pending completionHandler
			DownloadNext (item + 1, OnDownloadComplete);
		}
	}

	public void PauseDownload ()
	{
		pauseDownload = true;
		foreach (var request in currentReq) {
			request.Abort ();
		}
	}

	public void DownloadAll (Action<bool> onComplete)
	{
		pauseDownload = false;

		completionHandler = onComplete;

		int start = 0;
		// Spreads the first requests across the list: 60 items give a step of 10, starting at 0,
		// 10, 20 and so on. Fewer than six items give a step of 0, and DownloadNext skips the
		// items already downloading.
		int inc = items.Length / MAX_CONCURRENT_DOWNLOADS;
		// Bounded by neededItems so DownloadNext always has an item to pick.
		while (currentReq.Count < MAX_CONCURRENT_DOWNLOADS && currentReq.Count < neededItems) {
			DownloadNext (start, OnDownloadComplete);
			start += inc;
		}
	}

	string GetFilePath (int item)
	{
		return cachePath + items [item].md5;
	}

	public string GetFilePath (string filePath)
	{
		// An unknown name throws KeyNotFoundException.
		return GetFilePath (itemLookup[filePath]);
	}

	public AssetBundle LoadBundleSync (string filePath)
	{
		// Bundle names are looked up under the platform prefix, so "ui" becomes "android/ui".
		return AssetBundle.LoadFromFile (GetFilePath (PLATFORM + '/' + filePath));
	}

	public AssetBundleCreateRequest LoadBundleAsync (string filePath)
	{
		return AssetBundle.LoadFromFileAsync (GetFilePath (PLATFORM + '/' + filePath));
	}

	public byte[] LoadDataSync (string filePath)
	{
		return Persist.ReadAllBytes (GetFilePath (filePath), false);
	}

	public YieldInstruction LoadDataAsync (string filePath, System.Action<byte[]> dataCallback)
	{
		return Persist.ReadAllBytesAsync (GetFilePath (filePath), dataCallback, false);
	}
}
