using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>Circus find: the tornado, the pool of hidden packages ("circus_package_N"), the box with its lid, and the counter.</summary>
        static void CircusFind()
        {
            Camera();
            Sprite(Obj("Circus"), "circus_background", 17.8f, 10f, "Background");
            var controller = Obj("CircusFindController").AddComponent<CircusFindController>();

            var tornado = Obj("Tornado", null, 0, 0);
            Sprite(tornado, "tornado", 3f, 6f, order: 50);
            var tornadoAnimator = Animator(tornado, new RuntimeAnimatorController().State("tornado_move", 2f, loop: true));
            tornadoAnimator.enabled = false;

            var pool = Obj("circus_packages");
            int n = 0;
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 6; col++)
                {
                    var package = Obj("circus_package_" + (++n), pool.transform, -5.5f + col * 2.2f + (row % 2) * 0.6f, 2.6f - row * 1.6f);
                    Sprite(package, "circus_package", 0.6f, 0.6f, order: 5);
                    package.AddComponent<CircleCollider2D>().radius = 0.3f;
                    package.SetActive(false);
                }

            var box = Obj("Box", null, -4.3f, -7f);
            Sprite(box, "package_box", 2f, 1.4f, order: 20);
            Sprite(Obj("box_back", box.transform), "package_box_back", 2f, 1.4f, order: 4);
            Sprite(Obj("box_front", box.transform), "package_box_front", 2f, 0.8f, order: 30);
            Sprite(Obj("lid", box.transform, 0, 1.37f), "package_box_lid", 2f, 0.3f, order: 31);

            var panel = Obj("AllObjectsToFind", null, 7f, 5.4f);
            Sprite(panel, "objects_panel", 2f, 1.2f, order: 40);
            var logo = Obj("circus_package_logo", panel.transform);
            Sprite(logo, "circus_package_logo", 0.8f, 0.8f, order: 41);
            var canvas = Canvas("LogoCanvas", 10);
            var count = UI("count", canvas.transform, 0, 0, 80, 60);
            count.gameObject.AddComponent<Text>();
            count.SetParent(logo.transform, false);
            count.localPosition = new Vector3(0.5f, -0.3f);
            count.localScale = Vector3.one * 0.01f;
            Object.DestroyImmediate(canvas.gameObject);

            Set(controller, "_packagePool", pool);
            Set(controller, "_targetPoint", box);
            Set(controller, "_tornado", tornado);
            Set(controller, "_allObjectsToFind", panel);
        }

        static readonly string[] PopcornColours = { "blue", "green", "pink" };
        static readonly string[] SugarColours = { "blue", "pink", "yellow" };

        /// <summary>Circus feeding: the strolling customers, the bar spot with the order cloud, the popcorn machine and packages, the sugars, the candy machine, the tray and the wheel.</summary>
        static void CircusFeeding()
        {
            Camera();
            Sprite(Obj("Circus"), "circus_feeding_background", 17.8f, 10f, "Background");
            var controller = Obj("CircusFeedingController").AddComponent<CircusFeedingController>();

            var wheel = Obj("Wheel", null, 6f, 2.5f);
            Sprite(wheel, "circus_wheel", 3f, 3f, "Background", 1);
            var cabins = Obj("Cabins", wheel.transform);
            for (int i = 0; i < 4; i++) Sprite(Obj("Cabin_" + i, cabins.transform, 1.3f * Mathf.Cos(i * Mathf.PI / 2), 1.3f * Mathf.Sin(i * Mathf.PI / 2)), "circus_cabin", 0.5f, 0.4f, "Background", 2);
            Set(controller, "_wheel", wheel.transform);
            var clown = Obj("ClownThroat", null, -7f, 3f);
            Set(controller, "_clownsThroat", Sprite(clown, "clown_throat", 1f, 1f, "Background", 2));

            var walkers = Obj("Customers");
            foreach (var name in new[] { "Elephant", "Zebra", "Lion", "Monkey", "Giraffe", "Hippo" })
            {
                var walker = Passerby(name, walkers.transform);
                walker.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
                    .State("walk_footOUT", 1f, loop: true).State("idle", 1f, loop: true).State("sad", 1.5f, next: "walk_footOUT")
                    .On("walking", "walk_footOUT").On("idle", "idle").On("disguise", "sad");
                Obj("stuff_ctrlr", Obj("Ruka_2", Obj("Telo", walker).transform, 0.4f, 0.2f).transform);
            }
            Set(controller, "_customersParent", walkers.transform);
            var path = Obj("Positions");
            for (int i = 0; i < 5; i++) Obj("Point_" + i, path.transform, -10f + 5f * i, 0.8f);
            Set(controller, "_positionsPoolParent", path.transform);

            var bar = Obj("BarCharacterPosition", null, -1f, 0.2f);
            Obj("exit_left", bar.transform, -10f, 0.8f);
            Obj("exit_right", bar.transform, 10f, 0.8f);
            Set(controller, "_barCharacterPosition", bar.transform);
            var clouds = Obj("OrderCloud", null, 1.2f, 3f);
            Sprite(clouds, "order_cloud", 2.4f, 1.6f, "Characters", 40);
            Set(controller, "_cloudsAnimator", Animator(clouds, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .On("isActive", "shown", value: true).On("isActive", "hidden", value: false)));
            var ordered = Obj("FoodOrdered", clouds.transform);
            var orderedCorn = Obj("corn", ordered.transform, -0.5f, 0);
            foreach (var c in PopcornColours) Sprite(Obj("corn_" + c, orderedCorn.transform), "popcorn_" + c, 0.6f, 0.8f, "Characters", 41).gameObject.SetActive(false);
            var orderedCandy = Obj("candy", ordered.transform, 0.5f, 0);
            foreach (var c in SugarColours) Sprite(Obj("candy_" + c, orderedCandy.transform), "cotton_candy_" + c, 0.6f, 0.8f, "Characters", 41).gameObject.SetActive(false);
            Set(controller, "_foodOrdered", ordered.transform);
            var patience = Obj("Patience", null, -1f, 2.6f);
            Sprite(Obj("frame", patience.transform), "patience_frame", 2f, 0.3f, "Characters", 42);
            var bar_ = Obj("bar", patience.transform);
            Sprite(bar_, "patience_bar", 2f, 0.25f, "Characters", 43);
            Set(controller, "_patienceBar", bar_.transform);
            Set(controller, "_tableCoinsPosition", Obj("TableCoins", null, -1f, -1.6f).transform);

            var machine = Obj("PopcornMachine", null, -5.5f, -1.5f);
            Sprite(machine, "popcorn_machine", 3.4f, 2.6f, "Characters", 20);
            Set(controller, "_coverStartPosition", Obj("cover_start", machine.transform, 0, 1.5f).transform);
            Set(controller, "_coverEndPosition", Obj("cover_end", machine.transform, 0, 2.3f).transform);
            Set(controller, "_packageStartPosition", Obj("package_start", null, -9.5f, -3.4f).transform);
            var packages = Obj("PopcornPackages", null, 0, 0);
            for (int i = 0; i < PopcornColours.Length; i++)
            {
                var c = PopcornColours[i];
                var cover = Obj("cover_" + c, machine.transform, -1.1f + 1.1f * i, 1.5f);
                Sprite(cover, "popcorn_cover_" + c, 1f, 0.3f, "Characters", 24);
                var package = Obj("popcorn_package_" + c, packages.transform, -6.6f + 1.1f * i, -3.4f);
                Sprite(package, "popcorn_package_" + c, 0.8f, 1.1f, "Characters", 22);
                Box(package, 0.8f, 1.1f);
                Animator(package, new RuntimeAnimatorController().State("idle", 1f, loop: true));
                Obj("corn_drop", package.transform, 0, 1f).AddComponent<ParticleSystem>();
                Sprite(Obj("PopCorn_Parts", package.transform, 0, -0.6f), "popcorn_parts_" + c, 0.7f, 0.5f, "Characters", 23);
                Set(controller, "_cover" + char.ToUpper(c[0]) + c.Substring(1), cover.transform);
                Set(controller, "_packagePopCorn" + char.ToUpper(c[0]) + c.Substring(1) + "Prefab", package.transform);
            }

            Set(controller, "_sugarEndPosition", Obj("SugarEnd", null, 2.5f, 0.5f).transform);
            for (int i = 0; i < SugarColours.Length; i++)
            {
                var c = SugarColours[i];
                var sugar = Obj("sugar_" + c, null, 1.5f + 1f * i, -3.4f);
                Sprite(sugar, "sugar_package_" + c, 0.7f, 1f, "Characters", 22);
                Box(sugar, 0.7f, 1f);
                var pour = Obj("sugar_drop", sugar.transform, 0, 0.6f);
                Sprite(pour, "sugar_drop", 0.3f, 0.6f, "Characters", 21);
                Animator(pour, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("drop", 0.6f, next: "idle"));
                pour.AddComponent<ParticleSystem>();
                Set(controller, "_packageSugar" + char.ToUpper(c[0]) + c.Substring(1) + "Prefab", sugar.transform);
            }

            var candyMachine = Obj("CandyMachine", null, 3.5f, -1.3f);
            Sprite(candyMachine, "candy_machine", 2.4f, 1.8f, "Characters", 20);
            var dummy = Obj("CottonCandyDummy", candyMachine.transform, 0, 0.5f);
            Set(controller, "_cottonCandyDummy", Sprite(dummy, "cotton_candy_dummy", 1.2f, 1.2f, "Characters", 25));
            dummy.AddComponent<CircleCollider2D>().radius = 0.7f;
            Set(controller, "_wandStartPos", Obj("WandStart", candyMachine.transform, 0, 0.5f).transform);
            var candy = Obj("CottonCandy", candyMachine.transform, 0, 0.5f);
            foreach (var c in SugarColours) Sprite(Obj("candy_" + c, candy.transform), "cotton_candy_" + c, 1.2f, 1.4f, "Characters", 26);
            var parts = Obj("SugarParts", candy.transform);
            for (int i = 0; i < 10; i++) Sprite(Obj("part_" + i, parts.transform, -0.5f + 0.1f * i, 0.2f), "sugar_part", 0.1f, 0.1f, "Characters", 27);
            Set(controller, "_candyPrefab", candy.transform);

            var tray = Obj("Tray", null, -1f, -3.3f);
            Sprite(tray, "circus_tray", 2.4f, 0.6f, "Characters", 30);
            Box(tray, 2.4f, 1.2f);
            Obj("corn", tray.transform, -0.5f, 0.4f);
            Obj("candy", tray.transform, 0.5f, 0.5f);
            Set(controller, "_trayPrefab", tray.transform);
            Set(controller, "_trayOutOfScreenPosition", Obj("TrayOut", null, -1f, -7f).transform);
        }
    }
}
