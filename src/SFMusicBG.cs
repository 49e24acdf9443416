/*
 * Makes the background react to music each frame. It reads the audio spectrum and smooths three
 * bins into values near 1. The background parent shrinks by the first value, and the other two set
 * the alpha of sprites, images and texts. Items under a non-interactable Button get a fixed dim
 * alpha instead. Smoothing uses unscaled time, so it keeps running while time is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class SFMusicBG : MonoBehaviour
{
    public SpriteRenderer[] MusicSprites;
    public SpriteRenderer[] MusicSprites2;
    public Image[] MusicImages;
    public Text[] MusicTexts;
    public Transform BgParent;
    public AudioSource MusicAud;
    /// <summary>
    /// Each holds 1 plus a smoothed bin magnitude, so 1 means silence.
    /// </summary>
    float _musicScale = 1;
    float _musicScale2 = 1;
    float _musicScale3 = 1;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        float[] samples = new float[256];
        MusicAud.GetSpectrumData(samples, 0, FFTWindow.Rectangular);
        // Each frame moves a fraction of unscaledDeltaTime*5 toward the target; at 60 fps that is
        // about 8%.
        _musicScale = Mathf.Lerp(_musicScale, 1 + samples[1], Time.unscaledDeltaTime * 5f);
        _musicScale2 = Mathf.Lerp(_musicScale2, 1 + samples[2], Time.unscaledDeltaTime * 5f);
        _musicScale3 = Mathf.Lerp(_musicScale3, 1 + samples[32], Time.unscaledDeltaTime * 10f);
        
        // Louder bass shrinks the background: a value of 1.25 gives localScale 0.8.
        BgParent.localScale = Vector3.one / _musicScale;

        foreach (var sprite in MusicSprites)
        {
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, (_musicScale2 - 1) * 8);
        }
        foreach (var sprite in MusicSprites2)
        {
            // Alpha is (value-1)*200-0.4, so bin 32 must exceed magnitude 0.002 before these
            // become visible.
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, (_musicScale3 - 1) * 200 - 0.4f);
        }
        foreach (var image in MusicImages)
        {
            if (image == null) continue;
            Button butt = image.GetComponentInParent<Button>();
            float a = (_musicScale3 - 1) * 200 + 0.3f;
            if (butt != null && !butt.interactable)
            {
                a = 0.4f;
            }
            
            image.color = new Color(image.color.r, image.color.g, image.color.b, a);

        }
        foreach (var text in MusicTexts)
        {
            if (text == null) continue;
            Button butt = text.GetComponentInParent<Button>();
            float a = (_musicScale2 - 1) * 8;
            if (butt!= null && !butt.interactable)
            {
                a = 0.2f;
            }
            text.color = new Color(text.color.r, text.color.g, text.color.b, a * 2);

        }
    }
}
