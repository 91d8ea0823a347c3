/*
 * Keeps the player's chosen age rating in memory and in PlayerPrefs, and reports an effective age
 * that listed scenes replace with AGE_NO_RATING. The saved value is read once, when the class is
 * first touched. SetAge validates, saves and raises OnAgeChangedEvent, while GetAge and IsAge read
 * the active scene on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public static class AgeController
{
   public static readonly string AGE_PREFERENCES = "age_rating";
    public delegate void OnAgeChanged(Age age);
    public static event OnAgeChanged OnAgeChangedEvent;

    private static Age _age;
    private static readonly Age _defaultAge = Age.AGE_TWO_PLUS;

    /// <summary>
    /// Static field initializers, _defaultAge among them, run before this body, so a first launch
    /// with no saved key falls back to AGE_TWO_PLUS.
    /// </summary>
    static AgeController()
    {
        _age = AgeStored;
    }

   public static Dictionary<OBTAVEL_Prototype.Scenes, Age> ageOverrideScenes = new Dictionary<OBTAVEL_Prototype.Scenes, Age>()
    {
        {OBTAVEL_Prototype.Scenes.MainMenu, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.LevelCompleted, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.Jukebox, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.InitScene, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.NewAdsDemo, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.RateMeScene, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.Push, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.OBTAVEL_Splash,  Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.LevelSelection, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.BeachFind, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.FairFind, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.ForestFind, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.CafeFeeding, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.FairFeeding, Age.AGE_NO_RATING},
        {OBTAVEL_Prototype.Scenes.BeachSorter, Age.AGE_NO_RATING}
    };

    /// <summary>
    /// Enum.Parse throws if the active scene's name is not a member of Scenes.
    /// </summary>
    private static OBTAVEL_Prototype.Scenes GetCurrentScene()
    {
        var activeScene = SceneManager.GetActiveScene();
        var currentScene = (OBTAVEL_Prototype.Scenes) System.Enum.Parse(typeof(OBTAVEL_Prototype.Scenes), activeScene.name.ToString());
        return currentScene;
    }

    /// <summary>
    /// For example, after SetAge(AGE_FIVE_PLUS) this returns AGE_NO_RATING in MainMenu, but
    /// AGE_FIVE_PLUS in CafeCooking, which is not listed.
    /// </summary>
    public static Age GetAge()
    {
        var age = _age;
        var overridedAge = Age.AGE_NO_RATING;
        if (ageOverrideScenes.TryGetValue(GetCurrentScene(), out overridedAge))
            age = overridedAge;
        return age;
    }
    
    private static Age AgeStored
    {
        get => (Age) PlayerPrefs.GetInt(AGE_PREFERENCES, (int) _defaultAge);
        set => PlayerPrefs.SetInt(AGE_PREFERENCES, (int) value);
    }
    
    

    public static bool IsAge(Age age)
    {
        var age1 = _age;
        // In an overridden scene only the override is compared, so IsAge(_age) can be false there.
        return !ageOverrideScenes.TryGetValue(GetCurrentScene(), out age1) ? age == _age : age1 == age;
    }

    public static void SetAge(Age age)
    {
        // The age is still saved in an overridden scene and takes effect once an unlisted scene is
        // active.
        if (ageOverrideScenes.ContainsKey(GetCurrentScene()))
            Logger.Warning("Age for this scene was changed by it's still overrided in list.");

        // Values cast from integers outside the enum leave the stored age unchanged and raise no
        // event.
        if (!System.Enum.IsDefined(typeof(Age), age))
        {
            Logger.Error("Chosen age [value equals = " + age + "] is not defined in enum list.");
            return;
        }
        
        _age = age;
        AgeStored = _age;
        
        AgeController.OnAgeChangedEvent?.Invoke(_age);
    }
}
