/*
 * Binds a toggle button to one stored setting, where the toggle's on state means the setting is
 * disabled. Each time the object is enabled, it reads the setting into the toggle. Later user
 * changes write the inverted value back.
 */
using UnityEngine;

/// <summary>
/// Simple toggle for audio.
/// Handles enabling/disabling sounds.
/// </summary>
public class AudioToggle : ToggleButton
{
    public enum Toggles
    {
        Music,
        Sounds,
        Vibro
    }
    public Toggles ToggleType;

    bool active;

    protected override void Awake()
    {
        base.Awake();
        // Music toggles hide their own object as soon as they wake.
        if (ToggleType == Toggles.Music)
        {
            this.gameObject.SetActive(false);
        }
    }
    void OnEnable()
    {
        SetValues();
    }

    void SetValues()
    {
        // Cleared so that the SetToggle call below cannot echo the loaded value back into the
        // settings through OnValueChanged.
        active = false;

        bool curSet = false;

        switch (ToggleType)
        {
            case Toggles.Music:
                curSet = !GameSettings.IsMusicEnabled(); 
                break;
            case Toggles.Sounds:
                curSet = !GameSettings.IsSoundsEnabled();
                break;
            case Toggles.Vibro:
                curSet = !GameSettings.IsVibroEnabled(); 
                break;
        }
        SetToggle(curSet);
        active = true;
    }

    protected override void OnValueChanged(bool param)
    {
        // Ignores changes until SetValues has finished loading the current setting.
        if (active)
        {
            switch (ToggleType)
            {
                case Toggles.Music:
                    GameSettings.EnableMusic(!param);
                    break;
                case Toggles.Sounds:
                    GameSettings.EnableSounds(!param);
                    break;
                case Toggles.Vibro:
                    GameSettings.EnableVibro(!param);
                    break;
            }
        }
    }
}
