using System;
using System.Collections.Generic;

/// <summary>
/// The game's missions: MissionsSystem with this game's stats and rewards. BrakesGlobal adds it to
/// the Global object, so it lives across scenes.
/// A run's stats go into the mission stats while the run goes on (each progressive pass) and once
/// more when it ends, each time adding only what is new since the last pass. Mission stat names:
/// distance, coins, flips, trees, thrown (run totals), ability_&lt;name&gt; (each power-up used) and
/// the offer_* stats that BrakesOffers adds. Reward ids: coins and miles.
/// </summary>
public class BrakesMissions : MissionsSystem
{
    public const string COINS_REWARD = "coins";
    public const string MILES_REWARD = "miles";

    public static event Action<int> onAddMissionCoins;
    public static event Action<int> onAddMissionMiles;

    /// <summary>
    /// What each run stat had reached when it was last added in this round.
    /// </summary>
    static readonly Dictionary<string, int> countedThisRound = new Dictionary<string, int>();

    /// <summary>
    /// Adds one to the stat. Does nothing while no missions system is running.
    /// </summary>
    public static void AddStat(string key)
    {
        if (Stats == null)
        {
            return;
        }
        IncrementStat(key, 1);
    }

    public static void UseAbility(Vehicle.Ability ability)
    {
        AddStat("ability_" + ability.ToString().ToLowerInvariant());
    }

    protected override void LinkAnalytics()
    {
        onMissionsRefreshed -= Analytics.RequestedNewMissions;
        onMissionsRefreshed += Analytics.RequestedNewMissions;
        onRewardOwed -= Analytics.CompletedAssignedMissions;
        onRewardOwed += Analytics.CompletedAssignedMissions;
        onRewardOwedAwarded -= Analytics.ClaimedRewardForMissions;
        onRewardOwedAwarded += Analytics.ClaimedRewardForMissions;
    }

    /// <summary>
    /// Coins go to the mission coin total and miles to the reward distance; both are saved and
    /// announced (the reward popups and the coin bling listen). Other reward ids grant nothing.
    /// </summary>
    protected override void GrantDigitalProduct(string product, int quantity)
    {
        if (quantity <= 0)
        {
            return;
        }

        if (product == COINS_REWARD)
        {
            GameData.AddMissionCoins(quantity);
            Analytics.MissionCoins(quantity);
            GameData.Save(false);
            if (onAddMissionCoins != null)
            {
                onAddMissionCoins(quantity);
            }
        }
        else if (product == MILES_REWARD)
        {
            GameData.AddDistanceFromReward(quantity);
            Analytics.MissionMiles(quantity);
            GameData.Save(false);
            if (onAddMissionMiles != null)
            {
                onAddMissionMiles(quantity);
            }
        }
    }

    protected override void _StartRound()
    {
        countedThisRound.Clear();
    }

    /// <summary>
    /// Runs after the last count of an ended round, and alone for a cancelled one, whose uncounted
    /// rest is dropped.
    /// </summary>
    protected override void _EndRound()
    {
        countedThisRound.Clear();
    }

    protected override bool ApplyProgressiveStats()
    {
        return CountRunStats();
    }

    protected override bool ApplySessionStats()
    {
        return CountRunStats();
    }

    static bool CountRunStats()
    {
        bool changed = Count("distance", (int)GameData.travelledDistance);
        changed |= Count("coins", GameData.coinsCollected);
        changed |= Count("flips", GameData.carFlips);
        changed |= Count("trees", GameData.treesHit);
        changed |= Count("thrown", (int)GameData.thrownDistance);
        return changed;
    }

    static bool Count(string stat, int runValue)
    {
        int counted;
        countedThisRound.TryGetValue(stat, out counted);
        if (runValue <= counted)
        {
            return false;
        }
        IncrementStat(stat, runValue - counted);
        countedThisRound[stat] = runValue;
        return true;
    }
}
