/*
 * Singleton asset holding every VehicleInfo in save-game order, loaded from Resources on first
 * access. When enabled, it numbers each vehicle, localizes its label, and builds two lookups:
 * product ID to index, and group ID to the indexes of that group's members. Queries then resolve
 * IDs and groups and list the vehicles shown for a theme in a fixed display order. They also
 * collect the themes unlocked by available vehicles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleInfoSet")]
public class VehicleInfoSet : ScriptableObject {

    /// <summary>
    /// Cached singleton; it is cleared in OnDestroy so that a later access loads the asset again.
    /// </summary>
    private static VehicleInfoSet _instance;

    [Tooltip("The order of this array is important, and defines the corresponding vehicle index. (This is used by the saved game.)")]
    public VehicleInfo[] data;

    public Set[] sets;

    /// <summary>
    /// GetIndex and GetGroup read these lookups, which OnEnable fills.
    /// </summary>
    private Dictionary<string, int> indexLookup;
    private Dictionary<string, int[]> groupLookup;

    public static VehicleInfoSet instance {
        get {
            if (_instance == null) {
                // Loaded lazily from Resources under Global.ResourceRoot; it stays null if no
                // asset exists at that path.
                _instance = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
            }
            return _instance;
        }
    }

    public int GetIndex(string id) {
        int index;
        // An unknown ID gives -1, which GetData(int) maps to null.
        if (indexLookup.TryGetValue(id, out index)) return index;
        return -1;
    }

    public VehicleInfo GetData (int index) {
        // Out-of-range indexes, including -1, give null instead of throwing.
        if (index < 0 || index >= data.Length) return null;
        return data[index];
    }

    public VehicleInfo GetData (string ID) {
        return GetData(GetIndex(ID));
    }

    public VehicleInfo[] GetThemeLocationVehicles(int themeLocation) {
        List<VehicleInfo> vehicleList = new List<VehicleInfo>();
        VehicleInfo[] vehicles = null;

        // A non-negative location selects every vehicle of that one set.
        if (themeLocation >= 0)
        {
            vehicles = Array.FindAll<VehicleInfo>(this.data, delegate (VehicleInfo vehicle) {
                return (vehicle.set == themeLocation);
            });
        } else
        {
            // Both theme indexes come from ThemeMapDatabase and are read once before filtering.
            int lastTheme = ThemeMapDatabase.instance.GetLastTheme();
            int lastUnlockedTheme = ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme();

            // A negative location lists available vehicles from sets beyond the smaller of the two
            // theme indexes, e.g. a last theme of 5 and a last unlocked theme of 3 admit sets 4
            // and above.
            vehicles = Array.FindAll<VehicleInfo>(this.data, delegate (VehicleInfo vehicle) {
                return GameData.GetVehicleAvailable(vehicle.index) && (vehicle.set > lastTheme || vehicle.set > lastUnlockedTheme);
            });
        }
        
        // Only a real location has a free vehicle, found by its ID; an unknown ID yields -1 and no
        // free vehicle.
        int freeVehicleIndex = themeLocation < 0 ? -1 : GetIndex(ThemeMapDatabase.instance.content[themeLocation].freeVehicleID);
        VehicleInfo freeVehicle = null;
        if (freeVehicleIndex > -1) {
            freeVehicle = data[freeVehicleIndex];
        }

        VehicleInfo[] specialVehicles = Array.FindAll(vehicles, delegate (VehicleInfo data) {
            // The free vehicle is kept out of these lists so it appears only once, at the front.
            return data.special && !data.available_secret && data != freeVehicle;
        });
        VehicleInfo[] normalVehicles = Array.FindAll(vehicles, delegate (VehicleInfo data) {
            return !data.special && !data.available_secret && data != freeVehicle;
        });

        // Secret vehicles are listed only if they are available in the saved data.
        VehicleInfo[] secretVehicles = Array.FindAll(vehicles, delegate (VehicleInfo data) {
            return data.available_secret && GameData.GetVehicleAvailable(data.index);
        });

        if (freeVehicleIndex > -1)
        {
            vehicleList.Add(freeVehicle);
        }

        // The final order is the free vehicle, then normal, special and secret vehicles.
        vehicleList.AddRange(normalVehicles);
        vehicleList.AddRange(specialVehicles);
        vehicleList.AddRange(secretVehicles);

        return vehicleList.ToArray();
    }

    public int[] GetGroup(string groupId) {
        // The dictionary indexer throws KeyNotFoundException for a group ID that no vehicle uses.
        return groupLookup[groupId];
    }

    private void OnEnable() {

        Debug.Log("lordetec--VehicleInfoSet--OnEnable：" + (data == null ? 0 : data.Length));

        // The lookups are built once per loaded asset: this skips when there is no data or when
        // they already exist.
        if (data == null || indexLookup != null) return;
        indexLookup = new Dictionary<string, int>(data.Length);
        Dictionary<string, int> groupLens = new Dictionary<string, int>();
        for (int i = 0; i < data.Length; i++) {
            // The index and the localized label are written onto the shared VehicleInfo assets
            // themselves.
            data[i].index = i;
            data[i].label = Chineization(data[i].label);
            // A repeated id overwrites the earlier entry, so the later vehicle's index wins.
            indexLookup[data[i].id] = i;
            string groupId = data[i].groupId;
            // This first pass counts members per group, to size each group array.
            if (!groupLens.ContainsKey(groupId)) groupLens[groupId] = 1;
            else groupLens[groupId]++;
        }
        groupLookup = new Dictionary<string, int[]>(groupLens.Count);
        foreach (string groupId in groupLens.Keys) {
            int[] group = new int[groupLens[groupId]];
            // -1 marks a free slot.
            for (int i = 0; i < group.Length; i++) group[i] = -1;
            groupLookup[groupId] = group;
        }
        foreach (VehicleInfo test in data) {
            int[] group = groupLookup[test.groupId];
            // Each vehicle fills its group's first free slot, so members keep data order, e.g.
            // groups A, B, A give A = [0, 2] and B = [1].
            int index = Array.IndexOf(group, -1);
            group[index] = test.index;
        }
    }

    private void OnDestroy () {
        // Only the cached instance clears the static, so destroying another copy leaves it intact.
        if (_instance == this) _instance = null;
    }

    /// <summary>
    /// A theme set entry whose label is translated from its ID on every read.
    /// </summary>
    [Serializable]
    public class Set {
        [SerializeField]
        private string ID; //not localized in inspector here, we did this at run time after the list was already created
        public string label {
            get {
                return Translation.Get(ID);
            }
        }
        public Sprite icon;
    }

    public static void AppendUnlockedThemes(ref List<int> list) {
        for (int i = 0; i < instance.data.Length; i++) {
            VehicleInfo data = instance.data[i];
            // Adds the theme ID of each available vehicle that unlocks one, skipping IDs already
            // in the list.
            if (data.HasThemeOverride() && GameData.GetVehicleAvailable(i) && !list.Contains(data.themeOverride)) {
                list.Add(data.themeOverride);
            }
        }
    }

    /// <summary>
    /// Maps known English display labels to fixed localized labels by exact match, and the first
    /// matching branch decides. Any label containing "Helper" gets one shared label. The argument
    /// must not be null, since the first comparison calls Equals on it.
    /// </summary>
    private string Chineization(string str = null)
    {
        if (str.Equals("The Miller"))
        {
            str = "米勒";
        }
        else if (str.Equals("The Sprint"))
        {
            str = "全迈";
        }
        else if (str.Equals("The Crowbar"))
        {
            str = "库巴";
        }
        else if (str.Equals("The Graverobber"))
        {
            str = "快德利";
        }
        else if (str.Equals("The Megola"))
        {
            str = "迈格拉";
        }
        else if (str.Equals("The Hog"))
        {
            str = "奥格";
        }
        else if (str.Equals("The Reynolds"))
        {
            str = "雷诺";
        }
        else if (str.Equals("The Striker"))
        {
            str = "前锋";
        }
        else if (str.Equals("The Roczen"))
        {
            str = "洛肯";
        }
        else if (str.Equals("The Tribe"))
        {
            str = "贝克";
        }
        else if (str.Equals("The Mecha"))
        {
            str = "机甲";
        }
        else if (str.Equals("The Senpai"))
        {
            str = "森派";
        }
        else if (str.Equals("The Shotgun"))
        {
            str = "猎枪";
        }
        else if (str.Equals("The Brando"))
        {
            str = "布兰多";
        }
        else if (str.Equals("The Stallion"))
        {
            str = "牧马";
        }
        else if (str.Equals("The River"))
        {
            str = "里佛";
        }
        else if (str.Equals("The Monster"))
        {
            str = "巨人";
        }
        else if (str.Equals("The Sparkle"))
        {
            str = "耀莱";
        }
        else if (str.Equals("The Audrey"))
        {
            str = "奥德利";
        }
        else if (str.Equals("The Haruko"))
        {
            str = "神威";
        }
        else if (str.Equals("The Knight"))
        {
            str = "爵威";
        }
        else if (str.Equals("The Knight"))
        {
            str = "青锋";
        }
        else if (str.Equals("The Gremling"))
        {
            str = "小精灵";
        }
        else if (str.Equals("The Carrasco"))
        {
            str = "卡拉索";
        }
        else if (str.Equals("The Rossi"))
        {
            str = "罗西";
        }
        else if (str.Equals("The Ray"))
        {
            str = "雷蒙德";
        }
        else if (str.Equals("The Real OJ"))
        {
            str = "奥基瓦";
        }
        else if (str.Equals("The McCarthy"))
        {
            str = "麦卡锡";
        }
        else if (str.Equals("The Mario"))
        {
            str = "马力";
        }
        else if (str.Equals("The Green Machine"))
        {
            str = "绿机";
        }
        else if (str.Equals("The Drifter"))
        {
            str = "飘逸";
        }
        else if (str.Equals("The Oceana"))
        {
            str = "奥希";
        }
        else if (str.Equals("The Infiltrator"))
        {
            str = "渗透者";
        }
        else if (str.Equals("The Canary"))
        {
            str = "卡纳里";
        }
        else if (str.Equals("The Alfie"))
        {
            str = "阿尔菲";
        }
        else if (str.Equals("The Mcgregor"))
        {
            str = "麦格雷";
        }
        else if (str.Equals("The Bloom"))
        {
            str = "布鲁姆";
        }
        else if (str.Equals("The Reed"))
        {
            str = "列德";
        }
        else if (str.Equals("The Chili"))
        {
            str = "智利";
        }
        else if (str.Equals("The Barcia"))
        {
            str = "巴尔恰";
        }
        else if (str.Equals("The Sheen"))
        {
            str = "查理";
        }
        else if (str.Equals("The Falcon"))
        {
            str = "猎鹰";
        }
        else if (str.Equals("The Lorenzo"))
        {
            str = "劳伦斯";
        }
        else if (str.Equals("The Scorpian"))
        {
            str = "蝎子";
        }
        else if (str.Equals("The Reign"))
        {
            str = "主宰";
        }
        else if (str.Equals("The Pursuer"))
        {
            str = "地狱";
        }
        else if (str.Equals("The Ghost"))
        {
            str = "幽灵";
        }
        else if (str.Equals("The Captain"))
        {
            str = "首领";
        }
        else if (str.Equals("The Venom"))
        {
            str = "毒液";
        }
        else if (str.Equals("The Swoop"))
        {
            str = "猛力";
        }
        else if (str.Equals("The Shatter"))
        {
            str = "破坏王";
        }
        else if (str.Equals("The Speeder"))
        {
            str = "变速精灵";
        }
        else if (str.Equals("The Infinity"))
        {
            str = "飞燕";
        }
        else if (str.Equals("The Steampunk"))
        {
            str = "蒸汽朋克";
        }
        else if (str.Equals("The Ridley"))
        {
            str = "雷德利";
        }
        else if (str.Equals("The Growler"))
        {
            str = "咆哮者";
        }
        else if (str.Equals("The Wild"))
        {
            str = "狂野";
        }
        else if (str.Equals("The Sleigher"))
        {
            str = "飞驰";
        }
        else if (str.Equals("The Sinner"))
        {
            str = "救赎";
        }
        else if (str.Equals("The Beat"))
        {
            str = "贝特";
        }
        else if (str.Equals("The Breeze"))
        {
            str = "布雷兹";
        }
        else if (str.Contains("Helper"))
        {
            str = "卡麦";
        }
        // Unmatched labels come back unchanged.
        return str;
    }
}
