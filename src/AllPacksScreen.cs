/*
 * Keeps the list of valid purchase packs and opens the pack-contents screen for a chosen pack.
 * Awake caches the packs and the sibling PackScreen, so the lookups by product ID (GetPack,
 * GetPackName, GetPackID) rely on Awake having run first. GetPackID maps an item to the first pack
 * that contains it and is not fully owned. Deep links with the "pack" key pass their path to the
 * static handleOpenPack callback when a matching pack exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllPacksScreen : MonoBehaviour
{
    PurchasePacks.Pack[] packs;

    public static AllPacksScreen instance;

    public PackScreen packContentsScreen;

    string lastIDShown = string.Empty;

    Transform xForm;

    [System.NonSerialized]
    public int largestPack;

    void Awake()
    {
        instance = this;

        xForm = transform;
        // Searching from the parent with includeInactive true finds the PackScreen even when it is
        // a hidden sibling.
        packContentsScreen = xForm.parent.GetComponentInChildren<PackScreen>(true);

        // Turning the screen on and then off lets its activation callbacks run once while it ends
        // up hidden.
        packContentsScreen.gameObject.SetActive(true);
        packContentsScreen.gameObject.SetActive(false);
        packs = PurchasePacks.GetAllValidPacks();

        // largestPack ends as the highest productIDs count, e.g. packs of 3, 5 and 2 items give 5;
        // with no packs it stays 0.
        for (int i = 0; i < packs.Length; i++)
        {
            if (packs[i].productIDs.Length > largestPack)
                largestPack = packs[i].productIDs.Length;
        }

    }

    public string GetPackID(string itemID)
    {
        string packID = string.Empty;
        // The scan stops at the first match, so an item in several packs yields the earliest
        // unowned pack in array order. Fully owned packs are skipped, and an empty string comes
        // back when nothing matches.
        for (int i = 0; i < packs.Length; i++)
        {
            if (!string.IsNullOrEmpty(packID))
                break;

            string[] pIDs = packs[i].productIDs;

            if (IsPackAlreadyOwned(pIDs))
                continue;

            for (int j = 0; j < pIDs.Length; j++)
            {
                if (pIDs[j] == itemID)
                {
                    packID = packs[i].productID;
                    break;
                }
            }
        }
        return packID;
    }

    /// <summary>
    /// Returns false as soon as one ID is a vehicle or costume not yet available. IDs found in
    /// neither set are ignored, so an empty array, or one holding only unknown IDs, counts as
    /// owned.
    /// </summary>
    bool IsPackAlreadyOwned(string[] packIDs)
    {
        for (int i = 0; i < packIDs.Length; i++)
        {
            int index = VehicleInfoSet.instance.GetIndex(packIDs[i]);
            if (index >= 0)
            {
                if (!GameData.GetVehicleAvailable(index))
                {
                    return false;
                }
            }
            else
            {
                int costumeIndex = CostumeInfoSet.instance.GetIndex(packIDs[i]);
                if (costumeIndex >= 0)
                {
                    if (!GameData.GetCostumeAvailable(costumeIndex))
                        return false;
                }
            }

        }
        return true;
    }
    public string GetPackName(string ID)
    {
        PurchasePacks.Pack pack = GetPack(ID);
        // ID must match a loaded pack, since GetPack returns null otherwise.
        return pack.title;
    }

    public void GoToPack(string ID)
    {
        // Showing the same pack again only reactivates the screen and has it update its state. A
        // new ID also rebuilds the contents through Show.
        ToPackScreen(ID == lastIDShown);

        if (ID == lastIDShown)
            return;

        lastIDShown = ID;

        PurchasePacks.Pack pack = GetPack(ID);
        packContentsScreen.Show(pack);
        Debug.Log("tester--AllPacksScreen--GoToPack:" + pack.title);
    }

    PurchasePacks.Pack GetPack(string ID)
    {
        for (int i = 0; i < packs.Length; i++)
        {
            if (packs[i].productID == ID)
                return packs[i];
        }
        return null;
    }

    void ToPackScreen(bool bUpdateState)
    {
        packContentsScreen.gameObject.SetActive(true);
        if (bUpdateState)
            packContentsScreen.UpdateState();
    }

    /// <summary>
    /// Receives the pack product ID taken from a "pack" deep link path.
    /// </summary>
    public static System.Action<string> handleOpenPack;

    public static void RegisterDeeplinkHandlers()
    {
        // The link path is used as the pack product ID. Nothing happens if no pack has that ID or
        // no callback is set.
        DeepLinks.RegisterDeeplinkHandler("pack", (string path, Dictionary<string, object> args) => 
        {
            PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(path);
            if (pack!= null && handleOpenPack != null )
            {
                handleOpenPack(path);
          
            }
        });
    }

    void OnDestroy()
    {
        instance = null;
    }
}
