/*
 * Loads a game scene after a delay. SwitchToScene logs the request and schedules
 * SceneManager.LoadScene through a DOTween delayed call, passing the name of the Scenes value as
 * the scene name. SceneLoader is a plain class created on the first read of Instance, so
 * transition_duration lives in that single object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBTAVEL_Prototype
{
    /// <summary>The game's scenes; each value is the name of the Unity scene it loads.</summary>
    public enum Scenes
    {
        /// <summary>
        /// Each name is passed as text to SceneManager.LoadScene, so it must match a scene in the
        /// build exactly; renaming a value breaks the load of that scene.
        /// </summary>
        OBTAVEL_Splash,
        InitScene,
        MainMenu,
        LevelSelection,
        LevelCompleted,
        Jukebox,
        NewAdsDemo,
        RateMeScene,
        Push,
        CafeFind,
        CafeSorter,
        CafeCooking,
        CafeFeeding,
        ForestFind,
        ForestSorter,
        ForestFeeding,
        BeachFind,
        BeachSorter,
        BeachFeeding,
        CircusFind,
        CircusSorter,
        CircusCooking,
        CircusFeeding,
        FairFind,
        FairSorter,
        FairCooking,
        FairFeeding
    }

    /// <summary>Switches scenes: after the transition it loads the scene named after the Scenes value.</summary>
    public class SceneLoader
    {
        public enum TransitionMethod
        {
            Default
        }

        private static SceneLoader _instance;

        public float transition_duration = 0.5f;

        /// <summary>
        /// The instance is created on the first read and kept in a static field, so it outlives
        /// scene loads because it is not a MonoBehaviour.
        /// </summary>
        public static SceneLoader Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SceneLoader();
                return _instance;
            }
        }

        public void SwitchToScene(Scenes scene, TransitionMethod method = TransitionMethod.Default, float duration = -1f,
            LoadSceneMode mode = LoadSceneMode.Single)
        {
            // A negative duration, such as the default -1, means transition_duration, which gives
            // a 0.5 s wait with the default value; a duration of 0 or more is used as given.
            float transition = duration < 0f ? transition_duration : duration;
            Logger.Message("Switch to scene " + scene);
            // The load waits on DOTween's delayed call, so it happens only while DOTween is
            // updating; each call schedules its own load and nothing cancels one made earlier.
            DOVirtual.DelayedCall(transition, () => SceneManager.LoadScene(scene.ToString(), mode));
        }
    }
}
