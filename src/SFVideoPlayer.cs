/*
 * Shows interstitial ads through the AppLovin plugin and tells one stored callback whether an ad
 * was shown. One instance survives scene loads. Start initializes the plugin, registers this
 * object's name as the target for its event messages and preloads an ad. PlayVideo either shows a
 * preloaded ad or reports false at once, and onAppLovinEventReceived reports the outcome later.
 * Each report clears the callback so a later event does not call it again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;

public class SFVideoPlayer : MonoBehaviour
{
    #region PUBLIC MEMBERS
    public static SFVideoPlayer Instance;

    public UnityAction<bool> OnVideoPlayedAction;
    #endregion


    #region LIFE CYCLE
    private void Awake()
    {
        // A later duplicate destroys its own object, so Instance stays the first one.
        if (Instance != null)
        {
            Destroy( this.gameObject );
            return;
        }

        DontDestroyOnLoad( this.gameObject );
        Instance = this;
    }

    private void Start()
    {
        AppLovin.getDefaultPlugin().initializeSdk();

        AppLovin.SetUnityAdListener( this.gameObject.name );
        AppLovin.PreloadInterstitial();
    }
    #endregion


    #region PUBLIC FUNCTIONS
    /// <summary>
    /// Display the video if it is available.
    /// </summary>
    /// <param name="onVideoPlayedAction">Delegate callback that will be called if the video is played in full.</param>
    public void PlayVideo(UnityAction<bool> onVideoPlayedAction)
    {
        // Replaces any callback still pending from an earlier call without invoking it.
        OnVideoPlayedAction = onVideoPlayedAction;
        if ( AppLovin.HasPreloadedInterstitial() )
            AppLovin.ShowInterstitial();
        else
        {
            if ( OnVideoPlayedAction != null )
            {
                OnVideoPlayedAction( false );
                OnVideoPlayedAction = null;
            }

            //doing a Preload just on the case
            AppLovin.PreloadInterstitial();
        }
    }
    #endregion



    #region PRIVATE METHODS
    private System.Collections.IEnumerator TimeoutCoroutine()
    {
        yield return new WaitForSeconds( 4 );
        
        if ( OnVideoPlayedAction != null )
        {
            OnVideoPlayedAction( false );
            OnVideoPlayedAction = null;
        }

        //doing a Preload just on the case
        AppLovin.PreloadInterstitial();
    }
    #endregion


    #region EVENT HANDLER
    public void onAppLovinEventReceived( string appLovinEvent )
    {
		Debug.Log( "received applovinEvent" + appLovinEvent );

        if ( appLovinEvent.Contains( "LOADED" ) )
        {
        }

        // HIDDENINTER marks the ad being closed. That is reported as success, and then the next ad
        // is preloaded.
        if ( appLovinEvent.Contains( "HIDDENINTER" ) )
        {
            if ( OnVideoPlayedAction != null )
            {
                OnVideoPlayedAction( true );
                OnVideoPlayedAction = null;
            }

            //doing a Preload just on the case
            AppLovin.PreloadInterstitial();
        }

         // Load failures report false but, unlike the other failure paths, start no new preload.
         if ( appLovinEvent.Contains( "LOADFAILED" ) ||appLovinEvent.Contains( "LOADINTERFAILED" ) )
        {
            if ( OnVideoPlayedAction != null )
            {
                OnVideoPlayedAction( false );
                OnVideoPlayedAction = null;
            }
        }
    }
    #endregion
}
