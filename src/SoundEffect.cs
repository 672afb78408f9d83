/*
 * Pairs a clip loaded from Resources/Sound with a fixed decibel offset and plays it on a given
 * source, adding an optional per-call offset.
 */
using System;
using UnityEngine;

public struct SoundEffect
{
    AudioClip clip;
    public float volumeAdjustDb { get; private set; }

    public void play(AudioSource audioSource, float volumeAdjustDb=0)
    {
        audioSource.clip = clip;
        float totalAdjustDb = this.volumeAdjustDb + volumeAdjustDb;
        // At or below -60 dB the volume is zero; otherwise it is 10^(dB/20), so -20 dB gives 0.1
        // and -6 dB about 0.5.
        if (totalAdjustDb <= -60)
        {
            audioSource.volume = 0;
        }
        else
        {
            audioSource.volume = decibelToLinear(totalAdjustDb);
        }
        audioSource.Play();
    }

    public static SoundEffect load(string name, float volumeAdjustDb)
    {
        var clip = Resources.Load<AudioClip>("Sound/" + name);
        // A missing clip fails here at load rather than on play.
        SUtil.ReleaseAssert(clip != null, "");
        return new SoundEffect()
        {
            clip = clip,
            volumeAdjustDb = volumeAdjustDb
        };
    }

    public static float linearToDecibel(float linear)
    {
        return 20.0f * MathF.Log10(linear);
    }

    public static float decibelToLinear(float decibel)
    {
        return MathF.Pow(10, decibel / 20f);
    }
}
