/*
 * Tween and timing coroutines for UI transforms and images. Interpolate is the core: it feeds a 0
 * to 1 progress value to a callback each frame, and the other effects are callbacks over it,
 * either yielded in sequence or started in parallel. Static methods that run parallel work borrow
 * the lazily created singleton from GetInstance as their coroutine host. ShowWindow and
 * CloseWindow share a backdrop found by its name "black" under the window's parent. Timing uses
 * real time, so most effects keep running when Time.timeScale changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SFAnimUtils : MonoBehaviour
{
    #region PRIVATE MEMBERS
    /// <summary>
    /// Coroutine host for static methods, created on demand by GetInstance.
    /// </summary>
    private static SFAnimUtils _instance;
    #endregion

    #region PUBLIC FUNCTIONS
    /// <summary>
    /// Lazily creates an unnamed GameObject carrying this component. Unity's overloaded null check
    /// also turns true after that object is destroyed, for example by a scene load, so a fresh host
    /// is made then.
    /// </summary>
    public static SFAnimUtils GetInstance()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject();
            _instance = obj.AddComponent<SFAnimUtils>();
        }
        return _instance;
    }

    /// <summary>
    /// Calls action each frame with elapsed/duration, or 1 minus that when reversed, using unscaled
    /// real time. Example: duration 0.5 with 0.2 s elapsed gives 0.4, or 0.6 reversed. Once
    /// progress reaches 1 it sends exactly 1 (or 0) and ends, so the last value is always the end
    /// point even when a frame overshoots.
    /// </summary>
    public static IEnumerator Interpolate( float duration, System.Action<float> action, bool reversed = false )
    {
        float startTime = Time.realtimeSinceStartup;
        while (true)
        {
            float delta = Time.realtimeSinceStartup - startTime;
            delta /= duration;

            if ( delta >= 1 )
            {
                action( reversed ? 0 : 1 );
                break;
            }
            action( reversed ? 1 - delta : delta );

            yield return null;
        }
    }

    /// <summary>
    /// Stretches the transform vertically by up to amount, easing in as t squared, then
    /// horizontally by a fifth of amount. With the defaults that is +0.3 on y over 0.03 s, then
    /// +0.06 on x. Each callback rebuilds the whole scale from startScale.
    /// </summary>
    public IEnumerator SquishSquash( Transform tr, float amount = 0.3f, float duration = 0.1f )
    {
        Vector3 startScale = tr.localScale;

        System.Action<float> vert = (t) => {
            tr.localScale = startScale + new Vector3( 0, t * t * amount, 0 ); };
        System.Action<float> horz = (t) => {
            tr.localScale = startScale + new Vector3( t * t * amount * 0.2f , 0 , 0); };
        
        yield return Interpolate( 0.3f * duration, vert);
        // The vertical return is started but not awaited, so the horizontal stretch begins in the
        // same frame and both write localScale while they overlap.
        StartCoroutine( Interpolate( 0.15f * duration, vert, true ) );

        yield return Interpolate( 0.3f * duration, horz);
        yield return Interpolate( 0.15f * duration, horz, true );
    }

    public IEnumerator HideAndShow( Transform hide, Transform show )
    {
        float dur = 0.1f;
        yield return Interpolate( dur, (t) => {
            // 1.57 is about half pi, so x scale runs from cos 0 = 1 to nearly 0 while y shrinks to
            // 0.9. The show pass mirrors this with sine, taking 0.2 s in total.
            hide.localScale = new Vector3( Mathf.Cos( t * 1.57f ), Mathf.Lerp( 1, 0.9f, t * t ), 1 ); } );
        hide.gameObject.SetActive( false );
        yield return Interpolate( dur, (t) => {
            show.localScale = new Vector3( Mathf.Sin( t * 1.57f ), Mathf.Lerp( 0.9f, 1, t * t ), 1 );
            show.gameObject.SetActive( true ); } );
    }

    /// <summary>
    /// Plays the curve forward (alpha 1 to 0 and scale 1 to 0.5, both by the square root of t),
    /// runs action at that midpoint, then, unless doFadeIn is false, plays it back and hides the
    /// fader. Example: t = 0.25 gives sqrt 0.5, so alpha 0.5 and scale 0.75. The color's RGB is
    /// read once at the start and kept.
    /// </summary>
    public IEnumerator FadeScreen( RawImage fader, System.Action action, float duration = 0.5f, bool doFadeIn = true )
    {
        fader.gameObject.SetActive( true );

        Color startcolor = fader.color;

        System.Action<float> func = (t) =>
        {
            fader.color = new Color( startcolor.r, startcolor.g, startcolor.b, 1 - Mathf.Sqrt( t ) );
            float scale = Mathf.Lerp( 1, 0.5f, Mathf.Sqrt(t) );
            fader.transform.localScale = new Vector3( scale, scale, 1 );
        };
        
        // Yielding the Coroutine returned by StartCoroutine makes this method wait until the pass
        // ends before running action.
        yield return  GetInstance().StartCoroutine( Interpolate( duration, func ) );
       
        action();

        if ( !doFadeIn ) yield break;

        yield return GetInstance().StartCoroutine( Interpolate( duration, func, true ) );

        fader.gameObject.SetActive( false );
    }

    /// <summary>
    /// Runs one pass of the same curve, forward when fadeout is false and reversed when true, then
    /// hides the fader only for fadeout. Here action is optional and runs after the pass.
    /// </summary>
    public IEnumerator FadeScreenInOut( RawImage fader, bool fadeout, System.Action action, float duration = 0.5f )
    {
        fader.gameObject.SetActive( true );

        Color startcolor = fader.color;

        System.Action<float> func = ( t ) =>
        {
            fader.color = new Color( startcolor.r, startcolor.g, startcolor.b, 1 - Mathf.Sqrt( t ) );
            float scale = Mathf.Lerp( 1, 0.5f, Mathf.Sqrt( t ) );
            fader.transform.localScale = new Vector3( scale, scale, 1 );
        };

        yield return Interpolate( duration, func, fadeout );

        if ( fadeout )
            fader.gameObject.SetActive(false);
        if ( action != null )
            action();
    }

    /// <summary>
    /// Moves x from 0 at speed 1/dur, with an acceleration of 0.1·(1−x) pulling it toward 1. The
    /// loop lasts dur·150 seconds of real time, e.g. 30 s for dur 0.2, while each step uses scaled
    /// Time.deltaTime, so a zero timeScale freezes x but not the clock.
    /// </summary>
    public static IEnumerator Overshoot( float dur, System.Action<float> action )
    {
        float x = 0, vel = 1.0f / dur;
        float g = 0, startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < dur * 150 )
        {
            g = ( 1f-x ) *0.1f;
            vel += g * Time.deltaTime;
            x += vel * Time.deltaTime;
            action(x);
            yield return null;
        }
    }

    /// <summary>
    /// Activates tr and pops its scale from 0 to 1.1 in 0.15 s, then settles it to 1 in 0.05 s. The
    /// local scale stays 1, so the window ends at unit scale.
    /// </summary>
    public static IEnumerator ShowWindow(Transform tr, bool createBlack = false )
    {

        tr.gameObject.SetActive(true);

        float scale = 1;

        if ( createBlack) { 
            // The optional backdrop is a full-stretch black Image that fades to 70% alpha over 0.2
            // s, alongside the pop. Giving it tr's sibling index pushes tr one slot later, so the
            // backdrop draws just behind the window.
            GameObject panel = new GameObject();
            Image img = panel.AddComponent<Image>();
            panel.transform.SetParent( tr.parent, false );
            RectTransform rect = panel.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2( 0, 0 );
            rect.anchorMax = new Vector2( 1, 1 );
            img.color = new Color(0,0,0,0);
            GetInstance().StartCoroutine( Interpolate( 0.2f, (x) => { img.color = new Color( 0, 0, 0, x * 0.7f ); } ) );
            panel.transform.SetSiblingIndex( tr.GetSiblingIndex() );
            panel.name = "black";
        }

        yield return Interpolate(0.15f, (x) =>{
            float xx = x * 1.1f;
            tr.localScale = new Vector3( xx * scale, xx * scale, 1 );
        } );
        
        yield return Interpolate( 0.05f, ( x ) => {
            float xx = Mathf.Lerp( 1.1f, 1f, x);
            tr.localScale = new Vector3( xx * scale, xx * scale, 1 );
        } );
    }


    /// <summary>
    /// Reverses ShowWindow: scales tr from scale down to 0 in 0.15 s while any "black" sibling
    /// fades from 70% alpha to 0. It then destroys that backdrop unless destroyBlack is false and
    /// deactivates tr. Only the first child named "black" under the parent is affected.
    /// </summary>
    public static IEnumerator CloseWindow( Transform tr, float  scale = 1, bool destroyBlack = true )
    {
        Transform black = tr.parent.Find("black");
        if (black != null)
        {
            Image img = black.GetComponent<Image>();
            GetInstance().StartCoroutine( Interpolate( 0.15f, ( x ) => { img.color = new Color( 0, 0, 0, x * 0.7f ); }, true ) );
        }

        yield return Interpolate(0.15f, (x) =>{
            tr.localScale = new Vector3( x * scale, x * scale, 1 );
        }, true );

        if (black != null)
        {
            if ( destroyBlack )
                Destroy( black.gameObject );
        }

        tr.gameObject.SetActive(false);
    }
    #endregion

    #region COROUTINE UTILS
    /// <summary>
    /// A real-time wait, unaffected by Time.timeScale; the call in ExecuteCoroutine resolves to
    /// this method. An amount of zero or less finishes without yielding.
    /// </summary>
    public static IEnumerator WaitForSeconds( float amount )
    {
        float startTime = Time.realtimeSinceStartup;
        while ( Time.realtimeSinceStartup - startTime < amount )
        {
            yield return null;
        }
    }

    /// <summary>
    /// The delay runs on this component, so destroying or deactivating its GameObject before it
    /// ends means action never runs.
    /// </summary>
    public void ExecuteDelayed( UnityEngine.Events.UnityAction action, float delay )
    {
        StartCoroutine( ExecuteCoroutine( action, delay ) );
    }

    private IEnumerator ExecuteCoroutine( UnityEngine.Events.UnityAction action, float delay )
    {
        yield return WaitForSeconds( delay );

        action();
    }
    #endregion
}
