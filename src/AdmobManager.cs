/*
 * Loads and shows Google Mobile Ads banner, interstitial and rewarded video ads from one object
 * that persists across scene loads, reached by other scripts through the static instance. Start
 * initializes the SDK, loads a first interstitial and schedules the rewarded video request ten
 * seconds later. Banner and video handlers are attached before each LoadAd, so each ad shows
 * itself from its loaded event. The closed events detach those handlers, and for the banner they
 * also destroy the view.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

/// <summary>
/// Attribute with a Type argument; its constructor stores nothing.
/// </summary>
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
}

public class AdmobManager : MonoBehaviour
{

   
    private string APP_ID;
    public BannerView bannerAD;
    private InterstitialAd interstitialAd;
    private RewardBasedVideoAd rewardVideoAd;

    public int adCounter;


    public static AdmobManager instance;
    public void Awake()
    {
        // The first instance claims the static field and survives scene loads; copies that arrive
        // with a later scene destroy their own GameObject, so the field keeps the first one.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

        }
        else
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        APP_ID = "YOUR_ADMOB_APP_ID";
        MobileAds.Initialize(APP_ID);
        // The SDK hands back one shared rewarded-video object, so handlers added to it stay on it
        // across requests.
        rewardVideoAd = RewardBasedVideoAd.Instance;

        RequestInterstitial();

        // Invoke finds the method by its name string, so renaming RequestVideoAD stops this call
        // without a compile error.
        Invoke("RequestVideoAD", 10);
    }
    
    public void RequestBanner()
    {
        string idForBanner = "YOUR_BANNER_AD_UNIT_ID";

      
        // Each call builds a new view and overwrites bannerAD, so the handlers must be attached to
        // this new view before LoadAd.
        bannerAD = new BannerView(idForBanner, AdSize.Banner, AdPosition.Bottom);
        BannerADEvents(true);
        AdRequest request = new AdRequest.Builder().Build();
        bannerAD.LoadAd(request);

       
    }

    public void RequestInterstitial()
    {
        string idForInter = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        // A new interstitial object is created per request because DisplayInterstitial asks for a
        // fresh one after each show.
        interstitialAd = new InterstitialAd(idForInter);
       
        AdRequest request = new AdRequest.Builder().Build();
        interstitialAd.LoadAd(request);
       
    }

    void RequestVideoAD()
    {
        string idForVideo = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";
        // Handlers are added here and removed only in HandleRewardedVideoClosed, so additions and
        // removals stay paired only when each request ends in a close.
        VideoADEvents(true);
        AdRequest request = new AdRequest.Builder().Build();
        rewardVideoAd.LoadAd(request, idForVideo);
    }
    

  

    public void DisplayBanner()
    {
        // bannerAD is null until RequestBanner has run.
        bannerAD.Show();
       
    }

    public void DisplayInterstitial()
    {
        // An interstitial shows once, so the next one is requested as it shows. If it has not
        // loaded, nothing is shown and no new request is made.
        if (interstitialAd.IsLoaded())
        {
            interstitialAd.Show();
            RequestInterstitial();
        }
        
       
    }

    public void DisplayVideo()
    {
        rewardVideoAd.Show();
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {

        DisplayBanner();
     
    }
    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        BannerADEvents(false);
        // Handlers come off before Destroy so the destroyed view holds no links back to this
        // object.
        bannerAD.Destroy();
        
    }

    public void HandleRewardedAdLoaded(object sender, EventArgs args)
    {
        DisplayVideo();

    }

    public void HandleRewardedVideoClosed(object sender, EventArgs args)
    {
        VideoADEvents(false);
    }

    private void BannerADEvents(bool subscribe)
    {
        if (subscribe)
        {
            bannerAD.OnAdLoaded += HandleOnAdLoaded;
            bannerAD.OnAdClosed += HandleOnAdClosed;
            
        }
        else
        {
            bannerAD.OnAdLoaded -= HandleOnAdLoaded;
            bannerAD.OnAdClosed -= HandleOnAdClosed;
            
        }
    }

    private void VideoADEvents(bool subscribe)
    {
        if (subscribe)
        {
            rewardVideoAd.OnAdLoaded += HandleRewardedAdLoaded;
            rewardVideoAd.OnAdClosed += HandleRewardedVideoClosed;

        }
        else
        {
            rewardVideoAd.OnAdLoaded -= HandleRewardedAdLoaded;
            rewardVideoAd.OnAdClosed -= HandleRewardedVideoClosed;
        }
    }


}
