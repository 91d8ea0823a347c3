/*
 * Static pass-throughs give prototype code one place to read audio, ad and vibration settings and
 * to change scenes. ChangeLevel fades out the current audio over the scene loader's transition
 * time, then starts a single-mode scene switch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public static class PrototypeHelpers
{
    public static bool SoundEnabled()
    {
        return GameSettings.IsSoundsEnabled();
    }
    public static bool MusicEnabled()
    {
        return GameSettings.IsMusicEnabled();
    }
    public static float SoundVolume()
    {
        return GameSettings.GetSoundsVol();
    }
    public static float MusicVolume()
    {
        // Returns the stored music volume multiplied by 0.15, so a stored 1.0 yields 0.15.
        return GameSettings.GetMusicVol() * 0.15f;
    }
    public static bool AdsEnabled()
    {
        return ManagerGoogle.Instance.IsAdmobEnabled();
    }
    public static bool VibrationEnabled()
    {
        return GameSettings.IsMusicEnabled();
    }
    public static void ChangeLevel(OBTAVEL_Prototype.Scenes scene)
    {
        AudioPlayer.Instance.Stop(OBTAVEL_Prototype.SceneLoader.Instance.transition_duration);
        OBTAVEL_Prototype.SceneLoader.Instance.SwitchToScene(scene, OBTAVEL_Prototype.SceneLoader.TransitionMethod.Default, -1f, LoadSceneMode.Single);
    }
    public static OBTAVEL_Prototype.Scenes GetCurrentScene()
    {
        Scene scene = SceneManager.GetActiveScene();
        // Enum.Parse throws if the active scene's name is not a member of the Scenes enum.
        return (OBTAVEL_Prototype.Scenes)Enum.Parse(typeof(OBTAVEL_Prototype.Scenes), scene.name.ToString());
    }
}
