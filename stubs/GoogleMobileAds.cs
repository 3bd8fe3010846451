// Stand-in for the Google Mobile Ads API (not the ad service): loading always succeeds at once, and
// what would be shown is printed as a line.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class BannerView
    {
        readonly string adUnitId;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) { }
        public void Show() => Console.WriteLine($"ad: banner {adUnitId} shown");
        public void Hide() => Console.WriteLine($"ad: banner {adUnitId} hidden");
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;
#pragma warning disable CS0067 // failing and leaving are never raised: loading always succeeds
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        /// <summary>
        /// Unlike the real SDK, which loads over the network, may fail, and raises its events
        /// later, this marks the ad loaded and raises OnAdLoaded at once.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => loaded;

        public void Destroy() => loaded = false;

        public void Show()
        {
            Console.WriteLine($"ad: interstitial {adUnitId} shown");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            // Closes right away, whereas the real ad closes only when the user dismisses it.
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
