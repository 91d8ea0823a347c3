/// <summary>The jukebox scene: seen from afar, or zoomed in to choose the music.</summary>
public enum JukeboxState
{
    STATE_OUT,
    STATE_CHOOSING_MUSIC
}
