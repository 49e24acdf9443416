/*
 * Picks one assigned clip at random on start and plays it on the given source.
 */
using UnityEngine;

public class SFMusicPlayer : MonoBehaviour {
    public AudioClip[] MusicTracks;
    public AudioSource aud;
    // Use this for initialization
    void Start () {
        aud.clip = MusicTracks[Random.Range(0, MusicTracks.Length)];
        aud.Play();
    }
}
