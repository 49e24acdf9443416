/*
 * Plays the end-of-match banner as a coroutine. All four result texts are hidden first, then
 * player 1's win or lose text pops in through ShowWindow, optionally with the opponent's opposite
 * text, each waiting for the one before. After one second of real time the whole screen
 * deactivates.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SFWinScreen : MonoBehaviour
{
    #region PUBLIC MEMBERS
    public Text Win1Text;
    public Text Lose1Text;
    public Text Win2Text;
    public Text Lose2Text;
    #endregion


    #region PUBLIC FUNCTIONS
    public IEnumerator Show( bool player1Won, bool showOponnent = false )
    {
        gameObject.SetActive( true );

        Win1Text.gameObject.SetActive( false );
        Lose2Text.gameObject.SetActive( false );
        Win2Text.gameObject.SetActive( false );
        Lose1Text.gameObject.SetActive( false );

        if ( player1Won )
        {
            yield return SFAnimUtils.ShowWindow( Win1Text.transform );
        
            // The winner's text always pops first, so the opponent's text comes second after a
            // win.
            if ( showOponnent )
            	yield return SFAnimUtils.ShowWindow( Lose2Text.transform );
        }
        else
        {
            if ( showOponnent )
                yield return SFAnimUtils.ShowWindow( Win2Text.transform );
        
           yield return SFAnimUtils.ShowWindow( Lose1Text.transform );
        }

    	yield return SFAnimUtils.WaitForSeconds( 1f );

        gameObject.SetActive( false );
    }
    #endregion
}
