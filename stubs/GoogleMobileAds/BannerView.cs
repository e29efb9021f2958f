// Stand-in for GoogleMobileAds.Api banner types (Google Mobile Ads Unity plugin): no ad is ever loaded or shown.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>The game casts its POSITION_TOP (0) and POSITION_BOTTOM (1) to this enum.</summary>
    public enum AdPosition
    {
        Top = 0,
        Bottom = 1
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();

        AdSize()
        {
        }
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        /// <summary>No ad network is reached: each load fails at once with a message.</summary>
        public void LoadAd(AdRequest request)
        {
            if (OnAdFailedToLoad != null)
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill: no ad network in this build" });
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void SetPosition(AdPosition adPosition)
        {
        }
    }
}
