/*
 * Plays a given clip once through the assigned source, overlapping current sounds.
 */
using UnityEngine;
public class SFGalvarenPlaySound : MonoBehaviour
{
    public AudioSource aud;

    private void PlaySound( AudioClip clip )
    {
        aud.PlayOneShot( clip );
    }
}
