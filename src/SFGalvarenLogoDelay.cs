/*
 * On start, waits about 0.01 s of real time on the shared animation host, then turns off the
 * temporary camera and activates the logo.
 */
using UnityEngine;
using UnityEngine.UI;

public class SFGalvarenLogoDelay : MonoBehaviour
{
    public SFGalvarenLogo Logo;
    public Camera TempCamera;

	void Start () 
	{
        SFAnimUtils.GetInstance().ExecuteDelayed( () =>
        {
            TempCamera.gameObject.SetActive( false );
            Logo.gameObject.SetActive( true );
        }, 0.01f );
	}

	void Update () 
	{
	}
}
