// Stand-ins for the ad services: Unity Ads, AppLovin and Google Mobile Ads. No ad is shown: each
// prints that it shows one, and reports it as watched unless PONG_AD_WATCHED is 0.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool Watched = Environment.GetEnvironmentVariable("PONG_AD_WATCHED") != "0";
        /// <summary>
        /// This stub is always ready, whereas Unity Ads reports false until the placement has
        /// loaded.
        /// </summary>
        public static bool IsReady(string placementId) { return true; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("[unity ads] showing " + placementId + (Watched ? ", watched" : ", skipped"));
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(Watched ? ShowResult.Finished : ShowResult.Skipped);
        }
    }
}

/// <summary>Events go by name to the listener object's onAppLovinEventReceived.</summary>
public class AppLovin
{
    static string _listener;
    static bool _loaded;

    public static AppLovin getDefaultPlugin() { return new AppLovin(); }
    public void initializeSdk() { Debug.Log("[applovin] initialized"); }
    public static void SetUnityAdListener(string gameObjectName) { _listener = gameObjectName; }
    public static bool HasPreloadedInterstitial() { return _loaded; }

    public static void PreloadInterstitial()
    {
        _loaded = true;
        Send("LOADEDINTER");
    }

    public static void ShowInterstitial()
    {
        _loaded = false;
        Debug.Log("[applovin] showing an interstitial video" + (UnityEngine.Advertisements.Advertisement.Watched ? ", watched" : ", failed"));
        Send(UnityEngine.Advertisements.Advertisement.Watched ? "DISPLAYEDINTER" : "LOADINTERFAILED");
        if (UnityEngine.Advertisements.Advertisement.Watched) Send("HIDDENINTER");
    }

    static void Send(string appLovinEvent)
    {
        GameObject go = _listener == null ? null : GameObject.Find(_listener);
        if (go != null) go.SendMessage("onAppLovinEventReceived", appLovinEvent);
    }
}

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Bottom }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class InterstitialAd
    {
        readonly string _unitId;
        bool _loaded;
        public event EventHandler<EventArgs> OnAdClosed;
        public InterstitialAd(string adUnitId) { _unitId = adUnitId; }
        /// <summary>
        /// Marks the ad loaded at once with no request, whereas Google Mobile Ads loads in the
        /// background and can fail.
        /// </summary>
        public void LoadAd(AdRequest request) { _loaded = true; }
        public bool IsLoaded() { return _loaded; }

        public void Show()
        {
            _loaded = false;
            Debug.Log("[admob] showing interstitial " + _unitId);
            // The closed event fires within Show itself; a real interstitial raises it only when
            // the user dismisses the ad.
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }

    public class BannerView
    {
        readonly string _unitId;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { _unitId = adUnitId; }
        public void LoadAd(AdRequest request) { }
        public void Show() { Debug.Log("[admob] banner " + _unitId + " shown"); }
        public void Hide() { Debug.Log("[admob] banner " + _unitId + " hidden"); }
    }
}
