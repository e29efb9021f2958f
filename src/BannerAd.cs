/*
 * Shows and hides one shared AdMob banner through static methods. ShowBanner creates the
 * BannerView on its first call, hooks up its events and requests an ad; later calls only move the
 * view if the position changed, then show it. RemoveBanner only hides the view and clears bActive,
 * and the load callback checks bActive, so an ad that finishes loading after a removal stays
 * hidden. A failed load schedules a new request after 30 seconds, and this repeats for as long as
 * loads keep failing.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class BannerAd
{
    public static string admobBannerAdUnit = string.Empty;
    public static string yandexAdID = string.Empty;
    private static BannerView bannerView;
    /// <summary>
    /// Whether the banner is currently wanted: ShowBanner sets it, and RemoveBanner or disabled
    /// banner configuration clears it.
    /// </summary>
    private static bool bActive = false;

    public const int POSITION_TOP = 0;
    public const int POSITION_BOTTOM = 1;
    public const int TYPE_STANDARD = 0;
    /// <summary>
    /// Last position applied to the view, cast straight to AdPosition; -1 until the view is first
    /// created.
    /// </summary>
    private static int position = -1;

    public static void HandleOnAdLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
        // A load can complete after RemoveBanner was called, so the view is shown only if it is
        // still wanted.
        if (!AdConfiguration.banners) bActive = false;

        if (bActive)
        {
            bannerView.Show();
        }
        else bannerView.Hide();
    }

    public static void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleFailedToReceiveAd event received with message: "
                            + args.Message);
        // Retries on the same view with a fresh request, scheduled through Global.After.
        Global.After(new WaitForSeconds(30f), () =>
        {
            AdRequest request = new AdRequest.Builder()
                .Build();
            bannerView.LoadAd(request);
        });
    }

    public static void HandleOnAdOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdOpened event received");
    }

    public static void HandleOnAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
    }

    public static void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeftApplication event received");
    }


    public static void ShowBanner(int type, int position)
    {
        if (!AdConfiguration.banners) return;

        // For an existing view, SetPosition is called only when the requested position differs
        // from the stored one.
        if (bannerView != null && position != BannerAd.position)
        {
            bannerView.SetPosition((AdPosition)position);
            BannerAd.position = position;
        }
        if (bannerView == null)
        {
            BannerAd.position = position;

            bannerView = new BannerView(admobBannerAdUnit, AdSize.Banner, (AdPosition)position);
            // Called when an ad request has successfully loaded.
            bannerView.OnAdLoaded += HandleOnAdLoaded;
            // Called when an ad request failed to load.
            bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            // Called when an ad is clicked.
            bannerView.OnAdOpening += HandleOnAdOpened;
            // Called when the user returned from the app after an ad click.
            bannerView.OnAdClosed += HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            AdRequest request = new AdRequest.Builder()
                .Build();
            bannerView.LoadAd(request);
        }
        bActive = true;
        bannerView.Show();
    }

    public static void RemoveBanner()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
        }
        bActive = false;
    }

}
