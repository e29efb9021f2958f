/*
 * Turns gameplay, shop, advertising, screen and UI events into analytics calls, sent to some mix
 * of GoogleAnalyticsV4 (when getInstance returns non-null), UnityEngine.Analytics custom events
 * and DraranorAppsFlyer. Currency gains go through GainResource, which the bonus, milestone,
 * mission, IAP, powerup and per-run methods call with a currency name, amount, item type and item
 * id. Per-run coins and distance build up in static counters and are passed to GainResource in
 * whole blocks, with the remainders handed over by the Flush methods. IAP bonus grants are
 * de-duplicated per index through comma-separated lists in PlayerPrefs. Screen timing keeps the
 * current screen and its start time in static fields and is adjusted by a pause handler that
 * OpenScreen registers on its first call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;

/// <summary>
/// Static and stateless apart from the private fields, so every caller in the game shares the same
/// counters, bonus lists and screen-timing state.
/// </summary>
public static class Analytics
{
    /// <summary>
    /// Indices already credited by ApplyIAPBonusCar; null until first use, then loaded from
    /// PlayerPrefs and rewritten after each addition.
    /// </summary>
    private static List<int> ownedIAPBonusCars;
    /// <summary>
    /// Same role as ownedIAPBonusCars, for ApplyIAPBonusCostume, under its own PlayerPrefs key.
    /// </summary>
    private static List<int> ownedIAPBonusCostumes;

    /// <summary>
    /// Running totals not yet passed to GainResource: plain and doubled coins, plain and doubled
    /// distance. AddCoinsForRun and AddDistanceForRun keep each below one reporting block after a
    /// call that exceeds it, and the Flush methods reduce them.
    /// </summary>
    private static int trackCoins, trackCoinsDoubled, distance, distanceDoubled;

    public static void GainResource(string currency, int amount, string itemType, string itemId)
    {
    }

    public static void SpendResource(string currency, int amount, string itemType, string itemId)
    {
    }

    /// <summary>
    /// Credits the coin bonus for an index at most once, even across sessions, because the set of
    /// credited indices is stored in PlayerPrefs. The list is loaded lazily on first call; a repeat
    /// index returns without calling GainResource. Index 43 gets its own item id and every other
    /// index shares "IAPBonusCar".
    /// </summary>
    public static void ApplyIAPBonusCar(int idx, int coins)
    {
        if (ownedIAPBonusCars == null)
            ownedIAPBonusCars = InitIdxList("analytics.iap-bonus-car");
        if (ownedIAPBonusCars.Contains(idx))
            return;
        else
        {
            GainResource("Coins", coins, "IAP", (idx == 43 ? "IAPBonusMonty" : "IAPBonusCar"));
            ownedIAPBonusCars.Add(idx);
            // Saves the whole list after each addition, so a bonus already credited is remembered
            // even if the app stops before any later call.
            SaveIdxList("analytics.iap-bonus-car", ownedIAPBonusCars);
        }
    }

    /// <summary>
    /// Costume twin of ApplyIAPBonusCar: lazy load, skip indices already credited, otherwise pass
    /// the coins to GainResource, remember the index and save the list.
    /// </summary>
    public static void ApplyIAPBonusCostume(int idx, int coins)
    {
        if (ownedIAPBonusCostumes == null)
            ownedIAPBonusCostumes = InitIdxList("analytics.iap-bonus-costume");
        if (ownedIAPBonusCostumes.Contains(idx))
            return;
        else
        {
            GainResource("Coins", coins, "IAP", "IAPBonusCostume");
            ownedIAPBonusCostumes.Add(idx);
            SaveIdxList("analytics.iap-bonus-costume", ownedIAPBonusCostumes);
        }
    }

    /// <summary>
    /// Reads a comma-separated PlayerPrefs string and splits it; a missing key and an empty stored
    /// string both yield null rather than an empty array.
    /// </summary>
    private static string[] GetList(string key)
    {
        string _string = PlayerPrefs.GetString(key, string.Empty);
        return string.IsNullOrEmpty(_string) ? null : _string.Split(',');
    }

    /// <summary>
    /// A null list leaves the stored value unchanged. An empty array is stored as an empty string,
    /// which GetList reads back as null, so an empty list survives a save and load.
    /// </summary>
    private static void SetList(string key, string[] list)
    {
        if (list == null)
            return;
        PlayerPrefs.SetString(key, string.Join(",", list));
    }

    /// <summary>
    /// Parses each stored piece with Convert.ToInt32, so "3,7,12" becomes [3, 7, 12]. A piece that
    /// is not an integer throws FormatException. With nothing stored, it returns a new empty list.
    /// </summary>
    private static List<int> InitIdxList(string key)
    {
        string[] stringList = GetList(key);
        return stringList == null ? new List<int>(1) : new List<int>(Array.ConvertAll(stringList, Convert.ToInt32));
    }

    /// <summary>
    /// Turns each index into its string and writes them joined by commas; [3, 7] is stored as
    /// "3,7".
    /// </summary>
    private static void SaveIdxList(string key, List<int> list)
    {
        string[] strlist = new string[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            strlist[i] = list[i].ToString();
        }
        SetList(key, strlist);
    }

    /// <summary>
    /// Picks the smallest threshold that still covers the count. The checks run from largest to
    /// smallest and each later match overwrites the name: 60 gives "Milestone75", 50 gives
    /// "Milestone50", 100 gives "Milestone150", and anything above 150 keeps "Milestone200". A
    /// string that is not a number makes Convert.ToInt32 throw.
    /// </summary>
    public static void MilestoneCoins(string value)
    {
        int count = Convert.ToInt32(value);
        string eventName = "Milestone200";
        if (count <= 150)
        {
            eventName = "Milestone150";
        }
        if (count <= 75)
        {
            eventName = "Milestone75";
        }
        if (count <= 50)
        {
            eventName = "Milestone50";
        }
        GainResource("Coins", count, "Milestone", eventName);
    }

    public static void MissionCoins(int val)
    {
        // Integer division by 50, clamped to 1..3: 30 gives 0, clamped to 1, so "MissionCoin50";
        // 120 gives 2, so "MissionCoin100"; 500 gives 10, clamped to 3, so "MissionCoin150".
        // Because of the clamp, one of the three cases always matches. The reported amount is
        // always val itself.
        int category = Mathf.Clamp(val / 50, 1, 3);
        string name = string.Empty;
        switch (category)
        {
            case 1:
                name = "MissionCoin50";
                break;
            case 2:
                name = "MissionCoin100";
                break;
            case 3:
                name = "MissionCoin150";
                break;
        }
        GainResource("Coins", val, "Missions", name);
    }

    /// <summary>
    /// Same largest-to-smallest overwrite as MilestoneCoins: 900 gives "MissionDistance1000", 1200
    /// gives "MissionDistance1500", and anything above 1500 keeps "MissionDistance2000".
    /// </summary>
    public static void MissionMiles(int val)
    {
        string name = "MissionDistance2000";
        if (val <= 1500)
        {
            name = "MissionDistance1500";
        }
        if (val <= 1000)
        {
            name = "MissionDistance1000";
        }
        GainResource("Distance", val, "Missions", name);
    }

    public static void PrizeCollected(int levelIdx)
    {
    }

    /// <summary>
    /// Maps a shop item's type and value to a currency and item id, then passes item.value as the
    /// amount. Only the pack sizes listed below get an id. Any other value, or a type not handled
    /// here, leaves the id or currency empty, and the guard at the end returns without calling
    /// GainResource.
    /// </summary>
    public static void IAPResource(ShopItemDataSet.ShopItemData item)
    {
        string itemId = string.Empty;
        string currency = string.Empty;
        switch (item.type)
        {
            case ShopItemDataSet.ShopItemData.ConsumableType.COINS:
                switch (item.value)
                {
                    case 400:
                        itemId = "CoinPack400";
                        break;
                    case 1200:
                        itemId = "CoinPack1200";
                        break;
                    case 2000:
                        itemId = "CoinPack2000";
                        break;
                    case 8000:
                        itemId = "CoinPack8000";
                        break;
                }
                currency = "Coins";
                break;
            case ShopItemDataSet.ShopItemData.ConsumableType.MILES:
                switch (item.value)
                {
                    case 25000:
                        itemId = "DistanceBoost25000";
                        break;
                    case 75000:
                        itemId = "DistanceBoost75000";
                        break;
                    case 150000:
                        itemId = "DistanceBoost150000";
                        break;
                    case 225000:
                        itemId = "DistanceBoost225000";
                        break;
                    case 400000:
                        itemId = "DistanceBoost400000";
                        break;
                }
                currency = "Distance";
                break;
            case ShopItemDataSet.ShopItemData.ConsumableType.SHIELD:
            case ShopItemDataSet.ShopItemData.ConsumableType.ARMOR:
            case ShopItemDataSet.ShopItemData.ConsumableType.LMG:
            case ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS:
            case ShopItemDataSet.ShopItemData.ConsumableType.PACK:
                // For the five powerup types, the product prefix comes from the type and the
                // suffix from the pack size; a SHIELD item of value 16 becomes "ShieldPack16".
                string product = string.Empty;
                switch (item.type)
                {
                    case ShopItemDataSet.ShopItemData.ConsumableType.LMG:
                        product = "LMG";
                        break;
                    case ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS:
                        product = "Missile";
                        break;
                    case ShopItemDataSet.ShopItemData.ConsumableType.SHIELD:
                        product = "Shield";
                        break;
                    case ShopItemDataSet.ShopItemData.ConsumableType.ARMOR:
                        product = "Armor";
                        break;
                    case ShopItemDataSet.ShopItemData.ConsumableType.PACK:
                        product = "Multi";
                        break;
                }
                switch (item.value)
                {
                    case 5:
                        itemId = product + "Pack5";
                        break;
                    case 16:
                        itemId = product + "Pack16";
                        break;
                }
                currency = "Powerup";
                break;
        }
        // Both strings must be set. This drops unknown pack sizes (for example COINS with value
        // 500) and any type with no case above.
        if (string.IsNullOrEmpty(currency) || string.IsNullOrEmpty(itemId))
        {
            return;
        }
        GainResource(currency, item.value, "IAP", itemId);
    }

    /// <summary>
    /// Only values at or above zero are counted. One of the four abilities becomes a name such as
    /// "TrackLMG"; any other non-negative value leaves the name empty and is counted as plain
    /// "Track".
    /// </summary>
    public static void TrackPowerup(Vehicle.Ability ability)
    {
        if (ability >= 0)
        {
            string name = string.Empty;
            switch (ability)
            {
                case Vehicle.Ability.LMG:
                    name = "LMG";
                    break;
                case Vehicle.Ability.Missiles:
                    name = "Missile";
                    break;
                case Vehicle.Ability.Shield:
                    name = "Shield";
                    break;
                case Vehicle.Ability.Armor:
                    name = "Armor";
                    break;
            }
            GainResource("Powerup", 1, "CoreGameplay", "Track" + name);
        }
    }

    /// <summary>
    /// Adds to the matching counter. Once it goes above 10, it passes whole tens to GainResource
    /// and keeps only the remainder. Example: a counter at 8 plus 5 gives 13, so 10 is passed and 3
    /// stays. A counter of exactly 10 is not passed on until it goes above 10 or
    /// FlushAggregatedCoins runs.
    /// </summary>
    public static void AddCoinsForRun(int value, bool doubled)
    {
        if (doubled)
        {
            trackCoinsDoubled += value;
            if (trackCoinsDoubled > 10)
            {
                int amt = trackCoinsDoubled / 10;
                trackCoinsDoubled = trackCoinsDoubled % 10;
                GainResource("Coins", amt * 10, "CoreGameplay", "TrackCoinDoubler");
            }
        }
        else
        {
            trackCoins += value;
            if (trackCoins > 10)
            {
                int amt = trackCoins / 10;
                trackCoins = trackCoins % 10;
                GainResource("Coins", amt * 10, "CoreGameplay", "TrackCoin");
            }
        }

    }

    /// <summary>
    /// Passes whatever is left in both coin counters, including 0, to GainResource and resets both,
    /// so the next run starts from zero.
    /// </summary>
    public static void FlushAggregatedCoins()
    {
        GainResource("Coins", trackCoins, "CoreGameplay", "TrackCoin");
        GainResource("Coins", trackCoinsDoubled, "CoreGameplay", "TrackCoinDoubler");
        trackCoins = 0;
        trackCoinsDoubled = 0;
    }

    /// <summary>
    /// Same batching as AddCoinsForRun with blocks of 1000. Example: a counter at 800 plus 450
    /// gives 1250, so 1000 is passed and 250 stays.
    /// </summary>
    public static void AddDistanceForRun(int value, bool doubled)
    {
        if (doubled)
        {
            distanceDoubled += value;
            if (distanceDoubled > 1000)
            {
                int amt = distanceDoubled / 1000;
                distanceDoubled = distanceDoubled % 1000;
                GainResource("Distance", amt * 1000, "CoreGameplay", "DistanceDoubler");
            }
        }
        else
        {
            distance += value;
            if (distance > 1000)
            {
                int amt = distance / 1000;
                distance = distance % 1000;
                GainResource("Distance", amt * 1000, "CoreGameplay", "DistanceOrganic");
            }
        }
    }

    /// <summary>
    /// Passes each distance counter rounded down to a multiple of 50 and keeps the rest for later.
    /// Example: 937 passes 900 and leaves 37 in the counter.
    /// </summary>
    public static void FlushAggregatedDistance()
    {
        GainResource("Distance", distance - distance % 50, "CoreGameplay", "DistanceOrganic");
        GainResource("Distance", distanceDoubled - distanceDoubled % 50, "CoreGameplay", "DistanceDoubler");
        distance %= 50;
        distanceDoubled %= 50;
    }

    /// <summary>
    /// Calls the Unity Analytics flush first, then hands the leftover coin and distance totals to
    /// GainResource.
    /// </summary>
    public static void Flush()
    {
        UnityEngine.Analytics.Analytics.FlushEvents();
        FlushAggregatedCoins();
        FlushAggregatedDistance();
    }

    /// <summary>
    /// Any exception raised while formatting or sending is caught and discarded, so logging an
    /// exception can never throw into the caller.
    /// </summary>
    public static void LogException(Exception exception, bool isFatal)
    {
        try
        {
            var googleAnalytics = GoogleAnalyticsV4.getInstance();
            var exceptionString = exception.ToString();
            if (googleAnalytics != null)
                googleAnalytics.LogException(exceptionString, isFatal);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Without reachability it logs "Offline" straight away. Otherwise the result of
    /// DraranorConnectivity.PingTest is logged from the callback it is given, so the event is sent
    /// when that callback runs.
    /// </summary>
    public static void LogOnline()
    {
        if (DraranorConnectivity.Reachable())
        {
            DraranorConnectivity.PingTest((bool connected) =>
            {
                _LogOnline(connected ? "Online" : "Offline");
            });
        }
        else
        {
            _LogOnline("Offline");
        }
    }

    /// <summary>
    /// Sends the same online or offline label to Google Analytics, if an instance exists, and to a
    /// Unity custom event.
    /// </summary>
    private static void _LogOnline(string msg)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("LogOnline", msg, String.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("LogOnline", new Dictionary<string, object>()
        {
            { "value", msg }
        });
    }

    public static void LogStartup(DateTime saveFileCreationDate, int mapDistance, int coinsInBank, int costumesOwned, int vehiclesOwned)
    {
        // Whole weeks by integer division of whole days: a save file 20 days old gives 2.
        var saveAgeInWeeks = ((DateTime.UtcNow - saveFileCreationDate).Days) / 7;


        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
        {
            googleAnalytics.LogEvent("Startup", "saveAgeInWeeks", saveAgeInWeeks.ToString() + " weeks", 0);

            // Google Analytics gets bucketed labels by integer division: 1234 coins gives "1200
            // coins", 56789 m gives "56000m", 37 costumes gives "30%", and anything under 100
            // coins, 1000 m or 10 items gives the zero label.
            googleAnalytics.LogEvent("Startup", "coinsInBank", coinsInBank < 100 ? "0 coins" : (coinsInBank / 100).ToString() + "00 coins", 0);
            googleAnalytics.LogEvent("Startup", "mapDistance", mapDistance < 1000 ? "0m" : (mapDistance / 1000).ToString() + "000m", 0);
            googleAnalytics.LogEvent("Startup", "costumesOwned", costumesOwned < 10 ? "0%" : (costumesOwned / 10).ToString() + "0%", 0);
            googleAnalytics.LogEvent("Startup", "vehiclesOwned", vehiclesOwned < 10 ? "0%" : (vehiclesOwned / 10).ToString() + "0%", 0);
            googleAnalytics.LogEvent("Startup", "iapAnything", GameData.HasInAppPurchasedAnything() ? "yes" : "no", 0);
            googleAnalytics.LogEvent("Startup", "adsPurchased", GameData.HasPaidToRemoveAds() ? "yes" : "no", 0);
            googleAnalytics.LogEvent("Startup", "coinDoublerPurchased", GameData.HasCoinDoubler() ? "yes" : "no", 0);
            googleAnalytics.LogEvent("Startup", "distanceDoublerPurchased", GameData.HasDistanceDoubler() ? "yes" : "no", 0);
            googleAnalytics.LogEvent("Startup", "failyMileClubPurchased", IAPShopScreen.GetUsersFlyerMilesTier().ToString(), 0);
        }

        // Unity Analytics gets the raw, unbucketed values and flags; the purchase checks are
        // called again here rather than reused from above.
        UnityEngine.Analytics.Analytics.CustomEvent("Startup", new Dictionary<string, object>()
        {
            { "saveAgeInWeeks", saveAgeInWeeks },
            { "coinsInBank", coinsInBank },
            { "mapDistance", mapDistance },
            { "costumesOwned%", costumesOwned },
            { "vehiclesOwned%", vehiclesOwned },
            { "iapAnything", GameData.HasInAppPurchasedAnything() },
            { "adsPurchased", GameData.HasPaidToRemoveAds() },
            { "coinDoublerPurchased", GameData.HasCoinDoubler() },
            { "distanceDoublerPurchased", GameData.HasDistanceDoubler() },
            { "failyMileClubPurchased", IAPShopScreen.GetUsersFlyerMilesTier() }
        });

        // AppsFlyer gets only the save age.
        DraranorAppsFlyer.Event("Startup", new Dictionary<string, string>() {
			{
				"saveAgeInWeeks", saveAgeInWeeks.ToString()
			} });
    }

    /// <summary>
    /// When the app last paused, recorded by LastScreenPauseStatusChecker and read when it resumes.
    /// </summary>
    private static DateTime pauseTime;
    /// <summary>
    /// Registered on GameManager.onApplicationPause by OpenScreen's first call. A pause records the
    /// time. A resume moves lastScreenTime earlier by the time spent paused.
    /// </summary>
    private static void LastScreenPauseStatusChecker(bool pauseStatus)
    {
        if (pauseStatus)
            pauseTime = DateTime.UtcNow;
        else
            lastScreenTime -= DateTime.UtcNow - pauseTime;
    }

    /// <summary>
    /// When lastScreen became the current screen; OpenScreen measures the time spent from this.
    /// </summary>
    private static DateTime lastScreenTime;
    /// <summary>
    /// Name of the screen being timed; null only before the first OpenScreen call and briefly
    /// inside OpenScreen after a log.
    /// </summary>
    private static string lastScreen;
    /// <summary>
    /// On a change of screen, logs how long the previous screen was shown, then makes the new
    /// screen current. A change is when DraranorString.Compare returns false for the old and new
    /// names. If 0.25 seconds or less has passed, nothing is logged and the old screen and start
    /// time are kept, so a brief flick through screens is timed as part of the screen before it.
    /// </summary>
    public static void OpenScreen(string screenName)
    {
        // lastScreen is null at the start of only the first call, because every later call leaves
        // it set, so the pause handler is added once.
        if (lastScreen == null)
            GameManager.onApplicationPause += LastScreenPauseStatusChecker;
        if (lastScreen != null && !DraranorString.Compare(lastScreen, screenName))
        {
            var spanAway = (DateTime.UtcNow - lastScreenTime);
            if (spanAway.TotalSeconds > 0.25)
            {
                var googleAnalytics = GoogleAnalyticsV4.getInstance();
                int timeSpentSeconds = (int)spanAway.TotalSeconds;
                if (googleAnalytics != null)
                    googleAnalytics.LogEvent("Screen", "timeSpent", timeSpentSeconds < 10 ? "0 seconds" : ((timeSpentSeconds / 10).ToString() + "0 seconds"), 0);
                UnityEngine.Analytics.Analytics.CustomEvent("Screen", new Dictionary<string, object>()
                {
                    { "timeSpent", (int)spanAway.TotalSeconds }
                });
                // Clearing it lets the block below take the new screen name and restart the clock.
                lastScreen = null;
            }
        }
        if (lastScreen == null)
        {
            lastScreen = screenName;
            lastScreenTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Sends the same zone and result to all three services.
    /// </summary>
    public static void AdvertisingEvent(string zone, string result)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Ad", zone, result, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("Ad", new Dictionary<string, object>()
        {
            { "zone", zone },
            { "result", result }
        });
        DraranorAppsFlyer.Event("Ad", new Dictionary<string, string>() { { "zone", zone }, { "result", result } });
    }

    /// <summary>
    /// AppsFlyer gets a dedicated event name with no parameters; Unity uses the shared "AdWatched"
    /// event, told apart by type.
    /// </summary>
    public static void RewardAdSuccess()
    {
        DraranorAppsFlyer.Event("Reward_Ad_watched", new Dictionary<string, string>() { });
        UnityEngine.Analytics.Analytics.CustomEvent("AdWatched", new Dictionary<string, object>()
        {
            { "type", "reward" }
        });
    }

    public static void InterstitialAdSuccess()
    {
        DraranorAppsFlyer.Event("Interstitial_Ad_watched", new Dictionary<string, string>() { });
        UnityEngine.Analytics.Analytics.CustomEvent("AdWatched", new Dictionary<string, object>()
        {
            { "type", "interstitial" }
        });
    }

    /// <summary>
    /// The same action and product go to all three services, with AppsFlyer using product and
    /// action as keys.
    /// </summary>
    public static void IAPEvent(string action, string product)
    {
        UnityEngine.Analytics.Analytics.CustomEvent("IAP", new Dictionary<string, object>()
        {
            { "action", action },
            { "product", product }
        });
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("IAP", action, product, 0);
        DraranorAppsFlyer.Event("IAP", new Dictionary<string, string>() { { "product", product }, { "action", action } });
    }

    public static void CoinsForProductEvent(string action, string product)
    {
        UnityEngine.Analytics.Analytics.CustomEvent("CoinsForProduct", new Dictionary<string, object>()
        {
            { "action", action },
            { "product", product }
        });
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("CoinsForProduct", action, product, 0);
        DraranorAppsFlyer.Event("CoinsForProduct", new Dictionary<string, string>() { { "product", product }, { "action", action } });
    }

    /// <summary>
    /// The amount is divided by 10^12 before both calls, so Unity Analytics and AppsFlyer receive
    /// the same scaled value. AppsFlyer gets it as a string with a fixed quantity of "1". The
    /// signature is optional and passed through to Unity only.
    /// </summary>
    public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature = null)
    {
        UnityEngine.Analytics.Analytics.Transaction(productId, amount / 1000000000000, currency, receiptPurchaseData, signature);
        DraranorAppsFlyer.PurchaseEvent(productId, currency, Convert.ToString(amount / 1000000000000), Convert.ToString(1));
    }

    /// <summary>
    /// Looks the vehicle id up by index, which must be valid for VehicleInfoSet.instance.data, and
    /// sends it to all three services.
    /// </summary>
    public static void VehicleSelected(int index)
    {
        string id = VehicleInfoSet.instance.data[index].id;
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Vehicle", "Selected", id, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("VehicleSelected", new Dictionary<string, object>()
        {
            { "id", id }
        });
        DraranorAppsFlyer.Event("VehicleSelected", new Dictionary<string, string>() { { "vehicleId", VehicleInfoSet.instance.data[index].id } });
    }

    /// <summary>
    /// Costume version of VehicleSelected, using GetId on the CostumeInfoSet entry at the index.
    /// </summary>
    public static void CostumeSelected(int index)
    {
        string id = CostumeInfoSet.instance.data[index].GetId();
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Costume", "Selected", id, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("CostumeSelected", new Dictionary<string, object>()
        {
            { "id", id }
        });
        DraranorAppsFlyer.Event("CostumeSelected", new Dictionary<string, string>() { { "costumeId", CostumeInfoSet.instance.data[index].GetId() } });
    }

    /// <summary>
    /// AppsFlyer uses the network name as the event name and the action as a key with an empty
    /// value.
    /// </summary>
    public static void SocialEvent(string network, string action)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogSocial(network, action, string.Empty);
        UnityEngine.Analytics.Analytics.CustomEvent("SocialEvent", new Dictionary<string, object>()
        {
            { "network", network },
            { "action", action }
        });
        DraranorAppsFlyer.Event(network, new Dictionary<string, string>() { { action, "" } });
    }

    /// <summary>
    /// Google Analytics and AppsFlyer get the distance in whole hundreds, padded to two digits:
    /// 1234.5 gives "1200m" and 345 gives "0300m". The same Unity payload goes out under three
    /// event names with the floored distance. It also logs the current theme and screen
    /// orientation.
    /// </summary>
    public static void GameOver(float travelled, bool bGhostRun = false)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Game", bGhostRun ? "GameOverGhost" : "GameOver", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m", 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameOver", new Dictionary<string, object>()
        {
            { "type", bGhostRun ? "Ghost" : "Normal" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverV2", new Dictionary<string, object>()
        {
            { "type", bGhostRun ? "Ghost" : "Normal" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverV3", new Dictionary<string, object>()
        {
            { "type", bGhostRun ? "Ghost" : "Normal" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        DraranorAppsFlyer.Event("Game", new Dictionary<string, string>() { { bGhostRun ? "GameOverGhost" : "GameOver", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m" } });
        ThemeUsed(bGhostRun);
        ScreenOrientation();
    }

    /// <summary>
    /// Same distance formatting and the same three Unity event names as GameOver, typed
    /// "NewBestDistance", but it does not log the theme or orientation.
    /// </summary>
    public static void NewBest(float travelled)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Game", "NewBestDistance", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m", 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameOver", new Dictionary<string, object>()
        {
            { "type", "NewBestDistance" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverV2", new Dictionary<string, object>()
        {
            { "type", "NewBestDistance" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverV3", new Dictionary<string, object>()
        {
            { "type", "NewBestDistance" },
            { "travelled", Mathf.FloorToInt(travelled) }
        });
        DraranorAppsFlyer.Event("Game", new Dictionary<string, string>() { { "NewBestDistance", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m" } });
    }

    /// <summary>
    /// Logs a quit, Ghost or Normal, to all three services, then the theme and orientation, as
    /// GameOver does.
    /// </summary>
    public static void GameQuit(bool bGhostRun = false)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Game", bGhostRun ? "QuitGhost" : "Quit", string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameQuit", new Dictionary<string, object>()
        {
            { "type", bGhostRun ? "Ghost" : "Normal" }
        });
        DraranorAppsFlyer.Event("Game", new Dictionary<string, string>() { { bGhostRun ? "QuitGhost" : "Quit", string.Empty } });
        ThemeUsed(bGhostRun);
        ScreenOrientation();
    }

    /// <summary>
    /// Sends only two of the GameOver Unity event names, with no distance. The theme is logged with
    /// the Replay label.
    /// </summary>
    public static void GameReplay()
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Game", "Replay", string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameOver", new Dictionary<string, object>()
        {
            { "type", "Replay" }
        });
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverV2", new Dictionary<string, object>()
        {
            { "type", "Replay" }
        });
        DraranorAppsFlyer.Event("Game", new Dictionary<string, string>() { { "Replay", string.Empty } });
        ThemeUsed(false, true);
        ScreenOrientation();
    }

    /// <summary>
    /// Sends the run's coin count to Google Analytics, as the label string, and to a Unity event.
    /// </summary>
    public static void CoinsCollectedInRun(int coins)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("CoinsCollected", "PerRun", coins.ToString(), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("CoinsCollected", new Dictionary<string, object>()
        {
            { "value", coins },
            { "type", "PerRun" }
        });
    }

    /// <summary>
    /// Reads the current theme from ThemeInfoSet.instance.data at ThemeInfo.currentIndex as a
    /// BrakesThemeInfo. Ghost takes precedence over replay. A plain run is labelled "Game" for
    /// Google Analytics but "Normal" for Unity.
    /// </summary>
    private static void ThemeUsed(bool bGhostRun = false, bool bReplay = false)
    {
        var theme = ThemeInfoSet.instance.data[ThemeInfo.currentIndex] as BrakesThemeInfo;
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("ThemeUsed", theme.themeUIname, bGhostRun ? "Ghost" : bReplay ? "Replay" : "Game", 0);
        UnityEngine.Analytics.Analytics.CustomEvent("ThemeUsed", new Dictionary<string, object>()
        {
            { "theme", theme.themeUIname },
            { "type", bGhostRun ? "Ghost" : bReplay ? "Replay" : "Normal" }
        });
    }

    public static void VehicleCrash(string section, Vector3 position)
    {
        // Packs truncated x into the high 32 bits and truncated y into the low 32 bits. The cast
        // to uint keeps a negative y from sign-extending over the x bits. Example: x 3.7 and y -2
        // give 3 << 32, which is 12884901888, OR 4294967294, giving 17179869182.
        long longPosition = ((long)position.x) << 32 | ((uint)(int)position.y);
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("VehicleCrash", "Section", section, longPosition);
        UnityEngine.Analytics.Analytics.CustomEvent("VehicleCrash", new Dictionary<string, object>()
        {
            { "section", section },
            { "position", longPosition }
        });
        DraranorAppsFlyer.Event("VehicleCrash", new Dictionary<string, string>() { { "section", section } });
    }

    /// <summary>
    /// Reads GameManager.instance.orientation as a string and sends it to Google Analytics and
    /// Unity.
    /// </summary>
    private static void ScreenOrientation()
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("OrientationUsed", GameManager.instance.orientation.ToString(), string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("OrientationUsed", new Dictionary<string, object>()
        {
            { "value", GameManager.instance.orientation.ToString() }
        });
    }

    /// <summary>
    /// Labels the present as "Coins_" plus the amount, so 250 gives "Coins_250". The Unity event
    /// key is spelled "ammount".
    /// </summary>
    public static void PresentCollected(int value)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Present", "Collected", "Coins_" + value, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("PresentCollected", new Dictionary<string, object>()
        {
            { "currency", "coins" },
            { "ammount", value }
        });
        DraranorAppsFlyer.Event("Present", new Dictionary<string, string>() { { "Collected", "Coins_" + value } });
    }

    /// <summary>
    /// Equipped.ToString() yields "True" or "False" for Unity and AppsFlyer, while Google Analytics
    /// gets "Equipped" or an empty label.
    /// </summary>
    public static void PrizeAwarded(int index, bool Equipped = true)
    {
        string id = VehicleInfoSet.instance.data[index].id;
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Prize_v2", id, Equipped ? "Equipped" : string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("PrizeVehicle_v2", new Dictionary<string, object>()
        {
            { "vehicleId", id },
            { "Equipped", Equipped.ToString() }
        });
        DraranorAppsFlyer.Event("Prize_v2", new Dictionary<string, string>() { { "Equipped", Equipped.ToString() }, { "vehicleId", VehicleInfoSet.instance.data[index].id } });
    }

    /// <summary>
    /// Costume version of PrizeAwarded. The Unity event name is "PrizeCostume", without the "_v2"
    /// the other two services use.
    /// </summary>
    public static void PrizeCostumeAwarded(int index, bool Equipped = true)
    {
        string id = CostumeInfoSet.instance.data[index].GetId();
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("PrizeCostume_v2", id, Equipped ? "Equipped" : string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("PrizeCostume", new Dictionary<string, object>()
        {
            { "costumeId", id },
            { "Equipped", Equipped.ToString() }
        });
        DraranorAppsFlyer.Event("PrizeCostume_v2", new Dictionary<string, string>() { { "Equipped", Equipped.ToString() }, { "costumeId", CostumeInfoSet.instance.data[index].GetId() } });
    }

    /// <summary>
    /// For Google Analytics, an ad-supported trial is "Advert" whatever the value of accepted, and
    /// otherwise it is "Accepted" or "Passed". Unity gets both flags. AppsFlyer gets the accepted
    /// or passed choice as a key set to "true".
    /// </summary>
    public static void FreeTrial(int index, bool accepted, bool adSupported = false)
    {
        string id = VehicleInfoSet.instance.data[index].id;
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("Trial", adSupported ? "Advert" : accepted ? "Accepted" : "Passed", id, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("Trial", new Dictionary<string, object>()
        {
            { "vehicleId", id },
            { "adSupported", adSupported },
            { "accepted", accepted }
        });
        DraranorAppsFlyer.Event("Trial", new Dictionary<string, string>()
        {
            { "AdSupported", (adSupported ? "true" : "false") },
            {(accepted ? "Accepted" : "Passed") , "true" },
            { "vehicleId", VehicleInfoSet.instance.data[index].id }
        });
    }

    /// <summary>
    /// Records whether a cross-promotion for the named game was accepted or declined, with the
    /// result as the AppsFlyer key set to "true".
    /// </summary>
    public static void xPromoResponded(bool accepted, string GameNameStr)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("xPromo", GameNameStr, (accepted ? "Accepted" : "Declined"), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("xPromo", new Dictionary<string, object>()
        {
            { "game", GameNameStr },
            { "result", (accepted ? "Accepted" : "Declined") }
        });
        DraranorAppsFlyer.Event("xPromo", new Dictionary<string, string>()
        {
            { "Game", GameNameStr},
            {accepted ? "Accepted" : "Declined" , "true" }
        });
    }

    /// <summary>
    /// Same pattern as xPromoResponded for a named banner; Unity stores the banner name under
    /// "game".
    /// </summary>
    public static void DraranorScreenBanner(string bannerName, bool accepted = true)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("DraranorScreenBanner", bannerName, (accepted ? "Accepted" : "Declined"), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("DraranorScreenBanner", new Dictionary<string, object>()
        {
            { "game", bannerName },
            { "result", (accepted ? "Accepted" : "Declined") }
        });
        DraranorAppsFlyer.Event("DraranorScreenBanner", new Dictionary<string, string>()
        {
            { "Banner", bannerName},
            {accepted ? "Accepted" : "Declined" , "true" }
        });
    }

    /// <summary>
    /// AppsFlyer uses the same "GameOverBanner" event name as GameOverBanner, with only the banner
    /// key, while Google Analytics and Unity use "GameOverBanner_shown".
    /// </summary>
    public static void GameOverBannerDisplayed(string bannerName)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("GameOverBanner_shown", bannerName, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverBanner_shown", new Dictionary<string, object>()
        {
            { "banner", bannerName }
        });
        DraranorAppsFlyer.Event("GameOverBanner", new Dictionary<string, string>()
        {
            { "Banner", bannerName},
        });
    }

    /// <summary>
    /// Records a game-over banner response to all three services, with accepted or declined as the
    /// result.
    /// </summary>
    public static void GameOverBanner(string bannerName, bool accepted = true)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("GameOverBanner", bannerName, (accepted ? "Accepted" : "Declined"), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("GameOverBanner", new Dictionary<string, object>()
        {
            { "banner", bannerName },
            { "result", (accepted ? "Accepted" : "Declined") }
        });
        DraranorAppsFlyer.Event("GameOverBanner", new Dictionary<string, string>()
        {
            { "Banner", bannerName},
            {accepted ? "Accepted" : "Declined" , "true" }
        });
    }

    /// <summary>
    /// Records a revive popup response; AppsFlyer gets the result as a key set to "true".
    /// </summary>
    public static void RevivePopup(bool accepted = true)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("RevivePopup", (accepted ? "Accepted" : "Declined"), string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("RevivePopup", new Dictionary<string, object>()
        {
            { "result", (accepted ? "Accepted" : "Declined") }
        });
        DraranorAppsFlyer.Event("RevivePopup", new Dictionary<string, string>() { { accepted ? "Accepted" : "Declined", "true" } });
    }

    /// <summary>
    /// Records a notification offer response; Unity stores the name under "offer" and AppsFlyer
    /// under "Banner".
    /// </summary>
    public static void NotificationOffer(string bannerName, bool accepted = true)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("NotificationOffer", bannerName, (accepted ? "Accepted" : "Declined"), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("NotificationOffer", new Dictionary<string, object>()
        {
            { "offer", bannerName },
            { "result", (accepted ? "Accepted" : "Declined") }
        });
        DraranorAppsFlyer.Event("NotificationOffer", new Dictionary<string, string>()
        {
            { "Banner", bannerName},
            {accepted ? "Accepted" : "Declined" , "true" }
        });
    }

    /// <summary>
    /// stored false means a first share ("new") and true means "reshare". AppsFlyer gets only the
    /// bare event.
    /// </summary>
    public static void SharedReplay(bool stored)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("ReplayShared", (!stored) ? "new" : "reshare", string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("ReplayShared", new Dictionary<string, object>()
        {
            { "type", (!stored) ? "new" : "reshare" }
        });
        DraranorAppsFlyer.Event("ReplayShared", new Dictionary<string, string>() { });
    }

    /// <summary>
    /// Google Analytics splits the result into accepted or declined with a Challenged or Watched
    /// label only when accepted. Unity folds it into one result, with "Rejected" for not accepted.
    /// </summary>
    public static void ReplayChallenge(bool accepted, bool challenged = false)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("ReplayChallenge", (accepted) ? "accepted" : "declined", (accepted ? challenged ? "Challenged" : "Watched" : string.Empty), 0);
        UnityEngine.Analytics.Analytics.CustomEvent("ReplayChallenge", new Dictionary<string, object>()
        {
            { "result", (!accepted ? "Rejected" : challenged ? "Challenged" : "Watched") }
        });
        DraranorAppsFlyer.Event("ReplayChallenge", new Dictionary<string, string>() { });
    }

    /// <summary>
    /// Records an unlocked theme id to Google Analytics and Unity.
    /// </summary>
    public static void UnlockTheme(string themeID)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("UnlockTheme", themeID, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("UnlockTheme", new Dictionary<string, object>()
        {
            { "ID", themeID }
        });
    }

    public static void UnlockedAllVehiclesInTheme(string themeID)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("UnlockedAllVehicles", "Theme", themeID, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("UnlockedAllVehicles", new Dictionary<string, object>()
        {
            { "Theme", themeID }
        });
    }

    public static void UnlockedAllCostumesInTheme(string themeID)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("UnlockedAllCostumes", "Theme", themeID, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("UnlockedAllCostumes", new Dictionary<string, object>()
        {
            { "Theme", themeID }
        });
    }

    /// <summary>
    /// accepted appears as an "Equipped" label for Google Analytics and as the boolean under
    /// "Equiped" for Unity.
    /// </summary>
    public static void CompletedMapMilestone(string tag, bool accepted)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("CompletedMapMilestone", tag, accepted ? "Equipped" : string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("CompletedMapMilestone", new Dictionary<string, object>()
        {
            { "Reward", tag },
            { "Equiped", accepted }
        });
    }

    public static void PowerupMenu(string usedPowerups)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("PowerupMenu", "Equipped", usedPowerups, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("PowerupMenu", new Dictionary<string, object>()
        {
            { "Equipped", usedPowerups }
        });
    }

    public static void StartMenuButton(string location)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("StartMenuButton", location, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("StartMenuButton", new Dictionary<string, object>()
        {
            { "location", location }
        });
    }

    /// <summary>
    /// Google Analytics gets empty action and label strings, and Unity gets the event with no
    /// parameters; the next two methods follow the same pattern.
    /// </summary>
    public static void RequestedNewMissions()
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("RequestedNewMissions", string.Empty, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("RequestedNewMissions");
    }

    public static void CompletedAssignedMissions()
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("CompletedAssignedMissions", string.Empty, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("CompletedAssignedMissions");
    }

    public static void ClaimedRewardForMissions()
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("ClaimedRewardForMissions", string.Empty, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("ClaimedRewardForMissions");
    }

    /// <summary>
    /// Google Analytics gets "offer (label)" as the action and the time as the event value. Unity
    /// also gets a joined field such as "starter__accepted" for an offer "starter".
    /// </summary>
    public static void PopupOfferDismissed(string offer, string label, bool accepted, int timeInSeconds)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("PopupOfferDismissed", string.Format("{0} ({1})", offer, label), (accepted ? "accepted" : "declined"), timeInSeconds);
        UnityEngine.Analytics.Analytics.CustomEvent("PopupOfferDismissed", new Dictionary<string, object>()
        {
            { "result", (accepted ? "accepted" : "declined") },
            { "label", label },
            { "offer", offer },
            { "timeInSeconds", timeInSeconds },
            { "offer_and_result", offer + "__" + (accepted ? "accepted" : "declined") }
        });
    }

    /// <summary>
    /// Prefixes the name so map sub-screens go through the same timing as every other screen, for
    /// example "mapscreen-world".
    /// </summary>
    public static void OpenMapScreen(string name)
    {
        OpenScreen("mapscreen-" + name);
    }

    /// <summary>
    /// Records which map option button was pressed to Google Analytics and Unity.
    /// </summary>
    public static void MapOptionButton(string button)
    {
        var googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent("MapOption", button, string.Empty, 0);
        UnityEngine.Analytics.Analytics.CustomEvent("MapOption", new Dictionary<string, object>()
        {
            { "value", button }
        });
    }
}
