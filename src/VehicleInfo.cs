/*
 * Editor-created data asset describing one vehicle: its store identity, availability flags, prefab
 * loading, coin pricing with per-vehicle overrides, and an optional bundled costume that is looked
 * up on demand and cached.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "NewVehicleInfo")]
public class VehicleInfo : ScriptableObject {

    [Tooltip("The product_id, as used by the App Store and Google Play.")]
    public string id;
    [Tooltip("Vehicles of the same basic type should have the same group id.")]
    public string groupId;
    public bool premium;
    [Tooltip("Special vehicles will not be made available as trials or prizes.")]
    public bool special;
    [Tooltip("Bonus coins received for puchasing the vehicle with real money.")]
    public int bonusCoins;
    [Tooltip("Display name (in english) shown to the user.")]
    public string label;
    /// <summary>
    /// Not saved in the asset; VehicleInfoSet assigns it from the vehicle's position in its data
    /// array when that set is enabled.
    /// </summary>
    [NonSerialized]
    public int index;
    public int set;
    [Tooltip("Special vehicles Ability")]
    public Vehicle.Ability specialAbility = Vehicle.Ability.None;
    [Tooltip("Is this avaliable through a secret action?")]
    public bool available_secret = false;
    [Tooltip("Should this be enabled")]
    public bool available_store = true;
    [Tooltip("Should this be available in the prize pool?")]
    public bool available_prizepool = true;
    public string prefabName;
    public string prefabNameGhost = "GhostCar";
    public RuntimeAnimatorController characterAnimController;
    [Tooltip("Set this to be greater than -1 to override the coin cost set by the category to be unique for this vehicle")]
    public int overrideCoinCost = -1;
    [Tooltip("Set this to be greater than -1 to override if you can purchase this vehicle with coins (0=false, 1=true)")]
    public int overrideCanPurchaseCoins = -1;
    [Tooltip("Enter theme ID for a theme that this vehicle unlocks")]
    public int themeOverride = -1; //Set in inspector, This is used to make a the corresponding theme id available if this vehicle is available

    [SerializeField]
    private string bundledCostumeID; //ID of the costume that comes with this vehicle (optional)
    private CostumeItemInfo _bundledCostume;

    public bool active {
        get {
            // A vehicle counts as active if any one of its three availability routes is on.
            return available_store || available_prizepool || available_secret;
        }
    }

    public GameObject LoadPrefab() {
        return BrakesBundleManager.LoadVehiclePrefabSync(this);
    }

    public GameObject LoadGhostPrefab() {
        return LoadPrefab();
    }

    public int GetCoinsCost() {
        // An override of 0 or more wins; otherwise a special vehicle costs 2000, a premium one
        // 1000 and any other 500, e.g. a premium vehicle with override -1 costs 1000.
        if (overrideCoinCost > -1) return overrideCoinCost;
        if (special) return 2000;
        if (premium) return 1000;
        return 500;
    }

    public bool GetCanPurchaseWithCoins() {
        // Without an override, only special vehicles can be bought with coins; with one, 1 allows
        // it and any other value forbids it.
        if (overrideCanPurchaseCoins == -1) {
            if (special) return true;
            if (premium) return false;
            else return false;
        } else {
            return overrideCanPurchaseCoins == 1;
        }
    }

    public CostumeItemInfo bundledCostume {
        get {
            // An empty ID means no bundled costume. Otherwise the lookup result is cached, and a
            // null result is looked up again on each access.
            if (String.IsNullOrEmpty(bundledCostumeID)) return null;
            if (_bundledCostume == null) _bundledCostume = CostumeInfoSet.instance.GetData(bundledCostumeID);
            return _bundledCostume;
        }
    }

    public bool HasThemeOverride() {
        return (themeOverride != -1);
    }
}
