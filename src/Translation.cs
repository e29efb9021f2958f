/*
 * Builds a process-wide lookup from keys to text in the device's language, and serves lookups that
 * fall back to the key itself. The first access creates the singleton, picks a language code from
 * the system language, and loads JSON text assets from Resources in layers. It then starts a
 * callback-driven patch: a cloud config names a patch config, and the Tables entries in that
 * config are fetched through a DownloadCache and merged over the local table. Each patch sets an
 * expiry, and the instance getter starts a new patch once that expiry has passed.
 * onUpdateTranslationTable is raised only when a patch actually changes entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MiniJSON;

/// <summary>
/// String localization
/// </summary>
public class Translation
{
	/// The singleton instance
	private static Translation _instance;
	/// Lookup table
	private Dictionary<string, string> lookupTable;


    public static bool isEnglish
    {
        get { return Language == "en"; }
    }

    /// Current instance
    public static Translation instance
    {
        get
        {
            if ( _instance == null )
            {
                // _instance is assigned before building because loading reads Language, which goes
                // back through this getter; building first would recurse without end.
                _instance = new Translation();
                _instance.BuildTranslationTable();
            }

            // Re-runs the remote patch once its expiry has passed; a running patch keeps
            // patchExpired false, so repeated reads of instance don't start another one.
            if ( patchExpired )
            {
                _instance.PatchTranslationTable();
            }

            return _instance;
        }
    }

    /// Returns true if specified string is contained in the translation table
    public static bool Has( string key )
    {
        if ( instance == null )
        {
            return false;
        }

        if ( instance.lookupTable == null )
        {
            return false;
        }

        return instance.lookupTable.ContainsKey( key );
    }

    /// Lookups a specific translated string
    public static string Get( string key )
    {
        if ( instance == null )
        {
            return key;
        }

        if ( instance.lookupTable == null )
        {
            return key;
        }

	    string value = string.Empty;

	    // After lookup, three specific translated texts are swapped for fixed alternatives; every
	    // other found value is returned as is, and a missing key returns the key itself.
	    if ( instance.lookupTable.TryGetValue(key, out value) )
	    {
			if (value.Equals("购买失败"))
			{
				value = "暂无视频广告";
			}
			else if (value.Equals("正在购买..."))
			{
				value = "看视频";
			}
			else if (value.Equals("购买成功"))
			{
				value = "成功获得视频奖励";
			}
			return value;
		}

        return key;
    }

    /// <summary>
    /// Only strings with the t9n: prefix (as tested by DraranorString.StartsWith) are looked up,
    /// with the prefix cut off; e.g. "t9n:OK" becomes Get("OK"), "OK" is returned untouched, and
    /// null becomes empty.
    /// </summary>
    public static string Str(string input)
    {
        if(input == null)
            return string.Empty;

        if (!DraranorString.StartsWith(input, "t9n:"))
        {
            return input;
        }
        else {
            return Get(input.Substring("t9n:".Length));
        }
    }

	private Dictionary<string, string> TextAssetToTable(string filepath)
	{
		TextAsset pathTable = Resources.Load<TextAsset>(filepath);

		if ( pathTable != null )
		{
			return JsonToTable( pathTable.ToString() );
		}

		return null;
	}

	/// <summary>
	/// Returns null when the text isn't a JSON object; values that aren't strings are stored as
	/// null entries rather than skipped.
	/// </summary>
	private static Dictionary<string, string> JsonToTable( string js )
	{
		Dictionary<string, object> jsonObj = Json.Deserialize( js ) as Dictionary<string, object>;

		if ( jsonObj == null )
		{
			return null;
		}

		Dictionary<string, string> retTable = new Dictionary<string, string>(jsonObj.Count);

		foreach( KeyValuePair<string, object> kv in jsonObj )
		{
			string v = kv.Value as string;
			string k = kv.Key;
			retTable.Add( k, v );
		}

		return retTable;
	}

	/// Loads the translation table for the specified language
	/// @param	language	The language code to load
	private void LoadTranslationTable( string language )
	{
		// Tables are layered, and each later one overwrites matching keys. If the older path
		// exists it forms the base and the newer ResourceRoot path is laid over it; otherwise the
		// newer path alone is the base. The per-folder common files and then the per-folder
		// ResourceRoot files follow in array order.
		lookupTable = TextAssetToTable( "Common/Translation/" + language ); // Old location
		if ( lookupTable == null )
		{
			lookupTable = TextAssetToTable( Global.ResourceRoot + "/Translation/" + language ); // New location
		}
		else
		{
			Dictionary<string, string> resourceTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + language);
			if(resourceTable != null) {
				UpdateTranslationTable(resourceTable, lookupTable);
			}
		}

		string[] commonFiles = Global.instance.GetAdditionalCommonTranslationFiles();
		if(commonFiles != null)
		{
            for (int i = 0; i < commonFiles.Length; ++i)
			{
				Dictionary<string, string> table = TextAssetToTable("Common/Translation/" + commonFiles[i] + "/" + language);
				if(table != null)
					UpdateTranslationTable(table, lookupTable);
			}
		}

		string[] files = Global.instance.GetAdditionalTranslationFiles();
		if(files != null)
		{
			for(int i = 0; i < files.Length; ++i)
			{
				Dictionary<string, string> table = TextAssetToTable(Global.ResourceRoot + "/Translation/" + files[i] + "/" + language);
				if(table != null)
					UpdateTranslationTable(table, lookupTable);
			}
		}
	}

	/// Clears the currently active translation table
	private void ClearTranslationTable()
	{
		if ( lookupTable != null )
		{
			lookupTable.Clear();
		}
	}

	/// <summary>
	/// Merges newTable into oldTable in place, keyed by kv.Key, and reports whether anything was
	/// added or changed; e.g. old {a:x} with new {a:x, b:y} adds b and returns true, while new
	/// {a:x} alone returns false.
	/// </summary>
	private static bool UpdateTranslationTable(Dictionary<string, string> newTable, Dictionary<string, string> oldTable)
	{
		bool modified = false;

		foreach( KeyValuePair<string, string> kv  in newTable )
		{
			string en = kv.Value;
			string cn = kv.Key;

			string v;
			if( oldTable.TryGetValue(cn, out v) )
			{
				if(v != en)
				{
					oldTable[cn] = en;
					modified = true;
				}
			}
			else
			{
				oldTable.Add(cn, en);
				modified = true;
			}
		}

		return modified;
	}

	/// Build translation table for the current language
	public void BuildTranslationTable()
	{
        // The local tables load synchronously; the patch that follows may change the table later
        // from its callbacks.
        ClearTranslationTable();
		LoadTranslationTable( Language );
		PatchTranslationTable();
	}

	public static Action onUpdateTranslationTable;

	static DownloadCache cache = null;
	static DateTime patchContentExpires = DateTime.MinValue;
	static bool patching = false;

	/// <summary>
	/// Stays false until a first patch attempt sets an expiry, since MinValue means nothing is
	/// scheduled yet.
	/// </summary>
	public static bool patchExpired
	{
		get
		{
			return patchContentExpires != DateTime.MinValue && !patching && DateTime.UtcNow > patchContentExpires;
		}
	}

	private void PatchTranslationTable()
	{
		// Setting patching first holds off re-entry through patchExpired until a callback clears
		// it on one of the completion paths.
		patching = true;
		CloudConfig.GetCurrent((CloudConfig config) =>
		{
			if (config != null && !string.IsNullOrEmpty(config.translationPatchConfigUri))
			{
				var configUri = config.translationPatchConfigUri;
				cache.FetchText(configUri, (string t1) =>
				{
					if (string.IsNullOrEmpty(t1))
					{
						// A missing or empty patch config, or one that can't be parsed, is retried
						// after one hour.
						patchContentExpires = DateTime.UtcNow.Add(TimeSpan.FromHours(1));
						patching = false;
						return;
					}
					
					var actualCi = cache.GetFileInfo(configUri);
					patchContentExpires = actualCi.expiry;
				
					// The cached expiry is clamped to at least five minutes ahead; e.g. an entry
					// expiring in one minute is next revalidated in five.
					var earliestClientRevalidation = DateTime.UtcNow.Add(TimeSpan.FromMinutes(5));
					if (patchContentExpires < earliestClientRevalidation)
					{
						patchContentExpires = earliestClientRevalidation;
					}
					
					var patchConfig = MiniJSON.Json.Deserialize(t1) as Dictionary<string, object>;
					
					if (patchConfig == null)
					{
						patchContentExpires = DateTime.UtcNow.Add(TimeSpan.FromHours(1));
						patching = false;

						return;
					}
					
					object tablesObj;

					string[] tables = null;

					if (patchConfig.TryGetValue("Tables", out tablesObj))
					{
						var tablesList = tablesObj as List<object>;
						if (tablesList == null)
						{
							patchContentExpires = DateTime.UtcNow.Add(TimeSpan.FromHours(1));
							patching = false;
							return;
						}
						// List items that aren't strings become null and are treated below like
						// empty entries.
						tables = tablesList.ConvertAll(it => it as string).ToArray();
					}
					
					if (tables == null)
					{
						patchContentExpires = DateTime.UtcNow.Add(TimeSpan.FromHours(1));
						patching = false;
						return;
					}
					
					var tableJsons = new string[tables.Length];
					// Counts outstanding fetches; each callback decrements it, and the callback
					// that reaches zero merges all the results.
					int requestsPending = tables.Length;
					
					for (int i = 0; i < tables.Length; ++i)
					{
						// A per-iteration copy is needed because a C# for-loop variable is shared
						// by all closures, which would otherwise see its final value.
						int index = i;
						var t = tables[index];

						if (string.IsNullOrEmpty(t))
						{
							--requestsPending;
							tableJsons[index] = null;
							continue;
						}
						
						cache.FetchText(t + "/" + Language + ".json", (string t2) =>
						{
							tableJsons[index] = t2;
							
							if (--requestsPending <= 0)
							{
								bool modified = false;
								// Results merge in list order whatever order they arrive in, so
								// later tables win on shared keys; empty responses and ones that
								// can't be parsed are skipped.
								for (int ti = 0; ti < tableJsons.Length; ++ti)
								{
									var json = tableJsons[ti];
									if (string.IsNullOrEmpty(json))
									{
										continue;
									}
									var patchTable = JsonToTable(json);
									if (patchTable == null)
									{
										continue;
									}
									modified |= UpdateTranslationTable(patchTable, lookupTable);
								}
								
								patching = false;
								if (modified && onUpdateTranslationTable != null)
								{
									onUpdateTranslationTable();
								}
							}
						});
					}

					// When every entry was empty no callback runs, so patching is cleared here;
					// e.g. tables ["", ""] leaves the counter at zero after the loop.
					if (requestsPending <= 0)
					{
						patching = false;
					}
				});
			}
			else
			{
				patchContentExpires = DateTime.UtcNow.Add(TimeSpan.FromHours(1));
				patching = false;
			}
		});
	}

	/// Current language code
    public static string Language { get { return instance._Language; } }
	private readonly string _Language;
	/// <summary>
	/// System languages not listed fall back to en, as English itself does.
	/// </summary>
	private string SetupLanguage()
	{
		switch ( Application.systemLanguage )
		{
			case SystemLanguage.English:    return "en";
			case SystemLanguage.Czech:      return "cs";
			case SystemLanguage.French:     return "fr";
			case SystemLanguage.German:     return "de";
			case SystemLanguage.Danish:     return "da";
			case SystemLanguage.ChineseSimplified:  return "zh-CN";
			case SystemLanguage.Japanese:   return "ja";
			case SystemLanguage.Korean:     return "ko";
			case SystemLanguage.Italian:    return "it";
			case SystemLanguage.Russian:    return "ru";
            case SystemLanguage.ChineseTraditional: return "zh-TW";
            case SystemLanguage.Swedish:    return "sv";
            case SystemLanguage.Vietnamese: return "vi";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Portuguese: return "pt-PT";
            case SystemLanguage.Thai:       return "th";
            case SystemLanguage.Spanish:    return "es";
            case SystemLanguage.Norwegian:  return "no";
            default:                        return "en";
		}
	}

	/// CultureInfo for current language
    public static CultureInfo CultureInfo { get { return instance._CultureInfo; } }
	private readonly CultureInfo _CultureInfo;

    /// Private constructor, use instance
    private Translation()
    {
        _Language = SetupLanguage();
        // The culture follows the language code; Format uses it for number and date formatting.
        _CultureInfo = CultureInfo.CreateSpecificCulture(_Language);
        cache = new DownloadCache("translations", false);
    }

	/// Format a tranlated string
	public static string Format( string key, params object[] args )
	{
		// A missing key makes the key itself the format string.
		return string.Format( instance._CultureInfo, Get( key ), args );
	}

	/// <summary>
	/// Holds the same eighteen codes that SetupLanguage can return, in a different order.
	/// </summary>
	public static string[] ValidLanguages = {
		"en",
		"cs",
		"zh-CN",
		"ja",
		"fr",
		"de",
		"ko",
		"it",
		"ru", 
		"zh-TW",
		"sv",
		"da",
		"vi",
		"id",
		"th",
		"es",
		"no",
		"pt-PT",
    };
}
