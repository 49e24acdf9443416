using UnityEngine;

/// <summary>
/// The sound sources and clips that every scene uses, and the music and sound effects settings,
/// kept in PlayerPrefs and applied to the sources.
/// </summary>
public class SFAudioManager : MonoBehaviour
{
    public static SFAudioManager Instance;

    public AudioSource MusicAudioSource;
    public AudioSource SfxAudioSource;
    public AudioClip PopupSound;
    public AudioClip MatchFoundSound;

    #region Singleton
    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        Instance = this;

        MusicAudioSource.mute = !GetMusicVolume();
        SfxAudioSource.mute = !GetSfxVolume();
    }
    #endregion

    public bool GetMusicVolume()
    {
        return PlayerPrefs.GetInt("music_on", 1) != 0;
    }

    public void SetMusicVolume(bool on)
    {
        PlayerPrefs.SetInt("music_on", on ? 1 : 0);
        MusicAudioSource.mute = !on;
    }

    public bool GetSfxVolume()
    {
        return PlayerPrefs.GetInt("sfx_on", 1) != 0;
    }

    public void SetSfxVolume(bool on)
    {
        PlayerPrefs.SetInt("sfx_on", on ? 1 : 0);
        SfxAudioSource.mute = !on;
    }
}
