using System;
using UnityEngine;

/// <summary>
/// The game's interstitial ad between runs. Like the game's other ads it goes through the Android
/// ad bridge, which fetches and presents the ad natively and reports nothing back. An ad shown in
/// front pauses the game, so the ad counts as open from the show until the game resumes, or until
/// OPEN_WAIT_SECONDS pass without a pause (no ad came up).
/// </summary>
public static class InterstitialAd
{
    const string BRIDGE_CLASS = "org.roid.sharp.ILBridge";
    const double OPEN_WAIT_SECONDS = 2.0;

    static bool loaded = false;
    static bool open = false;
    static bool pausedSinceShow = false;
    static DateTime shownAt;

    /// <summary>
    /// Readies the next show, unless interstitials are off or the player has paid.
    /// </summary>
    public static void LoadAd()
    {
        loaded = AdConfiguration.interstitials && !MyAdvertisementManager.isPayPack && !GameData.HasInAppPurchasedAnything();
    }

    /// <summary>
    /// True when an ad was asked of the bridge.
    /// </summary>
    public static bool ShowAd()
    {
        if (!loaded || !AdConfiguration.interstitials)
        {
            return false;
        }
        loaded = false;

        open = true;
        pausedSinceShow = false;
        shownAt = DateTime.UtcNow;
        GameManager.onApplicationPause -= OnApplicationPause;
        GameManager.onApplicationPause += OnApplicationPause;

        using (AndroidJavaClass bridge = new AndroidJavaClass(BRIDGE_CLASS))
        {
            bridge.CallStatic("mediaLoadInter");
        }

        LoadAd();
        return true;
    }

    public static bool IsClosed()
    {
        if (open && !pausedSinceShow && (DateTime.UtcNow - shownAt).TotalSeconds > OPEN_WAIT_SECONDS)
        {
            Close();
        }
        return !open;
    }

    public static void CleanUp()
    {
        loaded = false;
        Close();
    }

    static void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            pausedSinceShow = true;
        }
        else
        {
            Close();
        }
    }

    static void Close()
    {
        open = false;
        GameManager.onApplicationPause -= OnApplicationPause;
    }
}
