/*
 * Loads a signed JSON configuration, checks it with DraranorKey, and exposes the service URIs it
 * lists for version checks, replay upload and download, asset bundles, user ids and shop data. The
 * static current config is shared by all callers. GetCurrent serves it from memory while
 * unexpired, otherwise from the on-disk cache, otherwise from the network through Refresh.
 * GetCurrent also creates configCache, which the constructor and every fetch use, so it has to be
 * the first call. Everything is callback based: each public helper waits on GetCurrent, then
 * fetches or formats as needed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CloudConfig
{
    public enum VersionCheckResult
    {
        Valid, Blacklisted, UpdateRequired
    }

    // GAME_CONFIG_URI, where set, points the config fetch at another server (a test's, on this machine).
    private static readonly string DEFAULT_MAIN_URI = Environment.GetEnvironmentVariable("GAME_CONFIG_URI") ?? "https://storage.example/game-config/faily-rider/master.json";

    private const string DOWNLOAD_CACHE_NAME = "config";
    private const string MASTER_CACHEFILE_NAME = "master";
    private const string UPDATE_CACHEFILE_NAME = "update";
    private const string BUNDLE_CACHEFILE_NAME = "bundleList";
    private const string USER_CACHEFILE_NAME = "user_id";

    /// <summary>
    /// Appended to bundleRootUri to name the bundle list, e.g. root + "android.json".
    /// </summary>
    private const string PLATFORM = "android";
    
    private static DownloadCache configCache = null;
    /// <summary>
    /// Last valid config; a failed fetch or parse leaves it unchanged, including when it is null.
    /// </summary>
    private static CloudConfig current = null;

    /// <summary>
    /// User id shared by all instances once it has been fetched or read from cache.
    /// </summary>
    private static string user_id = null;
    
    private static DownloadCache replayFilesCache = null;

    /// <summary>
    /// Set only after the signature check and the JSON parse succeed; otherwise every field stays
    /// at its default.
    /// </summary>
    public readonly bool valid;
    public readonly string uri;
    public readonly string updateRequiredUri;
    public readonly string bundleRootUri;
    public readonly string replaySubmitUri;
    public readonly string replayFetchUri;
    public readonly bool replaySubmitRequiresUserId;
    public readonly bool replayFetchRequiresUserId;
    public readonly string userIdUri;
	public readonly string imageShareText;
    public readonly string loadingScreenConfigUri;
    public readonly string translationPatchConfigUri;
    public readonly string missionsConfigUri;
    public readonly string shopInfo;
    public readonly string xpromoconfigUri;
    public readonly string messagesFolderUri;

    /// <summary>
    /// Copied from the master cache file's info; without that info it stays DateTime.MinValue, so
    /// the config counts as expired at once.
    /// </summary>
    private DateTime expiry;

    public CloudConfig(string txt)
    {
        txt = DraranorKey.GetVerifiedString(txt);

        if (txt == null) {
            return;
        }

        var jsonRoot = MiniJSON.Json.Deserialize(txt) as Dictionary<string, object>;

        if (jsonRoot == null) {
            return;
        }

        valid = true;

        object tmp;

        // Each key is optional; a value that is not a string becomes null through the as cast.
        if (jsonRoot.TryGetValue("uri", out tmp)) {
            uri = tmp as string;
        }
        if (jsonRoot.TryGetValue("updateRequired", out tmp)) {
            updateRequiredUri = tmp as string;
        }
        // Read after "updateRequired", so this key wins when both are present; replaySubmit2 and
        // replayFetch2 work the same way.
        if (jsonRoot.TryGetValue("updateRequired2", out tmp)) {
            updateRequiredUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("bundleRoot", out tmp)) {
            bundleRootUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("replaySubmit", out tmp)) {
            replaySubmitUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("replaySubmit2", out tmp)) {
            replaySubmitUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("replayFetch", out tmp)) {
            replayFetchUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("replayFetch2", out tmp)) {
            replayFetchUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("getUserId", out tmp)) {
            userIdUri = tmp as string;
        }
		if (jsonRoot.TryGetValue("imageShareText", out tmp)) {
			imageShareText = tmp as string;
		}
        if (jsonRoot.TryGetValue("loadingScreenConfig", out tmp)) {
            loadingScreenConfigUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("translationPatchConfig", out tmp)) {
            translationPatchConfigUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("missionsConfig", out tmp)) {
            missionsConfigUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("shopInfo", out tmp)) {
            shopInfo = tmp as string;
        }
        if (jsonRoot.TryGetValue("xpromoconfig", out tmp)) {
            xpromoconfigUri = tmp as string;
        }
        if (jsonRoot.TryGetValue("messagesFolder", out tmp)) {
            messagesFolderUri = tmp as string;
        }

        // A ${user_id} placeholder in a template means a user id has to be fetched before the URI
        // can be built.
        replaySubmitRequiresUserId = (replaySubmitUri != null && replaySubmitUri.Contains("${user_id}"));
        replayFetchRequiresUserId = (replayFetchUri != null && replayFetchUri.Contains("${user_id}"));

        if (configCache.GetFileInfo(MASTER_CACHEFILE_NAME) is DownloadCache.CacheFileInfo fi) {
            expiry = fi.expiry;
        }
    }

    public static void GetCurrent(Action<CloudConfig> callback)
    {
        if (configCache == null) {
            configCache = new DownloadCache(DOWNLOAD_CACHE_NAME);
        }

        // An expired in-memory config triggers a network refresh; the stale one is still handed
        // back if that refresh fails.
        if (current != null) {
            if (!current.HasExpired()) {
                callback(current);
            } else {
                Refresh(callback);
            }
            return;
        }

        configCache.FetchCachedText(MASTER_CACHEFILE_NAME, delegate(string txt) {
            if (txt != null) {
                var cfg = new CloudConfig(txt);
                if (cfg.valid) {
                    current = cfg;
                    // Recursing re-runs the expiry check, so an expired cached file still leads to
                    // Refresh, which then uses the cached config's own uri.
                    GetCurrent(callback);
                    return;
                }
            }

            Refresh(callback);
        });
    }
    private static void Refresh(Action<CloudConfig> callback)
    {
        // The default address is used only until a config supplies its own uri key, which lets a
        // config redirect later fetches.
        var uri = DEFAULT_MAIN_URI;
        if (current != null && current.uri != null) {
            uri = current.uri;
        }

        configCache.FetchText(MASTER_CACHEFILE_NAME, uri, delegate(string txt) {
            if (txt != null) {
                var cfg = new CloudConfig(txt);
                if (cfg.valid) {
                    current = cfg;
                }
            }

            // Called whether or not the fetch worked, so callers may get the previous config or
            // null.
            callback(current);
        });
    }

    /// <summary>
    /// Matches either the bare version or platform, space, version: with version V on Android, both
    /// "V" and "Android V" match.
    /// </summary>
    private static bool ListContainsOurVersion(List<string> versions) {
        if (versions == null || versions.Count == 0)
            return false;

        if (versions.Contains(Application.version))
            return true;

        if (versions.Contains(Application.platform + " " + Application.version))
            return true;

        return false;
    }
    /// <summary>
    /// An empty or missing check URI, a "false" or missing response, and unparsable data all count
    /// as Valid, while a literal "true" in the config or in the response forces UpdateRequired.
    /// </summary>
    public static void CheckUpdateRequired(Action<VersionCheckResult> shouldUpdate)
    {
        GetCurrent(delegate (CloudConfig cfg) {
            if (cfg == null || string.IsNullOrEmpty(cfg.updateRequiredUri)) {
                shouldUpdate(VersionCheckResult.Valid);
                return;
            }

            if (cfg.updateRequiredUri == "true") {
                shouldUpdate(VersionCheckResult.UpdateRequired);
                return;
            }

            var downloader = configCache;
            downloader.FetchText(UPDATE_CACHEFILE_NAME, cfg.updateRequiredUri, delegate(string txt) {
                if (txt == null || txt == "false") {
                    shouldUpdate(VersionCheckResult.Valid);
                    return;
                }
                if (txt == "true") {
                    shouldUpdate(VersionCheckResult.UpdateRequired);
                    return;
                }
                try {
                    var list = MiniJSON.Json.Deserialize(txt) as List<object>;

                    // A JSON array lists the supported versions: being in it is Valid, being
                    // absent requires an update.
                    if (list != null) {
                        var versions = list.ConvertAll(obj => obj.ToString());
                        if (ListContainsOurVersion(versions))
                            shouldUpdate(VersionCheckResult.Valid);
                        else
                            shouldUpdate(VersionCheckResult.UpdateRequired);
                        return;
                    }

                    var dict = MiniJSON.Json.Deserialize(txt) as Dictionary<string, object>;

                    if (dict != null) {
                        object obj;
                        // This local shadows the static current field within the block.
                        List<string> current = null;
                        if (dict.TryGetValue("current", out obj))
                            current = (obj as List<object>).ConvertAll(o => o.ToString());

                        List<string> blacklisted = null;
                        if (dict.TryGetValue("blacklisted", out obj))
                            blacklisted = (obj as List<object>).ConvertAll(o => o.ToString());

                        // Blacklisting is checked first; e.g.
                        // {"current":["X"],"blacklisted":["Y"]} gives Blacklisted for Y, Valid for
                        // X and UpdateRequired for anything else.
                        if (ListContainsOurVersion(blacklisted))
                            shouldUpdate(VersionCheckResult.Blacklisted);
                        else if (ListContainsOurVersion(current))
                            shouldUpdate(VersionCheckResult.Valid);
                        else
                            shouldUpdate(VersionCheckResult.UpdateRequired);
                        return;
                    }
                } catch {
                }

                shouldUpdate(VersionCheckResult.Valid);
            });
        });
    }

    public static void GetReplaySubmitAvailable(Action<bool> canSubmit)
    {
        GetCurrent(delegate(CloudConfig cfg) {
            // The literal text "false" disables submission, just as an empty value does.
            canSubmit(cfg != null && !string.IsNullOrEmpty(cfg.replaySubmitUri) && cfg.replaySubmitUri != "false");
        });
    }
    public static void GetReplaySubmitUri(int length, byte[] md5_raw, Action<string> callback)
    {
        GetCurrent(delegate (CloudConfig cfg) {
            if (cfg == null) {
                callback(null);
                return;
            }

            // The user id is fetched only when the template asks for it.
            if (!cfg.replaySubmitRequiresUserId) {
                callback(cfg.GetReplaySubmitUri(null, length, md5_raw));
                return;
            }

            cfg.GetUserId(delegate (string uid) {
                callback(cfg.GetReplaySubmitUri(uid, length, md5_raw));
            });
        });
    }
    public static void GetReplayFetchUri(string replay_id, Action<string> callback)
    {
        GetCurrent(delegate (CloudConfig cfg) {
            if (cfg == null) {
                callback(null);
                return;
            }

            if (!cfg.replayFetchRequiresUserId) {
                callback(cfg.GetReplayFetchUri(null, replay_id));
                return;
            }

            cfg.GetUserId(delegate (string uid) {
                callback(cfg.GetReplayFetchUri(uid, replay_id));
            });
        });
    }
    
	/// <summary>
	/// Synchronous and never triggers a load, so it returns null until some earlier call has set
	/// current.
	/// </summary>
	public static string GetImageShareText() 
	{
		if (current != null) {
			return current.imageShareText;
		}

		return null;
	}
    
    public static void GetBundleConfig(Action<string, string> callback)
    {
        GetCurrent(delegate (CloudConfig cfg) {
            if (cfg == null || string.IsNullOrEmpty(cfg.bundleRootUri)) {
                callback(null, null);
                return;
            }

            var defaultUri = cfg.bundleRootUri + PLATFORM + ".json";
            configCache.FetchText(BUNDLE_CACHEFILE_NAME, defaultUri, delegate(string txt) {
                var root = cfg.bundleRootUri;
                // The bundle list text goes through the same signature check as the master config;
                // the callback gets the root and that result.
                callback(root, DraranorKey.GetVerifiedString(txt));
            });
        });
    }

    private bool HasExpired()
    {
        // Uses UTC, so device time-zone changes do not shift expiry.
        return DateTime.UtcNow >= current.expiry;
    }

    private string GetReplaySubmitUri(string uid, int length, byte[] md5_raw)
    {
        if (replaySubmitUri == null) {
            return null;
        }

        // The raw MD5 bytes go in Base64Url form; e.g. a template ending "n=${length}&h=${md5}"
        // with length 2048 becomes "n=2048&h=" plus that text, and a null uid becomes an empty
        // string.
        var md5 = Base64Url.Encode(md5_raw);

        return replaySubmitUri
            .Replace("${user_id}", uid ?? string.Empty)
            .Replace("${length}", length.ToString())
            .Replace("${md5}", md5);
    }
    private string GetReplayFetchUri(string uid, string replay_id)
    {
        if (replayFetchUri == null) {
            return null;
        }

        return replayFetchUri
            .Replace("${user_id}", uid ?? string.Empty)
            .Replace("${replay_id}", replay_id);
    }

    public void GetUserId(Action<string> callback)
    {
        // Lookup order is memory, then the user_id cache file, then the userIdUri service.
        if (!string.IsNullOrEmpty(user_id)) {
            callback(user_id);
            return;
        }

        configCache.FetchCachedText(USER_CACHEFILE_NAME, delegate (string txt) {
            if (txt != null) {
                user_id = txt;
                callback(user_id);
                return;
            }

            if (string.IsNullOrEmpty(userIdUri)) {
                callback(null);
                return;
            }

            // The device id and country code are URL-escaped before substitution.
            string apiUri = userIdUri
                .Replace("${device_id}", WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier))
                .Replace("${country_code}", WWW.EscapeURL(DraranorLocale.GetCountryCode()));
            
            configCache.FetchText(USER_CACHEFILE_NAME, apiUri, delegate(string txt2) {
                // A null response is stored as is, so the next call tries the cache and service
                // again.
                user_id = txt2;
                callback(user_id);
            });
        });
    }

    public void GetShopInfo(Action<string> callback)
    {
        // Reads shopInfo from the config GetCurrent returns, not from this instance, and passes
        // the fetched text on unchanged.
        GetCurrent(delegate (CloudConfig cfg) {
            if (cfg == null || string.IsNullOrEmpty(cfg.shopInfo)) {
                callback(null);
                return;
            }

            configCache.FetchText("jsonTEST", cfg.shopInfo, delegate (string txt) {
                callback(txt);
            });
        });
    }
}
