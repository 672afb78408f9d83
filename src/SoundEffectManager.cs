/*
 * Plays named, preloaded sound effects on pooled audio sources. playOnce takes a source from the
 * free list or creates one, moves it to the live list under LiveList and starts it. doUpdate moves
 * each source that has stopped back to the free list under FreeList and deactivates it, so sources
 * are reused rather than created for each sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundEffectManager
{
    List<AudioSource> freeList = new List<AudioSource>();
    List<AudioSource> liveList = new List<AudioSource>();
    Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>();

    public SoundEffectManager()
    {
        registerSoundEffect("Back", -20);
        registerSoundEffect("Delete", -15);
        registerSoundEffect("Ping", -18);
        registerSoundEffect("PlacePipe", 0);
        // Registers footstep00 through footstep09, each at -25 dB.
        for (int i = 0; i < 10; i++)
            registerSoundEffect("footstep0" + i, -25);
    }

    public void playOnce(string name, Vector3? position = null)
    {
        // An unregistered name throws KeyNotFoundException.
        var soundEffect = soundEffects[name];

        AudioSource audioSource = null;
        if (freeList.Count > 0)
        {
            audioSource = freeList[^1];
            freeList.RemoveAt(freeList.Count - 1);
        }
        else
        {
            var gameObject = new GameObject("AudioSource");
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        liveList.Add(audioSource);
        audioSource.gameObject.SetActive(true);
        audioSource.transform.parent = SystemHolder.instance.liveListObject.transform;
        // With a position the sound is fully 3D at that point; without one it is 2D at the origin.
        if (position != null)
        {
            audioSource.gameObject.transform.position = position.Value;
            audioSource.spatialBlend = 1;
        }
        else
        {
            audioSource.gameObject.transform.position = Vector3.zero;
            audioSource.spatialBlend = 0;
        }

        soundEffect.play(audioSource);
    }

    public void doUpdate()
    {
        int i = 0;
        // The index advances only for sources still playing, since RemoveAt shifts the next source
        // into slot i.
        while (i < liveList.Count)
        {
            if (liveList[i].isPlaying)
            {
                i++;
                continue;
            }

            var audioSource = liveList[i];
            liveList.RemoveAt(i);
            freeList.Add(audioSource);
                
            audioSource.transform.parent = SystemHolder.instance.freeListObject.transform;
            audioSource.gameObject.SetActive(false);
        }
    }

    void registerSoundEffect(string name, float volumeAdjustDb)
    {
        soundEffects[name] = SoundEffect.load(name, volumeAdjustDb);
    }
}
