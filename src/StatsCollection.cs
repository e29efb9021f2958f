using System.Collections.Generic;

/// <summary>
/// The missions user's stats as the rest of the game reads and writes them. Reads see the stored
/// values. Writes are queued as stat changes, which the missions system applies on its next pass
/// together with the per-round, per-day and day-streak counts that go with each stat.
/// </summary>
public class StatsCollection
{
    readonly Dictionary<string, MissionsSystem.UserStat> stats;

    internal StatsCollection(Dictionary<string, MissionsSystem.UserStat> stats)
    {
        this.stats = stats;
    }

    /// <summary>
    /// False, with value 0, for a stat never written.
    /// </summary>
    public bool TryGetValue(string name, out long value)
    {
        MissionsSystem.UserStat stat;
        if (stats.TryGetValue(name, out stat))
        {
            value = stat.value_;
            return true;
        }
        value = 0;
        return false;
    }

    public void Add(string name, int value)
    {
        MissionsSystem.AddStatMod(name, MissionsSystem.StatOp.Add, value);
    }

    public void Set(string name, int value)
    {
        MissionsSystem.AddStatMod(name, MissionsSystem.StatOp.Set, value);
    }
}
