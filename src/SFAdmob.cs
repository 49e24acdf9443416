/*
 * Keeps one ad object alive across scenes: the first Awake claims Instance, builds a hidden bottom
 * banner and loads an interstitial, while later copies destroy themselves. ShowInterstitial
 * answers false at once when nothing is loaded; otherwise it stores the callback and shows the ad.
 * When the ad closes, HandleInterstitialClosed loads the next one first, then calls the stored
 * callback once with true. ShowBanner only switches the banner that Awake made.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Persistent Google Mobile Ads wrapper: an interstitial, loaded again after each one, and a banner.
/// </summary>
public class SFAdmob : MonoBehaviour
{
    public static SFAdmob Instance;

    public string InterstitialUnitId = "interstitial";
    public string BannerUnitId = "banner";

    private InterstitialAd _interstitial;
    private BannerView _banner;
    private UnityAction<bool> _onInterstitialClosed;

    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
        Instance = this;

        _banner = new BannerView(BannerUnitId, AdSize.Banner, AdPosition.Bottom);
        _banner.LoadAd(new AdRequest.Builder().Build());
        // The banner stays hidden until ShowBanner(true).
        _banner.Hide();
        RequestInterstitial();
    }

    void RequestInterstitial()
    {
        _interstitial = new InterstitialAd(InterstitialUnitId);
        _interstitial.OnAdClosed += HandleInterstitialClosed;
        _interstitial.LoadAd(new AdRequest.Builder().Build());
    }

    void HandleInterstitialClosed(object sender, EventArgs args)
    {
        RequestInterstitial();
        if (_onInterstitialClosed != null)
        {
            UnityAction<bool> action = _onInterstitialClosed;
            // Cleared before the call, so a callback that shows another interstitial keeps its own
            // new callback.
            _onInterstitialClosed = null;
            action(true);
        }
    }

    /// <summary>
    /// The callback gets true when an interstitial was shown and closed, false when none was loaded.
    /// </summary>
    public void ShowInterstitial(UnityAction<bool> callback)
    {
        if (!_interstitial.IsLoaded())
        {
            callback(false);
            return;
        }

        _onInterstitialClosed = callback;
        _interstitial.Show();
    }

    public void ShowBanner(bool show)
    {
        if (show)
        {
            _banner.Show();
        }
        else
        {
            _banner.Hide();
        }
    }
}
