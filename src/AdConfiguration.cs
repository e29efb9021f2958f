/*
 * Holds ad pacing settings in static fields and refreshes them from Unity remote settings. Setup
 * subscribes to the update event and also applies the current values at once, so the fields are
 * filled before the first remote update arrives.
 */
using UnityEngine;

public class AdConfiguration {
    //是不是显示banner广告
    public static bool banners = true;
    public static bool interstitials = true;

    public static int minimumGames;
    public static int maximumGames;
    public static int maximumGamesFirstTime;

    public static int minimumSeconds;
    public static int maximumSeconds;
    public static int maximumSecondsFirstTime;

    public static bool russianAdNetworkAllowed = true;


    public AdConfiguration() {
    }

    static public void Refresh() {
    }

    public static void Setup() {
        UnityEngine.RemoteSettings.Updated += HandleRemoteUpdate;
        HandleRemoteUpdate();
    }

    static void HandleRemoteUpdate() {
        // Each read passes the field's current value as the default, so a key absent from remote
        // settings keeps the previous or initial value instead of resetting it.
        banners = UnityEngine.RemoteSettings.GetBool("ads-banners", banners);

        interstitials = UnityEngine.RemoteSettings.GetBool("ads-interstitials", interstitials);
        minimumGames = UnityEngine.RemoteSettings.GetInt("ads-minimum_games", minimumGames);
        maximumGames = UnityEngine.RemoteSettings.GetInt("ads-maximum_games", maximumGames);
        maximumGamesFirstTime = UnityEngine.RemoteSettings.GetInt("ads-maximum_games_first_time", maximumGamesFirstTime);
        minimumSeconds = UnityEngine.RemoteSettings.GetInt("ads-minimum_seconds", minimumSeconds);
        maximumSeconds = UnityEngine.RemoteSettings.GetInt("ads-maximum_seconds", maximumSeconds);
        maximumSecondsFirstTime = UnityEngine.RemoteSettings.GetInt("ads-maximum_seconds_first_time",
            maximumSecondsFirstTime);
        russianAdNetworkAllowed = UnityEngine.RemoteSettings.GetBool("ads-russian_ad_network_allowed",
            russianAdNetworkAllowed);
    }
}
