/*
 * Holds the ordered list of map locations, each tying a theme to the total travelled distance that
 * unlocks it, its secret vehicle and costume IDs, and lazily loaded pin and postcard sprites.
 * Several queries read GameData's total travelled distance and compare it with each location's
 * unlockDistance, treating content order as unlock order. Returned indices are positions in
 * content, apart from GetUnlockedThemes, which yields ThemeInfoSet indices. The asset is loaded
 * from Resources through the instance property. Sprites load as coroutines on Global.instance, and
 * the static texturesLoading counter tracks decodes in flight. On low memory every cached sprite
 * is dropped, so the next load call fetches it again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

[CreateAssetMenu (fileName = "ThemeMapDatabase", menuName = "Dataset/Theme Map Database")]
public class ThemeMapDatabase : ScriptableObject
{
	/// <summary>
	/// Serializable so entries are edited in the asset's content array; the two Sprite fields are
	/// NonSerialized and are filled only at runtime.
	/// </summary>
	[Serializable]
	public class MapLocation
	{
		public MapLocation(string _id, BrakesThemeInfo _theme, float _unlockDistance, string _packID, string[] _secretIDs, string _icon, string _photo, string _freeVehicleID, string _freeCostumeID, string _background, string _mapPlateStr, Color _mapPlateColor)
		{
			id = _id;
			theme = _theme;
			unlockDistance = _unlockDistance;
			secretIDs = _secretIDs;
			iconStr = _icon;
			photoStr = _photo;
			freeVehicleID = _freeVehicleID;
			freeCostumeID = _freeCostumeID;
			mapPlateStr = _mapPlateStr;
			mapPlateColor = _mapPlateColor;
			themePackID = _packID;
		}

		/// <summary>
		/// Looked up in the translation table by id; tagline uses the same id with ".desc"
		/// appended.
		/// </summary>
		public string name
		{
			get
			{
				return Translation.Get(id);
			}
		}

		public string id;
		public BrakesThemeInfo theme;
		public float unlockDistance;		// Distance we must travel before themeset unlocked
		public AnimationCurve secretUnlockChance = new AnimationCurve();	// Chance of a secret unlocking when a race ends, according to distance
		/// <summary>
		/// Null until loaded, and set back to null by OnLowMemory, which makes the next load call
		/// fetch the sprite again.
		/// </summary>
		[NonSerialized]
		public Sprite iconSprite;
		/// <summary>
		/// iconStr and photoStr are bare names, resolved under Map/Pins with .png and under
		/// Map/Postcards with .jpg.
		/// </summary>
		public string iconStr;
		[NonSerialized]
		public Sprite photoSprite;
		public string photoStr;

		/// <summary>
		/// Each ID is looked up in both the vehicle and the costume set; an ID found in neither is
		/// skipped.
		/// </summary>
		public string[] secretIDs;
		public string freeVehicleID;
		public string freeCostumeID;

		public string mapPlateStr;
		public Color mapPlateColor;

		public string themePackID;

		public string tagline
		{
			get
			{
				return Translation.Get(id + ".desc");
			}
		}

		/// <summary>
		/// Hands the cached pin to onRefresh at once, or starts a load and calls onRefresh when the
		/// sprite arrives; if nothing exists at the path, onRefresh is not called.
		/// </summary>
		public void LoadPin(Action<Sprite> onRefresh)
		{
			// Don't reload even if textures are destroyed, we have fallback shader mode for that scenario
			if (iconSprite != null)
			{
				onRefresh(iconSprite);
			}
			else
			{
				string path = string.Format(Global.ResourceRoot + "/Map/Pins/{0}.png", iconStr);

				Global.instance.StartCoroutine(LoadTextureAsync
				(path, delegate (Sprite spr) {
					iconSprite = spr;
					onRefresh(iconSprite);
				}));
			}
		}

		/// <summary>
		/// onRefresh can run several times: once at once if either sprite is cached, then once for
		/// each sprite that finishes loading. Example: icon cached and photo missing gives two
		/// calls, so callers should redraw from the current fields each time.
		/// </summary>
		public void LoadAssetsAsync(Action onRefresh)
		{
			// Don't reload even if textures are destroyed, we have fallback shader mode for that scenario
			if (iconSprite != null || photoSprite != null)
			{
				onRefresh();
			}

			if (iconSprite == null)
			{
				string path = string.Format(Global.ResourceRoot + "/Map/Pins/{0}.png", iconStr);

				Global.instance.StartCoroutine(LoadTextureAsync
				(path, delegate(Sprite spr) {
					iconSprite = spr;
					onRefresh();
				}));
			}

			if (photoSprite == null)
			{
				string path = string.Format(Global.ResourceRoot + "/Map/Postcards/{0}.jpg", photoStr);

				Global.instance.StartCoroutine(LoadTextureAsync
				(path, delegate(Sprite spr) {
					photoSprite = spr;
					onRefresh();
				}));
			}
		}

		/// <summary>
		/// Loads the file as a TextAsset and decodes its raw bytes into a texture at runtime,
		/// rather than loading a texture asset.
		/// </summary>
		static IEnumerator LoadTextureAsync(string str, Action<Sprite> onLoaded)
		{
			ResourceRequest mapRequest = Resources.LoadAsync<TextAsset>(str);
			yield return mapRequest;

			// When nothing is found at the path the coroutine just ends and onLoaded is not
			// called.
			if (mapRequest.asset != null)
			{
				// Raised before decoding and lowered after onLoaded returns.
				texturesLoading ++;

				byte[] bytes = ((TextAsset) mapRequest.asset).bytes;
				// LoadImage replaces the 2x2 placeholder size with the decoded image's size.
				Texture2D tex = new Texture2D(2, 2);
				tex.wrapMode = TextureWrapMode.Clamp;
				tex.LoadImage(bytes);
				// Waits one frame between decoding and building the sprite.
				yield return null;

				Rect rect = new Rect(0, 0, tex.width, tex.height);
				// A zero pivot puts the sprite's origin at its bottom-left corner.
				Vector2 pivot = Vector2.zero;
				Sprite sprite = Sprite.Create(tex, rect, pivot);

				onLoaded(sprite);
				texturesLoading --;
			}
		}
	}
	
	/// <summary>
	/// Kept by GetAllValidLocations even when its unlockDistance is not positive.
	/// </summary>
	private const string FIRST_LEVEL_ID = "themename.forest";
	public static int texturesLoading = 0;
	public MapLocation[] content;

	/// <summary>
	/// Loaded from Resources on first use and cached; Unity's null check also treats a destroyed
	/// asset as null, so it is loaded again then.
	/// </summary>
	public static ThemeMapDatabase instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load<ThemeMapDatabase>(Global.ResourceRoot + "/ThemeMapDatabase");
			}
			return _instance;
		}
	}
	private static ThemeMapDatabase _instance;

	public void Awake()
	{
		// Paired with the removal in OnDestroy so a destroyed asset is no longer called back.
		Application.lowMemory += OnLowMemory;
	}

	public void OnDestroy()
	{
		Application.lowMemory -= OnLowMemory;
	}

	/// <summary>
	/// Clears every cached sprite reference so UnloadUnusedAssets can free the textures; LoadPin
	/// and LoadAssetsAsync reload them on their next call.
	/// </summary>
	private void OnLowMemory()
	{
		foreach (MapLocation loc in content)
		{
			loc.photoSprite = null;
			loc.iconSprite = null;
		}
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// True as soon as one secret ID names a vehicle or costume that isn't available yet; false
	/// when secretIDs is null or empty, or when every matched item is already available.
	/// </summary>
	public bool ThemeEligibleForSecretPrize(int index)
	{
		MapLocation loc = content[index];
		if (loc.secretIDs == null)
			return false;
		for (int i = 0; i < loc.secretIDs.Length; i ++)
		{
            int vehicleIndex = VehicleInfoSet.instance.GetIndex(loc.secretIDs[i]);
            if (vehicleIndex > -1 && !GameData.GetVehicleAvailable(vehicleIndex))
            {
                return true;
            }

            int costumeIndex = CostumeInfoSet.instance.GetIndex(loc.secretIDs[i]);
            if (costumeIndex > -1 && !GameData.GetCostumeAvailable(costumeIndex))
            {
                return true;
            }
        }
		return false;
	}

	/// <summary>
	/// First location whose theme is this object, or -1.
	/// </summary>
	public int GetMapIndex(ThemeInfo theme)
	{
		for (int i = 0; i < content.Length; i ++)
		{
			if (content[i].theme == theme)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Turns a ThemeInfoSet index into a content index. An index past the theme list, or a theme
	/// with no location, gives 0 instead of -1. Example: themeIndex 99 with 10 themes gives 0.
	/// </summary>
	public int GetMapIndex(int themeIndex)
	{
		int mapIndex = themeIndex < ThemeInfoSet.instance.data.Length ? GetMapIndex(ThemeInfoSet.instance.data[themeIndex]) : -1;
		return mapIndex < 0 ? 0 : mapIndex;
	}

	/// <summary>
	/// Exact id match, or -1.
	/// </summary>
	public int GetMapIndex(string identifier)
	{
		for (int i = 0; i < content.Length; i ++)
		{
			if (content[i].id == identifier)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// The chance follows the location's curve while travel is between this location's
	/// unlockDistance and the next one's. Past the next unlock, or at the last location, it stays
	/// at the curve's value at its last key. Example: unlock distances 1000 and 3000; travelled 500
	/// reads the curve at 1000, 2000 reads it at 2000, 4000 reads the last key. The curve needs at
	/// least one key.
	/// </summary>
	public float GetSecretUnlockChance(int index)
	{
		MapLocation loc = content[index];
		if (index + 1 >= content.Length)
		{
			Keyframe highestKnownKey = loc.secretUnlockChance[loc.secretUnlockChance.length - 1];
			return loc.secretUnlockChance.Evaluate(highestKnownKey.time);
		}
		else
		{
			MapLocation nextLoc = content[index + 1];
			if (GameData.GetTravelledDistanceTotal() >= nextLoc.unlockDistance)
			{
				Keyframe highestKnownKey = loc.secretUnlockChance[loc.secretUnlockChance.length - 1];
				return loc.secretUnlockChance.Evaluate(highestKnownKey.time);
			}
			else
			{
				float distance = Mathf.Clamp(GameData.GetTravelledDistanceTotal(), loc.unlockDistance, nextLoc.unlockDistance);
				return loc.secretUnlockChance.Evaluate(distance);
			}
		}
	}

	/// <summary>
	/// Resolves secretIDs to vehicle entries and skips IDs the vehicle set doesn't know; unlike
	/// ThemeEligibleForSecretPrize there is no null check, so secretIDs must be set.
	/// </summary>
	public VehicleInfo[] GetSecretVehiclesInTheme(int index)
	{
		List<VehicleInfo> _list = new List<VehicleInfo>();
		string[] _secretsInTheme = content[index].secretIDs;
		for (int i = 0; i < _secretsInTheme.Length; i ++)
		{
            int _index = VehicleInfoSet.instance.GetIndex(_secretsInTheme[i]);
            if (_index > -1)
            {
                _list.Add(VehicleInfoSet.instance.data[_index]);
            }
        }

		return _list.ToArray();
	}

	/// <summary>
	/// Same as GetSecretVehiclesInTheme, against the costume set.
	/// </summary>
	public CostumeItemInfo[] GetSecretCostumesInTheme(int index)
	{
		List<CostumeItemInfo> _list = new List<CostumeItemInfo>();
		string[] _secretsInTheme = content[index].secretIDs;
		for (int i = 0; i < _secretsInTheme.Length; i++)
		{
			int _index = CostumeInfoSet.instance.GetIndex(_secretsInTheme[i]);
			if (_index > -1)
			{
				_list.Add(CostumeInfoSet.instance.data[_index]);
			}
		}
		return _list.ToArray();
	}

	/// <summary>
	/// Returns ThemeInfoSet indices in content order, not content indices; a location whose theme
	/// isn't in ThemeInfoSet adds -1.
	/// </summary>
	public List<int> GetUnlockedThemes()
	{
		List<int> _list = new List<int>();

		float travelled = GameData.GetTravelledDistanceTotal();

		for (int i = 0; i < content.Length; i ++)
		{
			if (travelled >= content[i].unlockDistance)
			{
				int _index = Array.FindIndex(ThemeInfoSet.instance.data, data => data == content[i].theme);
				_list.Add(_index);
			}
		}

		return _list;
	}

	/// <summary>
	/// Distance left to the entry after the last unlocked one, or 0 when the last unlocked entry is
	/// the final one. Example: travelled 1200 and next unlock at 3000 gives 1800.
	/// </summary>
	public float GetDistanceToNextTheme()
	{
		float dist = GameData.GetTravelledDistanceTotal();
		int idx = GetIndexOfLastUnlockedTheme();
		if (idx + 1 >= content.Length)
			return 0.0f;

		return content[idx + 1].unlockDistance - dist;
	}

	/// <summary>
	/// Scans from the end so the highest reached index wins. Index 0 is never tested and is the
	/// fallback, and entries with unlockDistance of zero or less are skipped.
	/// </summary>
	public int GetIndexOfLastUnlockedTheme()
	{
		float dist = GameData.GetTravelledDistanceTotal();

		for (int i = content.Length - 1; i > 0; i --)
		{
			if (content[i].unlockDistance > 0 && dist >= content[i].unlockDistance)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Same test and result as GetIndexOfLastUnlockedTheme.
	/// </summary>
	public int GetIndexOfLastMilestone()
	{
		float dist = GameData.GetTravelledDistanceTotal();

		for (int i = content.Length - 1; i > 0; i --)
		{
			if (content[i].unlockDistance > 0 && dist >= content[i].unlockDistance)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Highest index with a positive unlockDistance, whatever the travelled distance; 0 when there
	/// is none.
	/// </summary>
	public int GetLastTheme()
	{
		for (int i = content.Length - 1; i > 0; i --)
		{
			if (content[i].unlockDistance > 0)
			{
				return i;
			}
		}
		return 0;
	}

	public static void ApplyDistanceUpdate()
	{

	}

	public static bool IsMapCompleteAtDistance(float distance)
	{
		return true;
	}

	public bool ThemeUnlockReady()
	{
		float applied = GameData.GetTravelledDistanceTotal();
		float actual = GameData.GetAppliedDistanceTotal();

		if (IsMapCompleteAtDistance(applied))
		{
			return false;
		}

		for (int i = 0; i < content.Length; i ++)
		{
			if (actual < content[i].unlockDistance && applied > content[i].unlockDistance)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Largest unlockDistance, or 0 when content is empty or no distance is positive.
	/// </summary>
	public float GetFurthestDistance()
	{
		float furthest = 0f;
		for (int i = 0; i < content.Length; i ++)
		{
			if (content[i].unlockDistance > furthest)
				furthest = content[i].unlockDistance;
		}
		return furthest;
	}

	/// <summary>
	/// Index of the greatest positive unlockDistance. The strict test keeps the earlier entry on
	/// ties, and -1 means no distance is positive.
	/// </summary>
	public int GetFinalLevelIndex()
	{
		float furthest = 0f;
		int furthestIdx = -1;
		for (int i = 0; i < content.Length; i ++)
		{
			if (content[i].unlockDistance > furthest)
			{
				furthest = content[i].unlockDistance;
				furthestIdx = i;
			}
		}
		return furthestIdx;
	}

	/// <summary>
	/// Every location with a positive unlockDistance plus the FIRST_LEVEL_ID entry, sorted by
	/// unlockDistance ascending; OrderBy is stable, so equal distances keep content order.
	/// </summary>
	public MapLocation[] GetAllValidLocations()
	{
		List<MapLocation> list = new List<MapLocation>();
		for (int i = 0; i < content.Length; i ++)
		{
			if (content[i].unlockDistance > 0f)
			{
				list.Add(content[i]);
			}

			if (content[i].id == FIRST_LEVEL_ID)
			{
				list.Add(content[i]);
			}
		}

		list = list.OrderBy(x => x.unlockDistance).ToList();

		return list.ToArray();
	}
}
