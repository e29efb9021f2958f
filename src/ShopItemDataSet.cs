/*
 * Holds the shop item definitions as a ScriptableObject asset that is loaded from Resources on
 * first access to instance. OnEnable builds a map from each item ID to its array index, and
 * GetItem uses that map for lookups. Item titles and descriptions are not stored in the asset but
 * fetched from Translation, using the ID and the ID plus ".desc" as keys.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ShopItemDataSet")]
public class ShopItemDataSet : ScriptableObject
{
    [System.Serializable]
    public class ShopItemData
    {
        public enum ConsumableType
        {
            NONE,
            COINS,
            SHIELD,
            ARMOR,
            LMG,
            ROCKETS,
            MILES,
            PACK,
        }

        public ShopItemData(string _id, ConsumableType _type, bool _consumable, int _value, Color _mainColor, Color _secondaryColor, Sprite _icon, RectTransform _iconPrefab)
        {
            ID = _id;
            type = _type;
            consumable = _consumable;
            value = _value;
            mainColor = _mainColor;
            secondaryColor = _secondaryColor;
            icon = _icon;
            iconPrefab = _iconPrefab;
        }

        public string GetTitle()
        {
            return Translation.Get(ID);
        }

        public string GetDescription()
        {
            // The description key is the ID with ".desc" appended, so for an ID "pack1" the key is
            // "pack1.desc".
            return Translation.Get(ID + ".desc");
        }

        public string ID;
        public bool consumable;
        public ConsumableType type;
        public Sprite icon;
        public RectTransform iconPrefab;
        //An item may have multiple copies. e.g. packs, flyers
        //So just use this value to set the starting amount of the first "copy"
        [Tooltip("The number of coins/powerups you'll receive when purchasing this item.")]
        public int value;
        /// <summary>
        /// Each entry gives a consumable type and an amount granted with this item.
        /// </summary>
        public PackItem[] packItems;

        public Color mainColor;
        public Color secondaryColor;
    }

    public static ShopItemDataSet instance
    {
        get
        {
            // The asset is loaded once and cached in _instance, and later accesses return the
            // cached asset.
            return _instance ?? (_instance = Resources.Load<ShopItemDataSet>(Global.ResourceRoot + "/ShopItemDataSet"));
        }
    }

    private static ShopItemDataSet _instance;

    public float[] flyerMileTiers;

    public ShopItemData[] data;

    Dictionary<string, int> indexLookup;

    void OnEnable()
    {
        // The lookup is built only once and only when data exists, so entries added to data after
        // this point are not indexed.
        if (data == null || indexLookup != null) return;

        indexLookup = new Dictionary<string, int>(data.Length);
        for (int i = 0; i < data.Length; ++i)
            indexLookup[data[i].ID] = i;
    }

    public ShopItemData GetItem(string productId)
    {
        int index;
        // An ID with no entry gives null rather than throwing.
        return indexLookup.TryGetValue(productId, out index) ? data[index] : null;
    }

    [System.Serializable]
    public class PackItem
    {
        public ShopItemDataSet.ShopItemData.ConsumableType type;
        public int value;

        public PackItem(ShopItemDataSet.ShopItemData.ConsumableType _type, int _value)
        {
            type = _type;
            value = _value;
        }
    }
}
