using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Opens a scene through the host, as the program does, and reads what the game printed.</summary>
    public class Play
    {
        public readonly GameHost Host = new GameHost();
        int _seen;

        public Play(string scene, string prefsFile = null)
        {
            Host.Start(scene, prefsFile);
        }

        /// <summary>The lines printed since the last call.</summary>
        public string[] NewLines()
        {
            var lines = Host.Output.Skip(_seen).ToArray();
            _seen = Host.Output.Count;
            return lines;
        }

        public string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        public static T Find<T>(string name) where T : Component => GameHost.Find(name).GetComponent<T>();
        public int Exceptions => Engine.ExceptionCount;
    }
}
