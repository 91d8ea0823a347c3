/*
 * Reads and writes the sound, music and vibration switches as 1/0 ints and the two volumes as
 * floats in PlayerPrefs. A key that was never written reads as on, or as volume 1. Turning music
 * off also stops the track that AudioPlayer is playing.
 */
using UnityEngine;

/// <summary>The player's sound, music and vibration settings, kept in PlayerPrefs.</summary>
public static class GameSettings
{
    /// <summary>
    /// These strings are the keys under which the values are stored; renaming one makes choices
    /// saved earlier read as their defaults.
    /// </summary>
    private const string SOUNDS_KEY = "settings_sounds";
    private const string MUSIC_KEY = "settings_music";
    private const string VIBRO_KEY = "settings_vibro";
    private const string SOUNDS_VOL_KEY = "settings_sounds_vol";
    private const string MUSIC_VOL_KEY = "settings_music_vol";

    public static bool IsSoundsEnabled()
    {
        // Only a stored 1 counts as on, so any other stored int reads as off.
        return PlayerPrefs.GetInt(SOUNDS_KEY, 1) == 1;
    }

    public static bool IsMusicEnabled()
    {
        return PlayerPrefs.GetInt(MUSIC_KEY, 1) == 1;
    }

    public static bool IsVibroEnabled()
    {
        return PlayerPrefs.GetInt(VIBRO_KEY, 1) == 1;
    }

    public static float GetSoundsVol()
    {
        return PlayerPrefs.GetFloat(SOUNDS_VOL_KEY, 1f);
    }

    public static float GetMusicVol()
    {
        return PlayerPrefs.GetFloat(MUSIC_VOL_KEY, 1f);
    }

    public static void EnableSounds(bool enable)
    {
        PlayerPrefs.SetInt(SOUNDS_KEY, enable ? 1 : 0);
    }

    public static void EnableMusic(bool enable)
    {
        PlayerPrefs.SetInt(MUSIC_KEY, enable ? 1 : 0);
        // Only turning music off acts on playback; turning it back on does not start a track here.
        if (!enable)
            AudioPlayer.Instance.StopMusic();
    }

    public static void EnableVibro(bool enable)
    {
        PlayerPrefs.SetInt(VIBRO_KEY, enable ? 1 : 0);
    }
}
