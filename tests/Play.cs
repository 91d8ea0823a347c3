using System;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Opens a scene through the host, as the program does, and reads what the game printed.</summary>
    public class Play
    {
        /// <summary>
        /// Each Play has its own host.
        /// </summary>
        public readonly GameHost Host = new GameHost();
        int _seen;

        /// <summary>Starts the game as a new run of the program: the game's static state is read again from PlayerPrefs.</summary>
        public Play(string scene, string prefsFile = null)
        {
            Host.Prepare(prefsFile);
            // A fixed seed makes random draws repeat from run to run.
            UnityEngine.Random.InitState(7);
            // Coins default to 0 and age to two plus when the prefs hold nothing, as on a first
            // start.
            SetStatic(typeof(CoinsController), "_coins", PlayerPrefs.GetInt(CoinsController.PREFERENCES_COINS, 0));
            SetStatic(typeof(AgeController), "_age", (Age)PlayerPrefs.GetInt(AgeController.AGE_PREFERENCES, (int)Age.AGE_TWO_PLUS));
            foreach (LocationType location in Enum.GetValues(typeof(LocationType)))
                DataController.levelsInformation[location] = new DataController.LocationInfo(location);
            SetStatic(typeof(LevelSelectionController), "_saidIntro", false);
            ((System.Collections.IDictionary)typeof(BufferController).GetField("_data", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            Host.OpenScene(scene);
        }

        static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

        /// <summary>The lines printed since the last call.</summary>
        public string[] NewLines()
        {
            // _seen counts lines already returned, so each call gives only new ones.
            var lines = Host.Output.Skip(_seen).ToArray();
            _seen = Host.Output.Count;
            return lines;
        }

        public string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        public static T Find<T>(string name) where T : Component => GameHost.Find(name).GetComponent<T>();
        public int Exceptions => Engine.ExceptionCount;
    }
}
