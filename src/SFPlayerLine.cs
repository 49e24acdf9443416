/*
 * Applies one colour to a sprite and to the start colour of each listed particle system.
 */
using UnityEngine;

public class SFPlayerLine : MonoBehaviour
{
    public SpriteRenderer ColorSprite;
    public ParticleSystem[] ColorParticles;

    public void ApplyColor(Color col)
    {
        ColorSprite.color = col;
        foreach (var ps in ColorParticles)
        {
            ps.startColor = col;
        }
    }
}
