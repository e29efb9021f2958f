/*
 * Time windows a leaderboard query can cover, numbered from zero.
 */
using UnityEngine;

public enum GKLeaderboardTimeScope
{
    Today = 0,
    Week = 1,
    AllTime = 2,
}
