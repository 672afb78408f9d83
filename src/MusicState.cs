/// <summary>
/// Music playback states, from stopped to playing.
/// </summary>
public enum MusicState
{
    Stopped,
    PlayFirstTrack,
    Playing,
}
