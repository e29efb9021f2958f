/*
 * Keeps each configured achievement's progress as a 0..1 fraction in a static array indexed by the
 * achievement's integer id, plus a flag array marking values that rose since the last sync. String
 * ids are looked up in the shared config dictionary and mapped to that integer index, and unknown
 * strings are ignored. Refresh replaces local state from the social platform and clears the flags,
 * and ReportAll later sends only flagged entries that have a platform id.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class Achievements {
    private static float[] progress;
    private static bool[] dirty;

    /// <summary>
    /// Runs Clear on first use so both arrays are sized to the config's achievement count, which
    /// means the config instance must already exist.
    /// </summary>
    static Achievements() {
        Clear();
    }

    public static bool IdIsValid(string id) {
        return GameCenter_GPGSConfig.instance.achievements.ContainsKey(id);
    }

    public static void Clear() {
        int length = GameCenter_GPGSConfig.instance.achievements.Count;
        progress = new float[length];
        dirty = new bool[length];
    }

    public static void SetProgress(int id, float progress) {
        // The flag is overwritten, not accumulated: with 0.5 stored, setting 0.8 flags it, but a
        // following 0.3 clears it again. The id must lie in 0..count-1.
        dirty[id] = Achievements.progress[id] < progress;
        Achievements.progress[id] = progress;
    }

    public static void SetProgress(string id, bool complete) {
        if (!IdIsValid(id)) return;
        SetProgress(id, complete ? 1f : 0f);
    }

    public static void SetProgress(string id, float progress) {
        if (!IdIsValid(id)) return;

        GameCenter_GPGSConfig.Achievement achievement = GameCenter_GPGSConfig.instance.achievements[id];
        SetProgress(achievement.id, progress);
    }

    public static void SetProgress(string id, int progress, int target) {
        // Example: 3 of 4 gives 0.75, and 5 of 4 clamps to 1. A positive count over a target of 0
        // divides to infinity, which also clamps to 1.
        SetProgress(id, Mathf.Clamp01((float)progress / (float)target));
    }

    public static float GetProgress(string id) {
        return IdIsValid(id) ? Achievements.progress[GameCenter_GPGSConfig.instance.achievements[id].id] : 0;
    }

    public static void NoReport() {
        for (int i = 0; i < GameCenter_GPGSConfig.instance.achievements.Count; ++i)
            dirty[i] = false;
    }

    public static void ReportAll() {
        var achievements = GameCenter_GPGSConfig.instance.achievements.Values;
        foreach (var achievement in achievements) {
            if (!dirty[achievement.id])
                continue;

            if (string.IsNullOrEmpty(achievement.gpgsID))
                continue;

            // Progress is scaled to a percentage, so 0.75 is reported as 75.
            Social.ReportProgress(achievement.gpgsID, progress[achievement.id] * 100, null);
        }
    }

    public static GameCenter_GPGSConfig.Achievement GetAchievementFromGPGSID(string idStr) {
        var achievements = GameCenter_GPGSConfig.instance.achievements.Values;
        foreach (var achievement in achievements) {
            if (achievement.gpgsID == idStr)
                return achievement;
        }
        return null;
    }

    public static GameCenter_GPGSConfig.Achievement GetAchievementFromGCID(string idStr) {
        var achievements = GameCenter_GPGSConfig.instance.achievements.Values;
        foreach (var achievement in achievements) {
            if (achievement.gamecenterID == idStr)
                return achievement;
        }

        return null;
    }

    public static void Refresh() {
        Social.LoadAchievements((IAchievement[] achievements) => {
            Clear();
            foreach (var achievement in achievements) {
                var ach = GetAchievementFromGPGSID(achievement.id);
                if (ach == null)
                    continue;
                var unityVer = achievement.percentCompleted;
                // The platform gives percentages, so 40 becomes 0.4; entries with no matching
                // platform id are skipped.
                SetProgress(ach.id, (float) (unityVer * 0.01));
            }
            // Clearing the flags stops the values just loaded from being reported back.
            NoReport();
        });
    }

    public static void Show() {
        Social.ShowAchievementsUI();
    }

    public static void Reset() {
        Clear();
    }
}
