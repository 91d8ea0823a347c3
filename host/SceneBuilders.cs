/*
 * Maps scene names to builder methods and runs the matching one. After a successful build it adds
 * the back-button canvas, once, and the button then persists across scenes. The non-forest
 * builders here create the main menu, the level-selection wheel and the jukebox scene. Each
 * builder creates its objects by name and passes sprites, buttons and components to its scene
 * controller through Set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>Builds each scene's objects by name, as the Unity scenes held them; answers false for a scene with no builder yet.</summary>
    public static partial class SceneBuilders
    {
        /// <summary>
        /// The keys must match scene names exactly, because the lookup uses the dictionary's
        /// default case-sensitive string comparison.
        /// </summary>
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>
        {
            { "MainMenu", MainMenu },
            { "LevelSelection", LevelSelection },
            { "Jukebox", Jukebox },
            { "BeachFind", BeachFind },
            { "BeachFeeding", BeachFeeding },
            { "BeachSorter", BeachSorter },
            { "FairFind", FairFind },
            { "FairFeeding", FairFeeding },
            { "FairSorter", FairSorter },
            { "FairCooking", FairCooking },
            { "CircusFind", CircusFind },
            { "CircusFeeding", CircusFeeding },
            { "CircusSorter", CircusSorter },
            { "CircusCooking", CircusCooking },
            { "ForestFeeding", ForestFeeding },
            { "ForestSorter", ForestSorter },
            { "ForestFind", ForestFind },
            { "CafeFind", CafeFind },
            { "CafeFeeding", CafeFeeding },
            { "CafeSorter", CafeSorter },
            { "CafeCooking", CafeCooking },
        };

        public static bool Build(string scene)
        {
            // An unknown scene returns false before anything is built, so Persistent is not
            // called.
            if (!_builders.TryGetValue(scene, out var build)) return false;
            build();
            // Persistent runs after the scene's own objects exist, on every successful build.
            Persistent();
            return true;
        }

        /// <summary>The persistent canvas of the back button, as the game's first scene held it; it keeps itself across scenes.</summary>
        static void Persistent()
        {
            // If a BackButtonController instance already exists, no second canvas is made. The
            // canvas is created only on the first build that finds none.
            if (BackButtonController.Instance) return;
            // Sorting order 100 puts this canvas above the scene canvases built with 10.
            var canvas = Canvas("BackButtonCanvas", 100);
            var button = Button("BackButton", canvas.transform, 1835, 955, 150, 150);
            var back = canvas.gameObject.AddComponent<BackButtonController>();
            Set(back, "_backButton", button);
            Set(back, "_homeSprite", Blank("home"));
            Set(back, "_backSprite", Blank("back"));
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
            // The tap state plays once and returns to idle.
            var tabAnimator = Animator(tab, new RuntimeAnimatorController()
                .State("idle", 2f, loop: true)
                .State("tap", 1f, next: "idle"));

            // The three audio toggles sit along the bottom at x 80, 200 and 320. Each gets an
            // Image with a blank sprite and its toggle type.
            foreach (var (name, type, x) in new[] { ("MusicToggle", AudioToggle.Toggles.Music, 80f), ("SoundsToggle", AudioToggle.Toggles.Sounds, 200f), ("VibroToggle", AudioToggle.Toggles.Vibro, 320f) })
            {
                var toggle = UI(name, canvas, x, 80, 100, 100);
                toggle.gameObject.AddComponent<UnityEngine.UI.Image>().sprite = Blank(name);
                toggle.gameObject.AddComponent<AudioToggle>().ToggleType = type;
            }

            var controller = Obj("MainMenuSceneController").AddComponent<MainMenuSceneController>();
            Set(controller, "_twoPlusButton", twoPlus);
            Set(controller, "_fivePlusButton", fivePlus);
            Set(controller, "_jukeboxButton", jukebox);
            Set(controller, "_tabAnimator", tabAnimator);
        }

        /// <summary>
        /// The order sets each cabin's place on the wheel: index 0 at the top, then every 72
        /// degrees counterclockwise.
        /// </summary>
        static readonly string[] Locations = { "cafe", "forest", "fair", "beach", "circus" };

        /// <summary>The ferris wheel: five cabins on "Cabins", each with its logos, locker and three stars; the ball and the jukebox.</summary>
        static void LevelSelection()
        {
            Camera();
            var wheel = Obj("Wheel", null, 0, 0.6f);
            Sprite(wheel, "wheel", 7f, 7f, "Background");
            var cabins = Obj("Cabins", wheel.transform);
            var controller = Obj("LevelSelectionController").AddComponent<LevelSelectionController>();
            Set(controller, "_wheel", wheel.transform);
            for (int i = 0; i < Locations.Length; i++)
            {
                // For i = 0 the angle is pi/2, so cafe sits at (0, 3.3). For i = 1 it is pi/2 +
                // 2pi/5, so forest sits near (-3.14, 1.02).
                var angle = Mathf.PI / 2 + i * 2 * Mathf.PI / Locations.Length;
                // The cabin name capitalises the first letter, so "cafe" gives "Cafe".
                var cabin = Obj(char.ToUpper(Locations[i][0]) + Locations[i].Substring(1), cabins.transform, 3.3f * Mathf.Cos(angle), 3.3f * Mathf.Sin(angle));
                Sprite(cabin, Locations[i] + "_cabin", 2f, 1.6f);
                var logo = Obj("Logo", cabin.transform, 0, 0.3f);
                Sprite(Obj("Logo_wb", logo.transform), Locations[i] + "_logo_wb", 1.2f, 0.6f, order: 1);
                Sprite(Obj("Logo_color", logo.transform), Locations[i] + "_logo_color", 1.2f, 0.6f, order: 1);
                Sprite(Obj("Locker", cabin.transform, 0, 0.3f), "locker", 0.5f, 0.6f, order: 2);
                var stars = Obj("Stars", cabin.transform, 0, -0.5f);
                foreach (var (star, x) in new[] { ("FeedingStar", -0.6f), ("FinderStar", 0f), ("SorterStar", 0.6f) })
                {
                    var go = Obj(star, stars.transform, x, 0);
                    // The star sprite is passed as null here. The active and inactive sprites are
                    // created separately below and given to the controller.
                    Sprite(go, null, 0.5f, 0.5f, order: 3);
                    go.AddComponent<CircleCollider2D>().radius = 0.25f;
                }
                Set(controller, "_" + Locations[i] + "Level", cabin.transform);
                // Six sprites per location are set under names like "_cafeFeedingActive" and
                // "_cafeFeedingUnactive".
                foreach (var game in new[] { "Feeding", "Finder", "Sorter" })
                    foreach (var state in new[] { "Active", "Unactive" })
                        Set(controller, "_" + Locations[i] + game + state, Blank(Locations[i] + game + state, 0.5f, 0.5f));
            }

            var ball = Obj("Ball", null, -6.8f, -3.6f);
            Sprite(ball, "ball", 1f, 1f, order: 5);
            ball.AddComponent<CircleCollider2D>().radius = 0.5f;
            Animator(ball, new RuntimeAnimatorController().State("Idle", 1f, loop: true).State("Beach_Ball_Jump", 1f, next: "Idle"));

            var jukebox = Obj("Jukebox", null, 6.9f, -3.2f);
            Sprite(jukebox, "jukebox", 1.6f, 2.4f, order: 5);
            Box(jukebox, 1.6f, 2.4f);
        }

        /// <summary>The jukebox: its body (collider "Jukebox") with the two lights, the song scroll in its window, and the bouncing decorations.</summary>
        static void Jukebox()
        {
            // Beach_Ball_Jump plays once and returns to Idle.
            Camera(7.84f, 0, 0.98f);
            var body = Obj("Jukebox", null, 0, -1f);
            Sprite(body, "jukebox", 6f, 9f);
            Box(body, 6f, 9f);
            // Both lights share one position. LightingOn is drawn at order 2 over LightingOut at
            // 1.
            var lightingOut = Sprite(Obj("LightingOut", body.transform, 0, 4.6f), "jukebox_lighting_out", 5f, 1.5f, order: 1);
            var lightingOn = Sprite(Obj("LightingOn", body.transform, 0, 4.6f), "jukebox_lighting_on", 5f, 1.5f, order: 2);

            var scrollObject = Obj("Scroll", null, 0, 1.5f);
            Sprite(scrollObject, "scroll_window", 1.6f, 2.6f, order: 5);
            Box(scrollObject, 1.6f, 2.6f);
            Obj("ChildContainer", scrollObject.transform);
            // Element is a child of Scroll and is passed as the scroll's element prefab.
            // ChildContainer is left empty.
            var element = Obj("Element", scrollObject.transform);
            Sprite(element, "song_frame", 1.2f, 1.1f, order: 6);
            Sprite(Obj("Cover", element.transform), "song_cover", 1f, 0.9f, order: 7);
            var scroll = scrollObject.AddComponent<JukeboxScroll>();
            var covers = new List<UnityEngine.Sprite>();
            // Ten cover sprites, song_cover_1 to song_cover_10, plus a separate locked sprite.
            for (int i = 1; i <= 10; i++) covers.Add(Blank("song_cover_" + i, 1f, 0.9f));
            Set(scroll, "_sprites", covers);
            Set(scroll, "_lockedSprite", Blank("song_locked", 1f, 0.9f));
            Set(scroll, "_elementPrefab", element.transform);

            var controller = Obj("JukeboxController").AddComponent<JukeboxController>();
            Set(controller, "_scroll", scroll);
            Set(controller, "_jukeboxLightingOut", lightingOut);
            Set(controller, "_jukeboxLightingOn", lightingOn);
            // Each tuple holds the controller field, the object name, the position, and whether to
            // add the tree with petals. Only the two flowers get it.
            foreach (var (field, name, x, y, flower) in new[] { ("_pictureEffect", "Picture", -8f, 4f, false), ("_signboardEffect", "Signboard", 0f, 6.5f, false), ("_leftFlowerEffect", "LeftFlower", -8f, -4f, true), ("_rightFlowerEffect", "RightFlower", 8f, -4f, true) })
            {
                var decoration = Obj(name, null, x, y);
                Sprite(decoration, name, 2.5f, 2.5f, order: 3);
                Box(decoration, 2.5f, 2.5f);
                // bounce plays once and returns to idle.
                Animator(decoration, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("bounce", 0.6f, next: "idle"));
                if (flower)
                {
                    var tree = Obj("Image_Tree", decoration.transform, 0, 1f);
                    Obj("Petals", tree.transform).AddComponent<ParticleSystem>();
                }
                // The EffectHandler is added to each decoration and set on the controller under
                // that tuple's field.
                Set(controller, field, decoration.AddComponent<EffectHandler>());
            }
        }
    }
}
