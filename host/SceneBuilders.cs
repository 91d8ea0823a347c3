using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>Builds each scene's objects by name, as the Unity scenes held them; answers false for a scene with no builder yet.</summary>
    public static partial class SceneBuilders
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>
        {
            { "MainMenu", MainMenu },
        };

        public static bool Build(string scene)
        {
            if (!_builders.TryGetValue(scene, out var build)) return false;
            build();
            return true;
        }

        /// <summary>Main menu: the age buttons 2+ and 5+, the jukebox button, and the tab animal that reacts to a tap.</summary>
        static void MainMenu()
        {
            Camera();
            var canvas = Canvas().transform;
            var twoPlus = Button("Button2Plus", canvas, 660, 420, 360, 360);
            var fivePlus = Button("Button5Plus", canvas, 1260, 420, 360, 360);
            var jukebox = Button("ButtonJukebox", canvas, 1760, 920, 220, 220);

            var tab = Obj("Tab", null, 0, 2.8f);
            Sprite(tab, "tab", 3f, 1.5f);
            Box(tab, 3f, 1.5f);
            var tabAnimator = Animator(tab, new RuntimeAnimatorController()
                .State("idle", 2f, loop: true)
                .State("tap", 1f, next: "idle"));

            var controller = Obj("MainMenuSceneController").AddComponent<MainMenuSceneController>();
            Set(controller, "_twoPlusButton", twoPlus);
            Set(controller, "_fivePlusButton", fivePlus);
            Set(controller, "_jukeboxButton", jukebox);
            Set(controller, "_tabAnimator", tabAnimator);
        }
    }
}
