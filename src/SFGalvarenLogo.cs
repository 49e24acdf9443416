/*
 * Switches to the scene named "main" once OnLogoFinished is called.
 */
using UnityEngine;

public class SFGalvarenLogo : MonoBehaviour 
{
	void Start()
	{
	}

	void Update()
	{
	}

	public void OnLogoFinished()
    {
        Application.LoadLevel( "main" );
	}
}
