using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's Global: the object Splash creates once, after the save game is loaded, and that lives
/// across scenes (Global.Awake). It starts the game's services, in this order:
/// 1. remote settings (CloudSettings, AdConfiguration), which later services read;
/// 2. install attribution (AppsFlyer) and the launch report to Facebook, each only when its key is
///    set, since the first commit holds neither key;
/// 3. the store, which restores owned products into the loaded save;
/// 4. cloud save, then Google Play Games, then the sign-in: Play Games reads at its start whether
///    cloud save is on, and cloud save must be listening when the sign-in result comes;
/// 5. the gamepad;
/// 6. missions, whose stats the offers read;
/// 7. seasons, before Splash's first SeasonsBase.Update;
/// 8. the services that fetch the cloud config: the update check, server messages, the
///    cross-promotion and the loading-screen pictures;
/// 9. last, the offers, whose conditions check seasons and mission stats.
/// </summary>
public class BrakesGlobal : Global
{
    /// <summary>
    /// Keys the first commit does not hold, set like BannerAd.admobBannerAdUnit; a service whose
    /// key is empty is not started.
    /// </summary>
    public static string appsFlyerDevKey = string.Empty;
    public static string appsFlyerIosAppId = string.Empty;
    public static string facebookAppId = string.Empty;

    /// <summary>
    /// Does nothing once a Global exists. The object is named "Global" because AppsFlyer sends its
    /// callbacks to the object of that name.
    /// </summary>
    public static void Create()
    {
        if (instance != null)
        {
            return;
        }
        new GameObject("Global").AddComponent<BrakesGlobal>();
    }

    protected override void Awake()
    {
        base.Awake();

        CloudSettings.Setup();
        AdConfiguration.Setup();

        if (!string.IsNullOrEmpty(appsFlyerDevKey))
        {
            DraranorAppsFlyer.Setup(appsFlyerDevKey, appsFlyerIosAppId, Application.identifier);
        }
        if (!string.IsNullOrEmpty(facebookAppId))
        {
            Facebook.OnLaunch(facebookAppId);
        }

        StoreManager.Create(GetNonConsumableProductIds, GetConsumableProductIds);

        DraranorCloudSave.Create();
        GameCenter_GPGSManager.Create();
        GameCenter_GPGSManager.SignIn();

        Gamepad.Create();

        gameObject.AddComponent<BrakesMissions>();

        Seasons.Init();

        // A version the config names as outdated or blacklisted locks the game on the home screen.
        CloudConfig.CheckUpdateRequired(result =>
        {
            GameManager.gameVersionLocked = result != CloudConfig.VersionCheckResult.Valid;
        });
        DraranorMessages.GetMessagesFromServer();
        XPromo.SetupXPromoNotification();
        LoadingBackground.Setup();

        BrakesOffers.Setup();
    }

    /// <summary>
    /// Everything sold once: vehicles, costumes, packs, and the shop's non-consumable items (remove
    /// ads, the doublers). The screens ask the store for the prices of all of them.
    /// </summary>
    static string[] GetNonConsumableProductIds()
    {
        List<string> ids = new List<string>();
        foreach (VehicleInfo vehicle in VehicleInfoSet.instance.data)
        {
            AddId(ids, vehicle.id);
        }
        foreach (CostumeItemInfo costume in CostumeInfoSet.instance.data)
        {
            AddId(ids, costume.GetId());
        }
        foreach (string pack in PurchasePacks.GetPackIDs())
        {
            AddId(ids, pack);
        }
        foreach (ShopItemDataSet.ShopItemData item in ShopItemDataSet.instance.data)
        {
            if (!item.consumable)
            {
                AddId(ids, item.ID);
            }
        }
        AddId(ids, GameData.UNLOCK_ADS_PRODUCT_ID);
        AddId(ids, GameData.COIN_DOUBER_ID);
        AddId(ids, GameData.DISTANCE_DOUBLER_ID);
        return ids.ToArray();
    }

    /// <summary>
    /// The shop's consumable items: coins, power-ups, miles and power-up packs.
    /// </summary>
    static string[] GetConsumableProductIds()
    {
        List<string> ids = new List<string>();
        foreach (ShopItemDataSet.ShopItemData item in ShopItemDataSet.instance.data)
        {
            if (item.consumable)
            {
                AddId(ids, item.ID);
            }
        }
        return ids.ToArray();
    }

    static void AddId(List<string> ids, string id)
    {
        if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
        {
            ids.Add(id);
        }
    }
}
