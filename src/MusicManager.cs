/*
 * Plays a looping ambient bed plus occasional music tracks, driven by a small state machine.
 * setState handles transitions and doUpdate is polled to advance them. PlayFirstTrack starts track
 * 0 partway in, and once it ends the state becomes Playing. Playing waits a random delay after
 * each track before starting a random one. doUpdate also lowers the ambient volume while any music
 * plays.
 */
using System.Diagnostics;
using UnityEngine;

public class MusicManager
{
    private SoundEffect[] tracks;

    private SoundEffect ambientTrack;

    private AudioSource musicAudioSource;
    private AudioSource ambientAudioSource;
    private Stopwatch stopwatch = new Stopwatch();
    private MusicState currentState;
    /// <summary>
    /// Holds -1 when no next start time has been chosen yet, otherwise a stopwatch time in
    /// milliseconds.
    /// </summary>
    private long nextStartTimeMs=-1;

    private float volumeAdjustDb = 0f;


    public MusicManager()
    {
        tracks = new SoundEffect[]
        {
            SoundEffect.load("Music/MyVeryOwnDeadShip",-7f),
            SoundEffect.load("Music/Factory",-7f),
            SoundEffect.load("Music/ObservingTheStar",-10f),
            SoundEffect.load("Music/Searching",-11f),
        };

        ambientTrack = SoundEffect.load("Music/ambiance", 0);

        ambientAudioSource = new GameObject("AmbientAudioSource").AddComponent<AudioSource>();
        ambientAudioSource.transform.parent = SystemHolder.instance.liveListObject.transform;
        ambientAudioSource.loop = true;
        ambientTrack.play(ambientAudioSource);


        musicAudioSource = new GameObject("MusicAudioSource").AddComponent<AudioSource>();
        musicAudioSource.transform.parent = SystemHolder.instance.liveListObject.transform;

        stopwatch.Start();
    }

    public void doUpdate()
    {
        if(currentState == MusicState.PlayFirstTrack)
        {
            if( ! musicAudioSource.isPlaying)
            {
                setState(MusicState.Playing);
            }
        }
        if(currentState == MusicState.Playing)
        {
            updatePlayingState();
        }

        // this code works around the lack of multi-source ducking in Unity
        if(musicAudioSource.isPlaying)
        { // duck by -10dB...
            // Ambient is 10 dB below its own adjustment while music plays and returns to full
            // level once the music stops.
            ambientAudioSource.volume = SoundEffect.decibelToLinear(ambientTrack.volumeAdjustDb-10);
        }
        else
        {
            ambientAudioSource.volume = SoundEffect.decibelToLinear(ambientTrack.volumeAdjustDb);
        }
    }

    void updatePlayingState()
    {
        if (!musicAudioSource.isPlaying)
        {
            if(nextStartTimeMs == -1)
            {
                // Integer Random.Range excludes its upper bound, so the gap is 60 to 179 seconds.
                // For example, at 5000 ms with a roll of 90, the next track starts after 95000 ms.
                nextStartTimeMs = stopwatch.ElapsedMilliseconds + 1000 * Random.Range(60,180);
            }
            if (stopwatch.ElapsedMilliseconds > nextStartTimeMs)
            {
                int index = Random.Range(0, tracks.Length);
                tracks[index].play(musicAudioSource, volumeAdjustDb);
                nextStartTimeMs = -1;
            }
        }
    }

    public void setState(MusicState state)
    {
        // Repeating the current state does nothing, so a second PlayFirstTrack request does not
        // restart the intro.
        if (state == currentState)
        {
            return;
        }
        currentState = state;
        switch(state)
        {  
            case MusicState.Stopped:
                musicAudioSource.Stop();
                break;
            case MusicState.PlayFirstTrack:
                musicAudioSource.Stop();
                tracks[0].play(musicAudioSource, volumeAdjustDb);
                musicAudioSource.time = 4.72f; // skip the record scratch and compress the intro to 1 bar
                break;
            case MusicState.Playing:
                updatePlayingState();
                break;
        }
    }
}
