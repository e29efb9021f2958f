/*
 * Holds the player's saved progress in one process-wide instance and exposes it through static
 * accessors. The saved data covers unlocked vehicles and costumes as bitsets, coin and consumable
 * ledgers, present timers, trial counters, lifetime stats and flags. During a run, gameplay writes
 * static session fields, and ApplySessionStats folds them into the saved instance. Store purchases
 * enter through ApplyConsumable and ApplyNonConsumable; the second fills static purchase bitsets
 * that are copied into the saved bitsets when they are queried. Load must run before the accessors
 * that dereference current. Save and Load go through Persist with a .dat/.tmp/.old file trio,
 * using a versioned binary layout that can still read older minor versions.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The constructor is private, and the only instances are made inside Load; every public member is
/// static and works on current.
/// </summary>
public class GameData {
    public const int DEFAULT_DRIVER = 0;
    public const int DRIVER_COUNT = 2;
    public const int DEFAULT_COSTUME_PHIL = 0;
    public const int DEFAULT_COSTUME_ANITA = 1;
    /// <summary>
    /// Costume bitset width: 18 bytes hold 144 bits, so costume indices run 0..143. Saves of minor
    /// 21 and later store exactly this many bytes, so changing this value changes the file layout.
    /// </summary>
    const int COSTUME_BYTES = 18;
    public const int DEFAULT_VEHICLE = 0;
    /// <summary>
    /// Vehicle bitset width: 22 bytes hold 176 bits, so vehicle indices run 0..175. For example,
    /// PIGGYBANK_VEHICLE (43) is stored in byte 5 (43 / 8), bit 3 (43 &amp; 7).
    /// </summary>
    const int VEHICLE_BYTES = 22;

    /// <summary>
    /// TimeToNextPresent measures this many hours from presentLastAwardedTime.
    /// </summary>
    const double PRESENT_INTERVAL_HOURS = 6.0;

    /// <summary>
    /// trialOfferRunsTilNext starts at the initial value and is reset to TRIAL_OFFER_INTERVAL by
    /// ActivateTrial or RejectTrial. Each trial grants TRIAL_RUNS runs, and ApplySessionStats
    /// counts runs down.
    /// </summary>
    const int TRIAL_OFFER_INTERVAL_INITIAL = 10;
    const int TRIAL_OFFER_INTERVAL = 25;
    const int TRIAL_RUNS = 3;

    /// <summary>
    /// Byte count of each set bitset, giving 16 bits; these bytes are read only from saves of minor
    /// 26 and later.
    /// </summary>
    const int SET_BYTES = 2;

    /// <summary>
    /// Buying this vehicle sets piggybankOwned, which makes GetCoinValue return 2.
    /// </summary>
    public const int PIGGYBANK_VEHICLE = 43;

    /// <summary>
    /// IsCostumeFree returns true for this costume index, so GetCostumeAvailable reports it as
    /// available without an unlock.
    /// </summary>
    const int DAN_TDM_COSTUME = 39;

    /// <summary>
    /// Bit values kept in the uint flags field and saved with it. Combine them with | and test them
    /// through GetFlag, SetFlag and ClearFlag.
    /// </summary>
    [System.Flags]
    public enum GameFlag : uint {
        None                         = 0x00000000,
        FirstRunComplete             = 0x00000002,
        FirstPresent                 = 0x00000004,
        FirstPrize                   = 0x00000008,
        FirstSelectCar               = 0x00000010,
        SecondRunComplete            = 0x00000020,
        SecondPresent                = 0x00000040
    }

    /// <summary>
    /// Raw GameFlag bits. Load_v_0_X zeroes them for saves older than minor 29.
    /// </summary>
    uint flags = 0;

    int prizesCollected = 0;
    int presentsCollected = 0;
    /// <summary>
    /// UTC time of the last present. TimeToNextPresent ignores it while presentsCollected is 0, so
    /// its construction-time value never delays the first present.
    /// </summary>
    DateTime presentLastAwardedTime = DateTime.UtcNow;

    int presentsForSeasonCollected = 0;
    int presentsForSeasonCollectedStreak = 0;
    DateTime presentForSeasonLastAwardedTime = DateTime.UtcNow;
    /// <summary>
    /// Season identifier recorded at the last seasonal present. GetPresentsForSeasonCollectedStreak
    /// compares it with SeasonsBase to decide whether the streak still counts.
    /// </summary>
    long presentsForSeasonIdentifier = 0;

    int trialsUsed = 0;
    int trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL_INITIAL;
    int trialRunsRemaining = 0;
    /// <summary>
    /// -1 means no trial vehicle. A value of 0 or more outside a trial makes IsTrialComplete report
    /// true.
    /// </summary>
    int trialVehicleIndex = -1;

    /// <summary>
    /// The coin balance is not stored as such: GetTotalCoinCount derives it as the sum of the
    /// income fields minus these three spent fields.
    /// </summary>
    int coinsSpentPrizes = 0;
    int coinsSpentProducts = 0;
    int coinsSpentRevives = 0;
    int coinsCollectedTotal = 0;
    int coinsByAd = 0;
    int coinsByPresent = 0;
    int coinsByMission=0;
    int coinsfromcarsforcoins = 0;
    int coinsPurchased = 0;
    int coinsFromMilestones = 0;

    int driverIndex = DEFAULT_DRIVER;
    int vehicleIndex = DEFAULT_VEHICLE;

    /// <summary>
    /// Saved bitset in which bit (i &amp; 7) of byte i / 8 marks vehicle i as unlocked.
    /// </summary>
    byte[] vehiclesUnlocked;
    /// <summary>
    /// Selected costume per driver: element 0 belongs to driver 0 and element 1 to driver 1.
    /// </summary>
    int[] costumeIndex;
    byte[] costumesUnlocked;

    float travelledDistanceMax = 0.0f;
    float travelledDistanceTotal = 0.0f;
    float thrownDistanceMax = 0.0f;
    float thrownDistanceTotal = 0.0f;
    float thrownHeightMax = 0.0f;
    int carFlipsMax = 0;
    int carFlipsTotal = 0;
    int treesHitTotal = 0;
    float distanceFromPurchase = 0f;
    float distanceFromReward = 0f;
    float distanceFromAds = 0f;
    float appliedDistanceFromPurchase = 0f;
    float appliedTravelDistance = 0f;
    float appliedDistanceFromReward = 0f;
    float appliedDistanceFromAds = 0f;

    /// <summary>
    /// The *Spent fields of the four consumables go negative: each Spend call adds -1, so the
    /// matching Get*Count is a plain sum of the three fields.
    /// </summary>
    int shieldsByMilestone = 0;
    int shieldsByPurchase = 0;
    int shieldsSpent = 0;

    int lmgsByMilestone = 0;
    int lmgsByPurchase = 0;
    int lmgsSpent = 0;

    int armorByMilestone = 0;
    int armorByPurchase = 0;
    int armorSpent = 0;

    int rocketsByMilestone = 0;
    int rocketsByPurchase = 0;
    int rocketsSpent = 0;

    /// <summary>
    /// Saved and loaded as SET_BYTES raw bytes each, with the vehicle sets written before the
    /// costume sets.
    /// </summary>
    byte[] costumeSetsUnlocked;
    byte[] vehicleSetsUnlocked;

    /// <summary>
    /// Read from the file for saves of minor 17 and later; Load_v_0_X sets it to 1 when loading any
    /// older save.
    /// </summary>
    byte version1player = 0;

    DateTime creationDate;

    /// <summary>
    /// The loaded instance. Load sets it to null while it reads, so IsLoaded is false until loading
    /// finishes.
    /// </summary>
    static GameData current = null;
    static bool newSaveGame;

    /// <summary>
    /// Purchase bitsets filled by ApplyNonConsumable. They are static and SaveData does not write
    /// them, so they last only for the process; GetVehiclePurchased and GetCostumePurchased copy
    /// set bits into the saved bitsets.
    /// </summary>
    static byte[] costumesIAP = new byte[COSTUME_BYTES];
    static byte[] vehiclesIAP = new byte[VEHICLE_BYTES];

    public const string UNLOCK_ADS_PRODUCT_ID = "rider.removeads";
    public const string COIN_DOUBER_ID = "fb.doubler.1";           // new coin doubler
    public const string DISTANCE_DOUBLER_ID = "fb.doublerdistance.1";
    /// <summary>
    /// Ownership flags set by ApplyNonConsumable; like the IAP bitsets, they are static and not
    /// written by SaveData.
    /// </summary>
    static bool adsRemoved = false;
    static bool piggybankOwned = false;
    static bool distanceDoublerOwned =false;
    static int coinsFromIAP = 0;
    static int vehiclePromo = -1;
    static int costumePromo = -1;
    static bool ownSkylineModHack = false;

    /// <summary>
    /// Per-run values written during gameplay. ApplySessionStats merges them into current, and
    /// ResetSessionStats zeroes them for the next run.
    /// </summary>
    public static float travelledDistance;
    public static float thrownDistance;
    public static float thrownHeight;
    public static int carFlips;
    public static int treesHit;
    public static int coinsCollected;

    public static bool GetIsVersion1Player() {
        // Returns false before Load has set current, instead of dereferencing null.
        return current != null && current.version1player > 0;
    }

    /// <summary>
    /// Defaults for a fresh save: vehicle 0 unlocked, the two default costumes unlocked and
    /// selected, and the creation time set to now in UTC.
    /// </summary>
    GameData() {
        vehiclesUnlocked = new byte[VEHICLE_BYTES];
        for(int i = 0; i < VEHICLE_BYTES; i++) {
            vehiclesUnlocked[i] = 0;
        }
        // Sets bit 0 of byte 0, which unlocks the default vehicle.
        vehiclesUnlocked[0] |= 1;

        costumeIndex = new int[2] { 0, 1 };
        costumesUnlocked = new byte[COSTUME_BYTES];
        for(int i = 0; i < COSTUME_BYTES; i++) {
            costumesUnlocked[i] = 0;
        }

        for(int i = 0; i < DRIVER_COUNT; i++) {
            int index = costumeIndex[i];
            // Each driver's starting costume is unlocked. Index 0 sets bit 0 and index 1 sets bit
            // 1, so byte 0 ends as 0x03.
            costumesUnlocked[index / 8] |= (byte)(1 << (index & 7));
        }

        creationDate = DateTime.UtcNow;

        costumeSetsUnlocked = new byte[SET_BYTES];
        vehicleSetsUnlocked = new byte[SET_BYTES];
    }

    /// <summary>
    /// Time of the last tree hit that was counted, in Unity's Time.time seconds.
    /// </summary>
    static float lastTreeHit = Time.time;
	public static void HitTree() {
        // Hits within 0.75 s of the last counted hit are dropped. For example, hits at 10.0, 10.5
        // and 11.0 count only 10.0 and 11.0, because 10.5 - 10.0 = 0.5 and 11.0 - 10.0 = 1.0.
        if(Time.time - lastTreeHit > 0.75f) {
            lastTreeHit = Time.time;
            treesHit++;
        }
    }

    public static bool GetFlag(GameFlag flag) {
        // True only if every bit of flag is set: FirstPrize | FirstPresent needs both bits, and
        // None always tests true.
        return (current.flags & (uint)flag) == ((uint)flag);
    }

    public static void SetFlag(GameFlag flag) {
        current.flags |= (uint)flag;
    }

    public static void ClearFlag(GameFlag flag) {
        // Clears only the given bits and leaves the other flags unchanged.
        current.flags &= ~((uint)flag);
    }

    public static void SetFlag(GameFlag flag, bool state) {
        if(state) SetFlag(flag); else ClearFlag(flag);
    }

    public static bool HasPaidToRemoveAds() {
        return adsRemoved;
    }

    public static bool HasCoinDoubler() {
        return piggybankOwned;
    }

    public static bool HasDistanceDoubler() {
        return distanceDoublerOwned;
    }

    public static void SetDriver(int index) {
        current.driverIndex = index;
    }

    public static int GetDriver() {
        return current.driverIndex;
    }

    public static void SetCostumeUnlocked(int index) {
        // Sets bit (index & 7) of byte index / 8. An index beyond the 144-bit capacity makes the
        // array access throw.
        current.costumesUnlocked[index / 8] |= (byte)(1 << (index & 7));
    }

    public static bool GetCostumeUnlocked(int index) {
        return ((current.costumesUnlocked[index / 8] >> (index & 7)) & 1) != 0;
    }

    public static bool GetCostumePurchased(int index) {
        // The saved bit is checked first. Otherwise the session purchase bitset is checked, and a
        // set purchase bit is copied into the saved bitset so the next Save keeps it.
        if(GetCostumeUnlocked(index)) return true;

        bool bUnlocked = ((costumesIAP[index / 8] >> (index & 7)) & 1) != 0;
        if(bUnlocked) SetCostumeUnlocked(index);
        return bUnlocked;
    }

    public static void SetCostumePromo(int index) {
        costumePromo = index;
    }

    public static int GetCostumePromo() {
        return costumePromo;
    }

    static bool IsCostumeFree(int index) {
        // costumePromo is -1 when no promotion is set, which matches no costume index.
        return index == costumePromo
            || index == DAN_TDM_COSTUME;
    }

    static bool IsCostumeOwnedViaVehicleOwnership(int index) {
        // CostumeInfoSet data is indexed by costume index. A costume that has a bundled vehicle
        // counts as owned while that vehicle is available.
        VehicleInfo vehicle = CostumeInfoSet.instance.data[index].bundledVehicle;
        return vehicle != null && GetVehicleAvailable(vehicle.index);
    }

    public static bool GetCostumeAvailable(int index) {
        // The checks run in order and stop at the first true one. GetCostumePurchased may write
        // into the saved bitset as a side effect.
        return GetCostumeUnlocked(index)
            || GetCostumePurchased(index)
            || IsCostumeFree(index)
            || IsCostumeOwnedViaVehicleOwnership(index);
    }

    public static void SetCostume(int driver, int index) {
        current.costumeIndex[driver] = index;
    }

    public static int GetCostume(int driver) {
        // An unavailable selection is overwritten: driver 0 falls back to DEFAULT_COSTUME_PHIL and
        // any other driver to DEFAULT_COSTUME_ANITA. The next Save stores the fallback.
        if(!GetCostumeAvailable(current.costumeIndex[driver]))
            SetCostume(driver, driver == 0 ? DEFAULT_COSTUME_PHIL : DEFAULT_COSTUME_ANITA);
        return current.costumeIndex[driver];
    }

    public static int GetCostume() {
        return GetCostume(GetDriver());
    }

    public static bool HasInAppPurchasedAnyCostume() {
        // ORs all purchase bytes together, so any set bit gives a nonzero result.
        byte result = 0;
        foreach(byte item in costumesIAP)
        {
             result |= (byte)item;
        }
        return result != 0;
    }

    public static void SetVehicleUnlocked(int index) {
        current.vehiclesUnlocked[index / 8] |= (byte)(1 << (index & 7));
    }

    public static bool GetVehicleUnlocked(int index) {
        return ((current.vehiclesUnlocked[index / 8] >> (index & 7)) & 1) != 0;
    }

    public static bool GetVehiclePurchased(int index) {
        if(GetVehicleUnlocked(index)) return true;

        // Same copy-on-read as for costumes: a vehicle bought this session becomes a saved unlock
        // once queried.
        bool bUnlocked = ((vehiclesIAP[index / 8] >> (index & 7)) & 1) != 0;
        if(bUnlocked) SetVehicleUnlocked(index);
        return bUnlocked;
    }

    public static void SetVehiclePromo(int index) {
        vehiclePromo = index;
    }

    public static int GetVehiclePromo() {
        return vehiclePromo;
    }

    static bool IsVehicleFree(int index) {
        return index == vehiclePromo;
    }

    public static bool GetVehicleAvailable(int index) {
        // A promotional vehicle counts as available without being unlocked; vehiclePromo is -1
        // when none is set.
        return GetVehicleUnlocked(index) || GetVehiclePurchased(index) || IsVehicleFree(index);
    }

    public static void SetVehicle(int index) {
        current.vehicleIndex = index;
    }

    public static int GetPrimaryVehicle() {
        // An unavailable selection is replaced by DEFAULT_VEHICLE in the saved data, which
        // happens, for example, when a promotion that enabled it ends.
        if(!GetVehicleAvailable(current.vehicleIndex)) SetVehicle(DEFAULT_VEHICLE);
        return current.vehicleIndex;
    }

    public static int GetVehicle() {
        // Returns the trial vehicle while IsTrial reports a trial, and otherwise the checked
        // primary vehicle.
        return IsTrial() ? current.trialVehicleIndex : GetPrimaryVehicle();
    }

    public static bool HasInAppPurchasedAnyVehicle() {
        byte result = 0;
        foreach(byte item in vehiclesIAP)
        {
             result |= (byte)item;
        }
        return result != 0;
    }

    public static bool HasInAppPurchasedAnything() {
        return HasInAppPurchasedAnyVehicle() || HasInAppPurchasedAnyCostume() || HasPaidToRemoveAds();
    }

    public static void AppendUnlockedThemes(ref List<int> list) {
        // The list must be non-null. It receives three fixed theme ids for players marked by
        // version1player.
        if(current.version1player != 0) {
            list.Add(10);
            list.Add(11);
            list.Add(12);
        }
    }

    public static void AddPrizeCollected() {
        current.prizesCollected += 1;
    }

    public static void SetPresentCollected() {
        current.presentLastAwardedTime = DateTime.UtcNow;
        ++current.presentsCollected;
    }

    public static TimeSpan TimeToNextPresent() {
        // Zero means the present is available now. Any negative result from the next line also
        // means the wait is over.
        if(current.presentsCollected == 0) return TimeSpan.Zero; // The default gift should always be available on first run
        // Example: last award at 10:00 UTC and now 13:00 UTC gives 10:00 + 6 h - 13:00 = 3 hours
        // left.
        return current.presentLastAwardedTime.AddHours(PRESENT_INTERVAL_HOURS).Subtract(DateTime.UtcNow);
    }

    public static int GetPresentsCollected() {
        return current.presentsCollected;
    }

    public static void SetPresentForSeasonCollected() {
        // The streak is incremented unconditionally here; GetPresentsForSeasonCollectedStreak
        // applies any reset later, when it is read.
        current.presentForSeasonLastAwardedTime = DateTime.UtcNow;
        ++current.presentsForSeasonCollected;
        current.presentsForSeasonIdentifier = SeasonsBase.getPresentsSeasonIdentifier;
        ++current.presentsForSeasonCollectedStreak;
    }

    public static bool EligibleForPresentForSeason() {
        // First seasonal present is always available
        if(current.presentsForSeasonCollected == 0) return true;
        // Local midnight converted to UTC, so the day boundary follows the device's time zone.
        DateTime startOfToday = DateTime.Today.ToUniversalTime();
        // Eligible once the last award happened before today's local midnight. For example, an
        // award at 23:00 yesterday makes the player eligible again right after midnight.
        return current.presentForSeasonLastAwardedTime < startOfToday;
    }

    public static int GetPresentsForSeasonCollected() {
        return current.presentsForSeasonCollected;
    }

    public static int GetPresentsForSeasonCollectedStreak() {
        // Check to see if the streak has been broken...
        if (SeasonsBase.getPresentsSeasonIdentifier != current.presentsForSeasonIdentifier) {
            current.presentsForSeasonCollectedStreak = 0;
        }
        else {
            DateTime startOfToday = DateTime.Today.ToUniversalTime();
            TimeSpan span = startOfToday - current.presentForSeasonLastAwardedTime;
            // span runs from the last award to today's midnight. An award yesterday at 15:00 gives
            // 9 h (Days 0), and one two days ago gives 1 day 9 h (Days 1); both keep the streak.
            // Three days ago gives Days 2, which resets it.
            if (span.Days > 1) {
                current.presentsForSeasonCollectedStreak = 0;
            }
        }
        return current.presentsForSeasonCollectedStreak;
    }

    public static bool IsTrialAvailable() {
        return false;
    }

    public static void ActivateTrial(int index) {
        // Starting a trial grants TRIAL_RUNS runs and restarts the offer countdown at
        // TRIAL_OFFER_INTERVAL.
        ++current.trialsUsed;
        current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
        current.trialRunsRemaining = TRIAL_RUNS;
        current.trialVehicleIndex = index;
    }

    public static void RejectTrial() {
        current.trialOfferRunsTilNext = TRIAL_OFFER_INTERVAL;
    }

    public static void CancelTrial() {
        ClearTrialVehicle();
        // Clears both the vehicle and the remaining runs, so IsTrialComplete reports false
        // afterwards.
        current.trialRunsRemaining = 0;
    }

    public static bool IsTrial() {
        return false;
    }

    public static bool IsTrialComplete() {
        // True when no trial is active but a trial vehicle is still recorded, until
        // ClearTrialVehicle resets it to -1.
        return !IsTrial() && current.trialVehicleIndex >= 0;
    }

    public static int GetTrialRunsRemaining() {
        return current.trialRunsRemaining;
    }

    public static int GetTrialVehicle() {
        return current.trialVehicleIndex;
    }

    public static void ClearTrialVehicle() {
        current.trialVehicleIndex = -1;
    }

    public static void SpendCoinsOnPrize(int count) {
        current.coinsSpentPrizes += count;
    }

    public static void SpendCoinsOnProduct(int count) {
        current.coinsSpentProducts += count;
    }

    public static void SpendCoinsOnRevive(int count) {
        current.coinsSpentRevives += count;
    }

    public static int GetCoinValue() {
        // The piggybank purchase doubles every collected coin.
        return piggybankOwned ? 2 : 1;
    }

    public static void AddCollectedCoin() {
        // Adds to the session count only; ApplySessionStats moves it into coinsCollectedTotal.
        coinsCollected += GetCoinValue();
        Debug.Log("sasa--GameData--收集的金币是：" + coinsCollected);
    }

    public static void AddCoinsByAd(int count) {
        current.coinsByAd += count;
    }

    public static void AddPresentCoins(int count) {
        current.coinsByPresent += count;
    }

    public static void AddMissionCoins(int count) {
        current.coinsByMission += count;
    }

    public static void AddCoinsByCoinsForCars(int count) {
        current.coinsfromcarsforcoins += count;
    }

    public static void AddMilestoneCoins(int count) {
        current.coinsFromMilestones += count;
    }

    public static void AddCoinsByPurchase(int count) {
        current.coinsPurchased += count;
    }

    public static int GetTotalCoinCount() {
        // Example: coinsCollectedTotal 300, coinsByAd 50, a session count of 10 and
        // coinsSpentPrizes 120 give 300 + 50 + 10 - 120 = 240. Session coins are included so the
        // balance updates during a run.
        int result =     (-(  current.coinsSpentPrizes + current.coinsSpentProducts + current.coinsSpentRevives   )
                        +    coinsCollected + current.coinsCollectedTotal + current.coinsByAd + current.coinsByPresent + current.coinsByMission + coinsFromIAP + current.coinsfromcarsforcoins + current.coinsPurchased + current.coinsFromMilestones );
        Debug.Log("sasa--GameData--GetTotalCoinCount--所有金币数量" + result);
        return result;
    }

    public static int GetCoinEarnTotal() {
        // Sums only these six saved income fields. It leaves out spending, session coins,
        // coinsFromIAP and coinsfromcarsforcoins, and ApplyAchievements uses it for the coin
        // achievements.
        return current.coinsCollectedTotal
            + current.coinsByAd
            + current.coinsByPresent
            + current.coinsByMission
            + current.coinsPurchased
            + current.coinsFromMilestones;
    }

    public static void SpendShield() {
        // Spending is stored as a negative count. Example: 3 from milestones, 2 purchased and two
        // spends give 3 + 2 + (-2) = 3 shields left.
        current.shieldsSpent += -1;
    }
    public static void AddShieldsFromMilstone(int count) {
        current.shieldsByMilestone += count;
    }
    public static void AddShieldsFromPurchases(int count) {
        current.shieldsByPurchase += count;
    }
    public static int GetTotalShieldCount() {
        // Remaining shields; the LMG, rocket and armor groups below follow the same pattern.
        return current.shieldsSpent + current.shieldsByMilestone + current.shieldsByPurchase;
    }

    public static void SpendLMG() {
        current.lmgsSpent += -1;
    }
    public static void AddLMGsFromMilstone(int count) {
        current.lmgsByMilestone += count;
    }
    public static void AddLMGsFromPurchases(int count) {
        current.lmgsByPurchase += count;
    }
    public static int GetTotalLMGCount() {
        return current.lmgsSpent + current.lmgsByMilestone + current.lmgsByPurchase;
    }

    public static void SpendRocket() {
        current.rocketsSpent += -1;
    }
    public static void AddRocketsFromMilstone(int count) {
        current.rocketsByMilestone += count;
    }
    public static void AddRocketsFromPurchases(int count) {
        current.rocketsByPurchase += count;
    }
    public static int GetTotalRocketCount() {
        return current.rocketsSpent + current.rocketsByMilestone + current.rocketsByPurchase;
    }

    public static void SpendArmor() {
        current.armorSpent += -1;
    }
    public static void AddArmorFromMilstone(int count) {
        current.armorByMilestone += count;
    }
    public static void AddArmorFromPurchases(int count) {
        current.armorByPurchase += count;
    }
    public static int GetTotalArmorCount() {
        return current.armorSpent + current.armorByMilestone + current.armorByPurchase;
    }

    public static void AddDistanceFromPurchase(float count) {
        // Bonus distance from purchases. GetTravelledDistanceTotal adds it, but
        // GetBaseTravelledDistanceTotal does not.
        current.distanceFromPurchase += count;
    }
    public static float GetDistanceFromPurchase() {
        return current.distanceFromPurchase;
    }

    public static void AddDistanceFromReward(float count) {
        current.distanceFromReward += count;
    }
    public static float GetDistanceFromReward() {
        return current.distanceFromReward;
    }

    public static void AddDistanceFromAds(float count) {
        current.distanceFromAds += count;
    }
    public static float GetDistanceFromAds() {
        return current.distanceFromAds;
    }

    public static void AddAppliedDistanceFromPurchase(float count) {
        // The applied* counters are a separate ledger: none of them enter
        // GetTravelledDistanceTotal, and only GetAppliedDistanceTotal sums them.
        current.appliedDistanceFromPurchase += count;
    }
    public static float GetAppliedDistanceFromPurchase() {
        return current.appliedDistanceFromPurchase;
    }

    public static void AddAppliedTravelDistance(float count) {
        current.appliedTravelDistance += count;
    }
    public static float GetAppliedTravelDistance() {
        return current.appliedTravelDistance;
    }

    public static float GetAppliedDistanceTotal() {
        return current.appliedDistanceFromPurchase
            + current.appliedTravelDistance
            + current.appliedDistanceFromReward
            + current.appliedDistanceFromAds;
    }

    public static void AddAppliedDistanceFromAds(float count) {
        current.appliedDistanceFromAds += count;
    }
    public static float GetAppliedDistanceFromAds() {
        return current.appliedDistanceFromAds;
    }

    public static void AddAppliedDistanceFromReward(float count) {
        current.appliedDistanceFromReward += count;
    }
    public static float GetAppliedDistanceFromReward() {
        return current.appliedDistanceFromReward;
    }

    public static VehicleInfo[] GetEligiblePrizeCars() {
        // The loop index is used as the vehicle index for the bitset checks, so data must be
        // ordered by vehicle index.
        VehicleInfo[] infoSet = VehicleInfoSet.instance.data;
        List<VehicleInfo> list = new List<VehicleInfo>(infoSet.Length);
        for(int i = 0; i < infoSet.Length; ++i) {
            // The default vehicle should not be considered for prizes
            if(i == 0) continue;
            // Skips vehicles outside the prize pool, special vehicles, owned vehicles and the
            // vehicle in use. GetVehiclePurchased may also copy a purchase bit into the saved
            // bitset here.
            if(!infoSet[i].available_prizepool || infoSet[i].special || GetVehiclePurchased(i) || i == GetVehicle()) continue;
            list.Add(infoSet[i]);
        }
        return list.ToArray();
    }

    public static CostumeItemInfo[] GetEligiblePrizeCostumes() {
        CostumeItemInfo[] infoSet = CostumeInfoSet.instance.data;
        List<CostumeItemInfo> list = new List<CostumeItemInfo>(infoSet.Length);
        for(int i = 0; i < infoSet.Length; ++i) {
            CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(i);
            // The default costumes should not be considered for prizes
            if(i == DEFAULT_COSTUME_PHIL || i == DEFAULT_COSTUME_ANITA) continue;
            // GetCostume may reset the current driver's selection to a default as a side effect.
            if(GetCostumePurchased(i) || GetCostume(GetDriver()) == i) continue;
            if(costume.specialAbility != CrashEffect.Effect.None) continue;
            if(!costume.available_prizepool) continue;
            // Costumes with a special ability or a bundled vehicle are never offered as prizes.
            if(costume.bundledVehicle != null) continue;
            list.Add(infoSet[i]);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Call once per finished run, before ResetSessionStats. A second call without a reset adds the
    /// distances, flips and trees again, although the coins were already zeroed.
    /// </summary>
    public static void ApplySessionStats() {
        Debug.Log("sasa--GameData--任务状态重置并赋值：" + coinsCollected);
        current.travelledDistanceMax = Mathf.Max(travelledDistance, current.travelledDistanceMax);
        // The distance doubler affects only the total. For example, a 120 m run adds 240 m to the
        // total while the max compares against 120.
        current.travelledDistanceTotal += travelledDistance * (distanceDoublerOwned ? 2f : 1f);

        current.thrownDistanceMax = Mathf.Max(thrownDistance, current.thrownDistanceMax);
        current.thrownDistanceTotal += thrownDistance;
        current.thrownHeightMax = Mathf.Max(thrownHeight, current.thrownHeightMax);

        current.carFlipsMax = Mathf.Max(carFlips, current.carFlipsMax);
        current.carFlipsTotal += carFlips;

        current.treesHitTotal += treesHit;

        current.coinsCollectedTotal += coinsCollected;
        // Zeroing here keeps GetTotalCoinCount from counting these coins twice, once as session
        // coins and once in coinsCollectedTotal.
        coinsCollected = 0;

        // A run counts toward the trial while one is active, and otherwise toward the next trial
        // offer.
        if(IsTrial()) current.trialRunsRemaining -= 1;
        else current.trialOfferRunsTilNext -= 1;
    }

    public static void ResetSessionStats() {
        travelledDistance = 0f;
        thrownDistance = 0f;
        thrownHeight = 0f;
        carFlips = 0;
        treesHit = 0;
        coinsCollected = 0;
    }

    public static float GetTravelledDistanceMax() {
        return current.travelledDistanceMax;
    }

    public static float GetBaseTravelledDistanceTotal() {
        // Distance from play alone, without the purchased, reward and ad bonuses that
        // GetTravelledDistanceTotal adds.
        return current.travelledDistanceTotal;
    }

    public static float GetTravelledDistanceTotal() {
        return current.travelledDistanceTotal
        + current.distanceFromPurchase
        + current.distanceFromReward
        + current.distanceFromAds;
    }

    public static float GetThrownDistanceMax() {
        return current.thrownDistanceMax;
    }

    public static float GetThrownDistanceTotal() {
        return current.thrownDistanceTotal;
    }

    public static float GetThrownHeightMax() {
        return current.thrownHeightMax;
    }

    public static int GetCarFlipsMax() {
        return current.carFlipsMax;
    }

    public static int GetCarFlipsTotal() {
        return current.carFlipsTotal;
    }

    public static int GetTreesHitTotal() {
        return current.treesHitTotal;
    }

    // Unlock functions, all nonsequantial:
    public static float VehiclesOwned(bool storeOnly = true) {
        // storeOnly keeps only store vehicles. Each vehicle's index field, not its position in the
        // array, is used for the bitset check.
        VehicleInfo[] infoSet = storeOnly ? Array.FindAll(VehicleInfoSet.instance.data, vehicle => vehicle.available_store) : VehicleInfoSet.instance.data;
        int count = 0;
        for(int i = 0; i < infoSet.Length; ++i) {
            if(!GetVehicleAvailable(infoSet[i].index)) continue;
            ++count;
        }
        // Example: 12 available out of 40 gives 0.3, which is shown as "30%". An empty set divides
        // 0 by 0 in float and gives NaN.
        return (float)count / (float)infoSet.Length;
    }

    public static string VehiclesOwnedPercentage(bool storeOnly = true) {
        return (100f * VehiclesOwned(storeOnly)).ToString("N0") + "%";
    }

    public static float CostumesOwned(bool storeOnly = true) {
        CostumeItemInfo[] allCostumes = CostumeInfoSet.instance.data;
        CostumeItemInfo[] infoSet = storeOnly ? Array.FindAll(allCostumes, costume => costume.available_store) : allCostumes;
        int count = 0;
        for(int i = 0; i < infoSet.Length; ++i) {
            // The filtered array loses positions, so IndexOf finds each costume's index in the
            // full data again, because the costume bitsets are indexed by that position.
            if(!GetCostumeAvailable(Array.IndexOf(allCostumes, infoSet[i]))) continue;
            ++count;
        }
        return (float)count / (float)infoSet.Length;
    }

    public static string CostumesOwnedPercentage(bool storeOnly = true) {
        return (100f * CostumesOwned(storeOnly)).ToString("N0") + "%";
    }

    /// <summary>
    /// Adds a translated label ending in ":" followed by its value, so the list alternates label,
    /// value.
    /// </summary>
    static void AddStatPair(string descLookup, string value, ref List<string> list) {
        list.Add(Translation.Get(descLookup) + ":");
        list.Add(value);
    }

    /// <summary>
    /// Builds 11 label/value pairs, 22 strings in all, in display order.
    /// </summary>
    public static string[] GetStatsForTicker() {
        List<string> stats = new List<string>();
        AddStatPair("statsticker.travelledDistanceMax", current.travelledDistanceMax.ToString("N1") + "m", ref stats);
        AddStatPair("statsticker.travelledDistanceTotal", current.travelledDistanceTotal.ToString("N1") + "m", ref stats);
        AddStatPair("statsticker.coinsCollected", current.coinsCollectedTotal.ToString(), ref stats);
        AddStatPair("statsticker.vehicles", VehiclesOwnedPercentage(), ref stats);
        AddStatPair("statsticker.costumes", CostumesOwnedPercentage(), ref stats);
        AddStatPair("statsticker.thrownDistanceMax", current.thrownDistanceMax.ToString("N1") + "m", ref stats);
        AddStatPair("statsticker.thrownDistanceTotal", current.thrownDistanceTotal.ToString("N1") + "m", ref stats);
        AddStatPair("statsticker.thrownHeightMax", current.thrownHeightMax.ToString("N1") + "m", ref stats);
        AddStatPair("statsticker.treesHitTotal", current.treesHitTotal.ToString(), ref stats);
        AddStatPair("statsticker.carFlipsMax", current.carFlipsMax.ToString(), ref stats);
        AddStatPair("statsticker.carFlipsTotal", current.carFlipsTotal.ToString(), ref stats);
        return stats.ToArray();
    }

    public static void Revive(float previousTravelledDistance) {
        // The run resumes from previousTravelledDistance. The same amount is taken off the saved
        // total because the next ApplySessionStats adds the whole restored session distance again.
        travelledDistance = previousTravelledDistance;
        current.travelledDistanceTotal -= previousTravelledDistance;
    }

	public static void ApplyAchievements() {
		// Progress is a clamped fraction. For example, 2500 m gives bronze 1, silver 0.5 and gold
		// 0.05.
		Achievements.SetProgress("distancebronze", Mathf.Clamp01(current.travelledDistanceTotal / 500.0f));
		Achievements.SetProgress("distancesilver", Mathf.Clamp01(current.travelledDistanceTotal / 5000.0f));
		Achievements.SetProgress("distancegold", Mathf.Clamp01(current.travelledDistanceTotal / 50000.0f));

		Achievements.SetProgress("flybronze", Mathf.Clamp01(current.thrownDistanceTotal / 100.0f));
		Achievements.SetProgress("flysilver", Mathf.Clamp01(current.thrownDistanceTotal / 1000.0f));
		Achievements.SetProgress("flygold", Mathf.Clamp01(current.thrownDistanceTotal / 10000.0f));

		var coins = GetCoinEarnTotal();
		// Unlike the distance achievements, the coin achievements pass the raw count and a target,
		// for example 750 coins against a target of 1500.
		Achievements.SetProgress("coinbronze", coins, 500);
		Achievements.SetProgress("coinsilver", coins, 1500);
		Achievements.SetProgress("coingold", coins, 5000);

		Achievements.ReportAll();
	}

    public static bool IsConsumable(string product_id) {
        var data = ShopItemDataSet.instance.GetItem(product_id);
        return data != null && data.consumable;
    }

    public static bool ApplyConsumable(string product_id, long quantity = 1) {
        ShopItemDataSet.ShopItemData productdata = ShopItemDataSet.instance.GetItem(product_id);

        // Unknown products and, through AddShopItem, non-pack items without a positive value are
        // refused before anything is saved.
        if(productdata == null) return false;
        if(!AddShopItem(productdata, quantity)) return false;
        // Saved synchronously so the purchase is on disk before it is reported. If the save fails,
        // the same quantity is applied negated, so memory matches the file again.
        if(!Save(true)) {
            AddShopItem(productdata, -quantity);
            return false;
        }

        BrakesOffers.RecordPurchase(product_id);
        Analytics.IAPResource(productdata);

        return true;
    }

    static bool AddShopItem(ShopItemDataSet.ShopItemData item, long quantity) {
        // Each pack entry is scaled by quantity; for example, a pack of 500 coins and 2 shields
        // bought twice adds 1000 coins and 4 shields. Results of the single entries are not
        // checked.
        if(item.type == ShopItemDataSet.ShopItemData.ConsumableType.PACK) {
            for(int i = 0; i < item.packItems.Length; ++i) {
                ApplyConsumableShopItem(item.packItems[i].type, (int)(item.packItems[i].value * quantity));
            }
            return true;
        } else {
            // A non-pack item needs a positive value, otherwise nothing is applied and false is
            // returned.
            if(item.value <= 0) return false;
            return ApplyConsumableShopItem(item.type, (int)(item.value * quantity));
        }
    }

    static bool ApplyConsumableShopItem(ShopItemDataSet.ShopItemData.ConsumableType type, int value) {
        // Each consumable type goes to its purchase ledger; an unknown type returns false and
        // changes nothing.
        switch(type) {
            case ShopItemDataSet.ShopItemData.ConsumableType.COINS: AddCoinsByPurchase(value); break;
            case ShopItemDataSet.ShopItemData.ConsumableType.SHIELD: AddShieldsFromPurchases(value); break;
            case ShopItemDataSet.ShopItemData.ConsumableType.ARMOR: AddArmorFromPurchases(value); break;
            case ShopItemDataSet.ShopItemData.ConsumableType.LMG: AddLMGsFromPurchases(value); break;
            case ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS: AddRocketsFromPurchases(value); break;
            case ShopItemDataSet.ShopItemData.ConsumableType.MILES: AddDistanceFromPurchase(value); break;
            default: return false;
        }
        return true;
    }

    public static void ApplyNonConsumable(string product_id) {
        // KLUDGE: Temporary alias for the new coin double vehicle
        if(product_id == GameData.COIN_DOUBER_ID) product_id = "car.pig";

        int index = VehicleInfoSet.instance.GetIndex(product_id);
        // The bound 22 * 8 = 176 keeps the index inside the purchase bitset; -1 from GetIndex
        // means the id is not a vehicle.
        if(index >= 0 && index < GameData.vehiclesIAP.Length * 8) {
            // An already-owned vehicle returns from the whole method, so the costume, ads, doubler
            // and pack steps are skipped for this id.
            if(GetVehiclePurchased(index)) return;
            GameData.vehiclesIAP[index / 8] |= (byte)(1 << (index & 7));
            // add doubler purchase hook
            if (index == GameData.PIGGYBANK_VEHICLE)
            {
                // From now on GetCoinValue returns 2.
                GameData.piggybankOwned = true;
            }
            VehicleInfo info = VehicleInfoSet.instance.data[index];
            // Bonus coins go to coinsPurchased, which is saved, while the purchase bit itself is
            // not.
            if(info.bonusCoins > 0) {
                current.coinsPurchased += info.bonusCoins;
                Analytics.ApplyIAPBonusCar(index, info.bonusCoins);
            }
        }
        int costume_index = CostumeInfoSet.instance.GetIndex(product_id);
        if(costume_index >= 0 && costume_index < GameData.costumesIAP.Length * 8) {
            // Same early return as for vehicles: an owned costume ends processing of this id.
            if(GetCostumePurchased(costume_index)) return;
            GameData.costumesIAP[costume_index / 8] |= (byte)(1 << (costume_index & 7));
            CostumeItemInfo costume_info = CostumeInfoSet.instance.data[costume_index];
            if(costume_info.bonusCoins > 0) {
                current.coinsPurchased += costume_info.bonusCoins;
                Analytics.ApplyIAPBonusCostume(costume_index, costume_info.bonusCoins);
            }
        }

        if(product_id == GameData.UNLOCK_ADS_PRODUCT_ID) {
            // Ads removal ends processing here, so a bundle with this id never expands its pack
            // contents.
            GameData.adsRemoved = true;

            // Don't apply a pack bonus, as the bundle already has a special back button
            return;
        }

        if (product_id == GameData.DISTANCE_DOUBLER_ID) {
            GameData.distanceDoublerOwned = true;
            return;
        }

        // Check if the product was a bundle/pack, and apply the others
        var productPack = PurchasePacks.GetPackFromPackProductID(product_id);
        VehicleInfoSet.instance.GetIndex(product_id);
        // Each id in a pack takes this same path recursively, so owned items stop at their early
        // return.
        if(productPack != null) {
            foreach(string id in productPack.productIDs) {
                ApplyNonConsumable(id);
            }
        }
    }

    /// <summary>
    /// Asks the Android activity for its private files directory through JNI and caches the
    /// absolute path in androidSavePath after the first call.
    /// </summary>
    static string GetSaveGamePath() {
        if(GameData.androidSavePath == null) {
            // The using blocks release the Java object references once the path string has been
            // read.
            using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using(AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                    using(AndroidJavaObject dir = currentActivity.Call<AndroidJavaObject>("getFilesDir")) {
                        GameData.androidSavePath = dir.Call<string>("getAbsolutePath");
                    }
                }
            }
        }
        return GameData.androidSavePath;
    }
    internal static string androidSavePath;

    [field: System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    static event System.Action awm;
    /// <summary>
    /// Subscriptions go to a private delegate that Load invokes after current is set.
    /// </summary>
    public static event System.Action gameLoaded {
      add {
          awm += value; 
      }
      remove {
          awm -= value; 
      }
    }

    /// <summary>
    /// Saves current, which must be non-null. Persist receives the .tmp and .old paths next to the
    /// .dat file. sync is used by ApplyConsumable so the purchase is written before it returns.
    /// </summary>
    public static bool Save(bool sync = false) {
        string path = GetSaveGamePath() + "/savegame";
        string path_dat = path + ".dat";
        string path_tmp = path + ".tmp";
        string path_old = path + ".old";
        if(sync) return Persist.SaveDataWithBackupSync(path_dat, path_tmp, path_old, new Persist.SaveDataHandler(current.SaveData), true);
        return Persist.SaveDataWithBackup(path_dat, path_tmp, path_old, new Persist.SaveDataHandler(current.SaveData), true);
    }

    /// <summary>
    /// Written at the start and end of the file; the trailing copy lets the reader detect a
    /// truncated body.
    /// </summary>
    const uint MAGIC_NONCE = 0xd0d0fa17;
    const ushort VERSION_MAJOR = 0;
    /// <summary>
    /// Bump this when SaveData changes the layout, and add a matching guarded read in Load_v_0_X.
    /// </summary>
    const ushort VERSION_MINOR = 29;

    public static bool Load() {
        string path = GetSaveGamePath() + "/savegame";
        current = null;
        GameData test = new GameData();
        // Loads into a separate instance so that a partly read file never becomes current.
        bool data = Persist.LoadDataOrBackup(path + ".dat", path + ".tmp", path + ".old", new Persist.LoadDataHandler(test.LoadData), true);
        // On failure, the partly filled test instance is dropped for fresh defaults, and the save
        // is marked as new.
        current = data ? test :  new GameData();
        newSaveGame = !data;

        // Subscribers run only after current is set, so they can use the static accessors.
        if(awm != null) awm();

        return data;
    }

    public static bool IsLoaded() {
        return current != null;
    }

    public static bool IsNewSaveGame() {
        return newSaveGame;
    }

    public static DateTime GetCreationDate() {
        // Before loading, this returns local DateTime.Now; the stored creationDate is UTC.
        return current == null ? DateTime.Now : current.creationDate;
    }

    /// <summary>
    /// The field order must match the minor-29 path of Load_v_0_X exactly. Byte arrays are written
    /// raw without a length prefix, because the reader derives their sizes from the version.
    /// </summary>
    void SaveData(Stream output) {
        BinaryWriter bout = new BinaryWriter(output);
        bout.Write(MAGIC_NONCE);
        bout.Write(VERSION_MAJOR);
        bout.Write(VERSION_MINOR);
        bout.Write(flags);
        bout.Write(creationDate.Ticks);
        bout.Write(prizesCollected);
        bout.Write(presentsCollected);
        bout.Write(presentLastAwardedTime.Ticks);
        bout.Write(presentsForSeasonCollected);
        bout.Write(presentForSeasonLastAwardedTime.Ticks);
        bout.Write(presentsForSeasonIdentifier);
        bout.Write(presentsForSeasonCollectedStreak);
        bout.Write(trialsUsed);
        bout.Write(trialOfferRunsTilNext);
        bout.Write(trialRunsRemaining);
        bout.Write(trialVehicleIndex);
        bout.Write(coinsSpentPrizes);
        bout.Write(coinsSpentProducts);
        bout.Write(coinsSpentRevives);
        bout.Write(coinsCollectedTotal);
        bout.Write(coinsByAd);
        bout.Write(coinsByPresent);
        bout.Write(coinsByMission);
        bout.Write(coinsfromcarsforcoins);
        bout.Write(coinsPurchased);
        bout.Write(coinsFromMilestones);
        bout.Write(driverIndex);
        bout.Write(costumeIndex[0]);
        bout.Write(costumeIndex[1]);
        bout.Write(costumesUnlocked);
        bout.Write(vehicleIndex);
        bout.Write(vehiclesUnlocked);
        bout.Write(travelledDistanceMax);
        bout.Write(travelledDistanceTotal);
        bout.Write(thrownDistanceMax);
        bout.Write(thrownDistanceTotal);
        bout.Write(thrownHeightMax);
        bout.Write(carFlipsMax);
        bout.Write(carFlipsTotal);
        bout.Write(treesHitTotal);
        bout.Write(version1player);
        bout.Write(shieldsSpent);
        bout.Write(shieldsByMilestone);
        bout.Write(shieldsByPurchase);
        bout.Write(lmgsSpent);
        bout.Write(lmgsByMilestone);
        bout.Write(lmgsByPurchase);
        bout.Write(rocketsSpent);
        bout.Write(rocketsByMilestone);
        bout.Write(rocketsByPurchase);
        bout.Write(armorSpent);
        bout.Write(armorByMilestone);
        bout.Write(armorByPurchase);
        bout.Write(distanceFromPurchase);
        bout.Write(distanceFromReward);
        bout.Write(appliedDistanceFromPurchase);
        bout.Write(vehicleSetsUnlocked);
        bout.Write(costumeSetsUnlocked);
        bout.Write(appliedTravelDistance);
        bout.Write(distanceFromAds);
        bout.Write(appliedDistanceFromAds);
        bout.Write(appliedDistanceFromReward);
        // Trailing nonce; Load_v_0_X returns false unless it reads this value back last.
        bout.Write(MAGIC_NONCE);
    }

    bool LoadData(Stream input) {
        BinaryReader bin = new BinaryReader(input);
        // A file that does not start with the nonce is rejected before any field is touched.
        if(bin.ReadUInt32() != MAGIC_NONCE) return false;
        ushort major = bin.ReadUInt16();
        ushort minor = bin.ReadUInt16();
        
        // Only major 0 up to the current minor is read. For example, a file of minor 30 returns
        // false, while minor 12 takes the older-version branches.
        if(major == 0 && minor <= VERSION_MINOR) {
            if(!Load_v_0_X(bin, major, minor)) return false;
        } else {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stream reads may return fewer bytes than asked for; a short read throws IOException.
    /// </summary>
    void BufferRead(BinaryReader bin, byte[] buffer, int count) {
        // Fills only the first count bytes of the buffer. Bits beyond an older, smaller bitset
        // keep their constructor defaults.
        int read_count = bin.Read(buffer, 0, count);
        if(read_count < count) throw new IOException();
    }

    bool Load_v_0_X(BinaryReader bin, ushort versionMajor, ushort versionMinor) {
        // Bitset sizes differed by version. Minor 7 gives 8 costume and 12 vehicle bytes, minor 10
        // gives 16 and 16, minor 14 gives 16 and 20, and minor 21 and later use the current
        // constants.
        int costumesunlocked_buffersize = versionMinor < 21 ? (versionMinor < 9 ? (versionMinor < 8 ? 8 : 12) : 16) : COSTUME_BYTES;
        int vehiclesunlocked_buffersize = versionMinor < 21 ? (versionMinor < 13 ? (versionMinor < 9 ? (versionMinor < 5 ? 8 : 12) : 16) : 20) : VEHICLE_BYTES;

        int setsunlocked_buffersize = SET_BYTES;

        flags = bin.ReadUInt32();
        // Flags read from a save older than minor 29 are discarded.
        if(versionMinor < 29) flags = 0; // FirstRunComplete flag no longer used
        if(versionMinor >= 19) {
            // Each guarded read below matches the version that added the field; fields missing
            // from older files keep their constructor values.
            creationDate = new DateTime(bin.ReadInt64(), DateTimeKind.Utc);
        } else {
            creationDate = DateTime.UtcNow;
        }
        prizesCollected = bin.ReadInt32();
        presentsCollected = bin.ReadInt32();
        presentLastAwardedTime = new DateTime(bin.ReadInt64(), DateTimeKind.Utc);
        if(versionMinor >= 11) {
            presentsForSeasonCollected = bin.ReadInt32();
            presentForSeasonLastAwardedTime = new DateTime(bin.ReadInt64(), DateTimeKind.Utc);
        }
        if(versionMinor >= 15) {
            presentsForSeasonIdentifier = bin.ReadInt64();
            presentsForSeasonCollectedStreak = bin.ReadInt32();
        }
        if(versionMinor >= 2) {
            trialsUsed = bin.ReadInt32();
            trialOfferRunsTilNext = bin.ReadInt32();
            trialRunsRemaining = bin.ReadInt32();
        }
        if(versionMinor >= 6) {
            trialVehicleIndex = bin.ReadInt32();
        }
        coinsSpentPrizes = bin.ReadInt32();
        if(versionMinor >= 10) {
            coinsSpentProducts = bin.ReadInt32();
        }
        if(versionMinor >= 16) {
            coinsSpentRevives = bin.ReadInt32();
        }
        coinsCollectedTotal = bin.ReadInt32();
        coinsByAd = bin.ReadInt32();
        coinsByPresent = bin.ReadInt32();
        if(versionMinor >= 7) {
            coinsByMission = bin.ReadInt32();
        }
        if(versionMinor >= 12) {
            coinsfromcarsforcoins = bin.ReadInt32();
        }
        if(versionMinor >= 18) {
            coinsPurchased = bin.ReadInt32();
        }
        if(versionMinor >= 20) {
            coinsFromMilestones = bin.ReadInt32();
        }
        if(versionMinor >= 3) {
            driverIndex = bin.ReadInt32();
        }
        // Saves before minor 4 keep the constructor's default costume selection and unlocks.
        if(versionMinor >= 4) {
            costumeIndex[0] = bin.ReadInt32();
            costumeIndex[1] = bin.ReadInt32();
            BufferRead(bin, costumesUnlocked, costumesunlocked_buffersize);
        }
        vehicleIndex = bin.ReadInt32();
        BufferRead(bin, vehiclesUnlocked, vehiclesunlocked_buffersize);
        travelledDistanceMax = bin.ReadSingle();
        travelledDistanceTotal = bin.ReadSingle();
        thrownDistanceMax = bin.ReadSingle();
        thrownDistanceTotal = bin.ReadSingle();
        thrownHeightMax = bin.ReadSingle();
        carFlipsMax = bin.ReadInt32();
        carFlipsTotal = bin.ReadInt32();
        treesHitTotal = bin.ReadInt32();
        // For saves of minor 5 or lower with trial runs left, the saved vehicle becomes the trial
        // vehicle and the primary vehicle resets to the default.
        if(versionMinor <= 5) {
            if(trialRunsRemaining > 0) {
                trialVehicleIndex = vehicleIndex;
                vehicleIndex = DEFAULT_VEHICLE;
            }
        }
        // A minor-8 save with trial runs but no trial vehicle has its remaining runs cleared.
        if(versionMinor == 8) {
            if(trialRunsRemaining > 0 && trialVehicleIndex < 0) {
                trialRunsRemaining = 0;
            }
        }
        if(versionMinor >= 17) {
            version1player = bin.ReadByte();
        } else {
            // Any save older than minor 17 is treated as a version-1 player and gets theme 13
            // applied and set as the preference.
            version1player = 1;
            ThemeInfo.SetTheme(13);
            ThemeInfo.SetThemePreference(13);
        }
        if(versionMinor >= 22) {
            shieldsSpent = bin.ReadInt32();
            shieldsByMilestone = bin.ReadInt32();
            shieldsByPurchase = bin.ReadInt32();
            lmgsSpent = bin.ReadInt32();
            lmgsByMilestone = bin.ReadInt32();
            lmgsByPurchase = bin.ReadInt32();
            rocketsSpent = bin.ReadInt32();
            rocketsByMilestone = bin.ReadInt32();
            rocketsByPurchase = bin.ReadInt32();
            armorSpent = bin.ReadInt32();
            armorByMilestone = bin.ReadInt32();
            armorByPurchase = bin.ReadInt32();
        }
        if(versionMinor >= 23) {
            distanceFromPurchase = bin.ReadSingle();
        }
        if(versionMinor >= 24) {
            distanceFromReward = bin.ReadSingle();
        }
        if(versionMinor >= 25) {
            appliedDistanceFromPurchase = bin.ReadSingle();
        }
        if(versionMinor >= 26) {
            BufferRead(bin, vehicleSetsUnlocked, setsunlocked_buffersize);
            BufferRead(bin, costumeSetsUnlocked, setsunlocked_buffersize);
        }
        if(versionMinor >= 27) {
            appliedTravelDistance = bin.ReadSingle();
        } else {
            // For older saves, the whole travelled total is treated as already applied.
            appliedTravelDistance = travelledDistanceTotal;
        }
        if(versionMinor >= 28) {
            distanceFromAds = bin.ReadSingle();
            appliedDistanceFromAds = bin.ReadSingle();
        }
        if(versionMinor >= 29) {
            appliedDistanceFromReward = bin.ReadSingle();
        }
        uint nonce = bin.ReadUInt32();
        // A mismatched trailing nonce fails the load even though all fields were read.
        return nonce == MAGIC_NONCE;
    }

    public static bool ProcessSetsUnlocked() {
        return false;
    }
}
