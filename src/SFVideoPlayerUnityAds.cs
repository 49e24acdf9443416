/*
 * Shows a Unity Ads rewarded video from the "rewardedVideo" placement and tells a one-shot
 * callback whether it was watched to the end. One instance survives scene loads, and later copies
 * destroy themselves.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;

public class SFVideoPlayerUnityAds : MonoBehaviour
{
    public static SFVideoPlayerUnityAds Instance;

    private UnityAction<bool> _onVideoFinishedAction;

    public void Awake()
    {
        if (Instance != null)
        {
            Destroy( this.gameObject );
            return;
        }

        DontDestroyOnLoad( this.gameObject );
        Instance = this;
    }


    public void ShowRewardedAd( UnityAction<bool> action )
    {
        _onVideoFinishedAction = action;

        // When no ad is ready, the callback gets false at once and nothing is shown.
        if ( Advertisement.IsReady( "rewardedVideo" ) )
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            _onVideoFinishedAction( false );
            _onVideoFinishedAction = null;
        }
    }


    /// <summary>
    /// Only Finished counts as success. Skipped and Failed both report false, and the callback is
    /// cleared afterwards.
    /// </summary>
    void HandleShowResult( ShowResult result )
    {
        switch ( result )
        {
            case ShowResult.Finished:
                _onVideoFinishedAction( true );
                break;
            case ShowResult.Skipped:
                _onVideoFinishedAction( false );
                break;
            case ShowResult.Failed:
                _onVideoFinishedAction( false );
                break;
        }

        _onVideoFinishedAction = null;
    }

}
