using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store's bundles: each pack is one product that grants a set of vehicles, costumes or other
/// packs. Loaded from &lt;ResourceRoot&gt;/PurchasePacks like the other data sets; without the asset
/// there are no packs.
/// </summary>
[CreateAssetMenu(fileName = "PurchasePacks")]
public class PurchasePacks : ScriptableObject
{
    [Serializable]
    public class Pack
    {
        [Tooltip("The product_id of the pack, as used by the App Store and Google Play.")]
        public string productID;
        [Tooltip("The product_ids of the vehicles, costumes and packs in the pack.")]
        public string[] productIDs;

        /// <summary>
        /// The pack's name, translated with its product id as the key.
        /// </summary>
        public string title
        {
            get { return Translation.Get(productID); }
        }
    }

    public Pack[] packs;

    static PurchasePacks _instance;

    static PurchasePacks instance
    {
        get
        {
            // Stays null while the asset is missing, and the load is tried again on each access.
            // Unity's == null, unlike ??, also catches an asset destroyed since it was loaded.
            if (_instance == null) _instance = Resources.Load<PurchasePacks>(Global.ResourceRoot + "/PurchasePacks");
            return _instance;
        }
    }

    static Pack[] allPacks
    {
        get
        {
            PurchasePacks set = instance;
            return set == null || set.packs == null ? new Pack[0] : set.packs;
        }
    }

    /// <summary>
    /// Null for an id that is not a pack.
    /// </summary>
    public static Pack GetPackFromPackProductID(string id)
    {
        foreach (Pack pack in allPacks)
        {
            if (pack.productID == id)
            {
                return pack;
            }
        }
        return null;
    }

    public static string[] GetPackIDs()
    {
        return Array.ConvertAll(allPacks, pack => pack.productID);
    }

    /// <summary>
    /// The packs that can be sold: each has a product id and at least one item, and every item is
    /// a known vehicle, costume or pack.
    /// </summary>
    public static Pack[] GetAllValidPacks()
    {
        List<Pack> valid = new List<Pack>();
        foreach (Pack pack in allPacks)
        {
            if (string.IsNullOrEmpty(pack.productID) || pack.productIDs == null || pack.productIDs.Length == 0)
            {
                continue;
            }
            if (Array.TrueForAll(pack.productIDs, IsKnownItem))
            {
                valid.Add(pack);
            }
        }
        return valid.ToArray();
    }

    static bool IsKnownItem(string id)
    {
        return VehicleInfoSet.instance.GetIndex(id) >= 0
            || CostumeInfoSet.instance.GetIndex(id) >= 0
            || GetPackFromPackProductID(id) != null;
    }
}
