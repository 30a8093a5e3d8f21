// Stand-in for the mobile ads service, which can't be had here: it reaches no network. A load
// succeeds at once, Show prints a line naming the ad and its unit id, an interstitial shows only
// once, and a shown rewarded video is closed by the viewer at once.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class BannerView
    {
        readonly string unitId;
        public bool shown { get; private set; }
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) => unitId = adUnitId;
        public void LoadAd(AdRequest request) => OnAdLoaded?.Invoke(this, EventArgs.Empty);

        public void Show()
        {
            shown = true;
            Console.WriteLine("Banner ad shown: " + unitId);
        }

        public void Destroy() => shown = false;
    }

    public class InterstitialAd
    {
        readonly string unitId;
        bool loaded;

        public InterstitialAd(string adUnitId) => unitId = adUnitId;
        public void LoadAd(AdRequest request) => loaded = true;
        public bool IsLoaded() => loaded;
        public void Show()
        {
            loaded = false;
            Console.WriteLine("Interstitial ad shown: " + unitId);
        }
    }

    public class RewardBasedVideoAd
    {
        string unitId;
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            unitId = adUnitId;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            Console.WriteLine("Rewarded video ad shown: " + unitId);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
