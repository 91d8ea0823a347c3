using System.Collections.Generic;
using System.Linq;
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
            // Left disabled so the looping move state does not run when the scene loads.
            tornadoAnimator.enabled = false;

            var pool = Obj("circus_packages");
            int n = 0;
            // Lays out 24 hidden packages in 4 rows of 6. n is incremented before use, so the
            // names run from circus_package_1 to circus_package_24.
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 6; col++)
                {
                    // Columns are 2.2 apart and odd rows shift 0.6 right. For example, row 1, col
                    // 5 gives x = -5.5 + 11 + 0.6 = 6.1. Rows step down 1.6, from y 2.6 to -2.2.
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
            // This canvas is only needed to create count. It is destroyed once count has been
            // moved under the logo.
            var canvas = Canvas("LogoCanvas", 10);
            var count = UI("count", canvas.transform, 0, 0, 80, 60);
            count.gameObject.AddComponent<Text>();
            // Must run before the DestroyImmediate below, or count would be destroyed along with
            // the canvas.
            count.SetParent(logo.transform, false);
            count.localPosition = new Vector3(0.5f, -0.3f);
            // At 0.01 the 80 by 60 rect spans 0.8 by 0.6 in the logo's local units.
            count.localScale = Vector3.one * 0.01f;
            Object.DestroyImmediate(canvas.gameObject);

            // Field names are plain strings, so the compiler does not check them against the
            // controller.
            Set(controller, "_packagePool", pool);
            Set(controller, "_targetPoint", box);
            Set(controller, "_tornado", tornado);
            Set(controller, "_allObjectsToFind", panel);
        }

        /// <summary>
        /// Index order matters. It sets each item's x position and, once capitalised, the
        /// controller field names; blue gives _coverBlue.
        /// </summary>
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
            // Four cabins sit on a 1.3 radius at 0, 90, 180 and 270 degrees. As children of the
            // wheel they turn with it.
            for (int i = 0; i < 4; i++) Sprite(Obj("Cabin_" + i, cabins.transform, 1.3f * Mathf.Cos(i * Mathf.PI / 2), 1.3f * Mathf.Sin(i * Mathf.PI / 2)), "circus_cabin", 0.5f, 0.4f, "Background", 2);
            Set(controller, "_wheel", wheel.transform);
            var clown = Obj("ClownThroat", null, -7f, 3f);
            Set(controller, "_clownsThroat", Sprite(clown, "clown_throat", 1f, 1f, "Background", 2));

            var walkers = Obj("Customers");
            foreach (var name in new[] { "Elephant", "Zebra", "Lion", "Monkey", "Giraffe", "Hippo" })
            {
                var walker = Passerby(name, walkers.transform);
                // sad plays for 1.5 and then returns to walk_footOUT.
                walker.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
                    .State("walk_footOUT", 1f, loop: true).State("idle", 1f, loop: true).State("sad", 1.5f, next: "walk_footOUT")
                    .On("walking", "walk_footOUT").On("idle", "idle").On("disguise", "sad");
                // Empty Telo > Ruka_2 > stuff_ctrlr chain, with the 0.4, 0.2 offset at the Ruka_2
                // level.
                Obj("stuff_ctrlr", Obj("Ruka_2", Obj("Telo", walker).transform, 0.4f, 0.2f).transform);
            }
            Set(controller, "_customersParent", walkers.transform);
            var path = Obj("Positions");
            // Five points at x = -10, -5, 0, 5 and 10, all at y 0.8.
            for (int i = 0; i < 5; i++) Obj("Point_" + i, path.transform, -10f + 5f * i, 0.8f);
            Set(controller, "_positionsPoolParent", path.transform);

            var bar = Obj("BarCharacterPosition", null, -1f, 0.2f);
            Obj("exit_left", bar.transform, -10f, 0.8f);
            Obj("exit_right", bar.transform, 10f, 0.8f);
            Set(controller, "_barCharacterPosition", bar.transform);
            var clouds = Obj("OrderCloud", null, 1.2f, 3f);
            Sprite(clouds, "order_cloud", 2.4f, 1.6f, "Characters", 40);
            // One bool drives both states: isActive true shows the cloud, false hides it.
            Set(controller, "_cloudsAnimator", Animator(clouds, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .On("isActive", "shown", value: true).On("isActive", "hidden", value: false)));
            var ordered = Obj("FoodOrdered", clouds.transform);
            var orderedCorn = Obj("corn", ordered.transform, -0.5f, 0);
            // Every ordered item starts hidden; nothing in this builder shows one.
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
            // Covers sit 1.1 apart over the machine, at x -1.1, 0 and 1.1. Packages sit 1.1 apart
            // from x -6.6, so the middle one is at -5.5, the machine's x.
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
                // Capitalises the colour for the field name: blue gives _coverBlue and
                // _packagePopCornBluePrefab.
                Set(controller, "_cover" + char.ToUpper(c[0]) + c.Substring(1), cover.transform);
                Set(controller, "_packagePopCorn" + char.ToUpper(c[0]) + c.Substring(1) + "Prefab", package.transform);
            }

            Set(controller, "_sugarEndPosition", Obj("SugarEnd", null, 2.5f, 0.5f).transform);
            for (int i = 0; i < SugarColours.Length; i++)
            {
                var c = SugarColours[i];
                // Sugars sit at x 1.5, 2.5 and 3.5.
                var sugar = Obj("sugar_" + c, null, 1.5f + 1f * i, -3.4f);
                Sprite(sugar, "sugar_package_" + c, 0.7f, 1f, "Characters", 22);
                Box(sugar, 0.7f, 1f);
                var pour = Obj("sugar_drop", sugar.transform, 0, 0.6f);
                Sprite(pour, "sugar_drop", 0.3f, 0.6f, "Characters", 21);
                // drop lasts 0.6 and falls back to idle.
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
            // Unlike the ordered sprites, all three colours here are left active.
            var candy = Obj("CottonCandy", candyMachine.transform, 0, 0.5f);
            foreach (var c in SugarColours) Sprite(Obj("candy_" + c, candy.transform), "cotton_candy_" + c, 1.2f, 1.4f, "Characters", 26);
            var parts = Obj("SugarParts", candy.transform);
            // Ten parts spaced 0.1 apart, from x -0.5 to 0.4.
            for (int i = 0; i < 10; i++) Sprite(Obj("part_" + i, parts.transform, -0.5f + 0.1f * i, 0.2f), "sugar_part", 0.1f, 0.1f, "Characters", 27);
            Set(controller, "_candyPrefab", candy.transform);

            var tray = Obj("Tray", null, -1f, -3.3f);
            Sprite(tray, "circus_tray", 2.4f, 0.6f, "Characters", 30);
            // The collider is 1.2 tall against a 0.6 sprite, so it reaches beyond the drawn tray.
            Box(tray, 2.4f, 1.2f);
            // Slots named corn and candy, matching the groups under FoodOrdered.
            Obj("corn", tray.transform, -0.5f, 0.4f);
            Obj("candy", tray.transform, 0.5f, 0.5f);
            Set(controller, "_trayPrefab", tray.transform);
            Set(controller, "_trayOutOfScreenPosition", Obj("TrayOut", null, -1f, -7f).transform);
        }

        static readonly string[] CircusIngredients = { "sausage", "cabbage", "tomatoes", "cheese", "onion", "mushrooms" };
        static readonly string[] CircusFoods = { "hotdog", "burger" };
        static readonly string[] CircusSauces = { "ketchup", "mayonnaise", "mustard" };

        /// <summary>A hot dog or burger display: "ingridients", "buns/hotdog|burger" (by colour) and "sauce", every part hidden.</summary>
        static void FoodDisplay(Transform root, int order)
        {
            // Sorting offsets stack the parts: bun at order + 1, fillings at + 2, sauce at + 3.
            // With order 41 they land at 42 to 44, above the cloud at 40.
            var ingredients = Obj("ingridients", root);
            // Six fillings plus filling_hotdog and filling_burger, eight in all, every one hidden.
            foreach (var i in CircusIngredients.Concat(CircusFoods)) Sprite(Obj(i, ingredients.transform), "filling_" + i, 0.8f, 0.3f, "Characters", order + 2).gameObject.SetActive(false);
            var buns = Obj("buns", root);
            foreach (var f in CircusFoods)
            {
                var food = Obj(f, buns.transform);
                // Each food gets a white and a black bun, for example buns/burger/burger_black.
                foreach (var c in new[] { "white", "black" }) Sprite(Obj(f + "_" + c, food.transform), f + "_bun_" + c, 1f, 0.5f, "Characters", order + 1).gameObject.SetActive(false);
            }
            var sauce = Obj("sauce", root);
            foreach (var c in CircusSauces) Sprite(Obj(c, sauce.transform), "sauce_" + c, 0.9f, 0.2f, "Characters", order + 3).gameObject.SetActive(false);
        }

        /// <summary>Circus sorter: the customers ("Character_*"), the order cloud, the cooked food with its package, and the decorations that react to taps.</summary>
        static void CircusSorter()
        {
            Camera();
            Sprite(Obj("Circus"), "circus_sorter_background", 17.8f, 10f, "Background");
            var controller = Obj("CircusSorterController").AddComponent<CircusSorterController>();
            var start = Obj("StartPoint", null, -11f, -1f);
            var end = Obj("EndPoint", null, -3.5f, -1f);
            Set(controller, "_startPoint", start.transform);
            Set(controller, "_endPoint", end.transform);

            var characters = Obj("Characters");
            foreach (var name in new[] { "Character_Hippo_mama", "Character_Elephant", "Character_Zebra" })
            {
                // Characters start at the StartPoint position.
                var character = Obj(name, characters.transform, -11f, -1f);
                Sprite(character, name, 1.8f, 3f, "Characters", 5);
                Box(character, 1.8f, 3f);
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true).State("joy_2_foot", 1.2f, next: "idle")
                    .On("isWalking", "walk", value: true).On("isWalking", "idle", value: false).On("happy", "joy_2_foot"));
                Obj("stuff_ctrlr", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.6f, 0.2f).transform);
            }
            Set(controller, "_charactersParent", characters.transform);

            var cloud = Obj("OrderCloud", null, -1.5f, 2.5f);
            Sprite(cloud, "order_cloud", 2.6f, 1.8f, "Characters", 40);
            Set(controller, "_cloudsAnimator", Animator(cloud, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .On("isActive", "shown", value: true).On("isActive", "hidden", value: false)));
            var ordered = Obj("FoodOrdered", cloud.transform);
            FoodDisplay(ordered.transform, 41);
            Set(controller, "_foodOrdered", ordered.transform);

            var food = Obj("Food", null, 2f, -2.6f);
            Box(food, 1.4f, 1.2f);
            // At order 10 the parts take 11 to 13, so the package at 15 draws over them.
            FoodDisplay(food.transform, 10);
            Sprite(Obj("Package", food.transform, 0, -0.8f), "food_package", 1.4f, 1f, "Characters", 15);
            food.SetActive(false);
            Set(controller, "_foodReady", food.transform);
            Set(controller, "_finalPackageOffsetDummy", Obj("PackageOffset", null, 0, 0).transform);

            foreach (var (field, name, x) in new[] { ("_bushLCollider", "BushLeft", -7.5f), ("_bushRCollider", "BushRight", 7.5f), ("_ropesCollider", "Ropes", 0f) })
            {
                // Ropes sit high at y 4; both bushes sit at y -3.5.
                var deco = Obj(name, null, x, name == "Ropes" ? 4f : -3.5f);
                Sprite(deco, name, 2f, 1.5f, "Background", 3);
                Animator(deco, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("touched", 0.8f, next: "idle"));
                // The controller field receives the value returned by Box, not the object.
                Set(controller, field, Box(deco, 2f, 1.5f));
            }
        }

        /// <summary>Circus kitchen: the buns on the shelf, the plate and table points, the sauces, the ingredients and sausages, the food parts, the order grid and the step tab.</summary>
        static void CircusCooking()
        {
            Camera(5.4f);
            Sprite(Obj("Kitchen"), "circus_kitchen_background", 19f, 11f, "Background");
            var controller = Obj("CircusSorterCookingController").AddComponent<CircusSorterCookingController>();

            var shelf = Obj("BunsShelf", null, -6f, 1.5f);
            int b = 0;
            foreach (var f in CircusFoods)
                foreach (var c in new[] { "white", "black" })
                {
                    // b counts 0 to 3 across a 2 by 2 grid, with b % 2 picking the column and b /
                    // 2 the row. Hotdog white and hotdog black sit on top at y 1.2; burger white
                    // and burger black sit below at -0.4.
                    var buns = Obj("buns_" + f + "_" + c, shelf.transform, -1.2f + 1.6f * (b % 2), 1.2f - 1.6f * (b / 2));
                    b++;
                    foreach (var part in new[] { "top", "bottom" })
                    {
                        var bun = Obj("bun_" + f + "_" + c + "_" + part, buns.transform, 0, part == "top" ? 0.3f : 0);
                        var sr = Sprite(bun, f + "_bun_" + c + "_" + part, 1.3f, 0.5f, "Characters", 5);
                        Box(bun, 1.3f, 0.5f);
                        // For example _topBunHotDogWhiteSR.
                        Set(controller, "_" + part + "Bun" + (f == "hotdog" ? "HotDog" : "Burger") + char.ToUpper(c[0]) + c.Substring(1) + "SR", sr);
                    }
                }
            var plate = Obj("Plate", null, 2.3f, -2.8f);
            Sprite(plate, "plate", 2.4f, 0.5f, "Characters", 1);
            Set(controller, "_plate", plate.transform);
            foreach (var f in CircusFoods)
            {
                // Both wrappers share one position, 2.3, 0.69.
                var wrapper = Obj("dir_ink_wrapper_" + f, null, 2.3f, 0.69f);
                var top = Obj(f + "_top_point", wrapper.transform, 0, 0.9f);
                var bottom = Obj(f + "_bottom_point", wrapper.transform, 0, -0.3f);
                var name = f == "hotdog" ? "HotDog" : "Burger";
                // Field names come out as _hotDogBunTopTablePoint, _burgerBunBottomTablePoint and
                // so on.
                Set(controller, "_" + (f == "hotdog" ? "hotDog" : "burger") + "BunTopTablePoint", top.transform);
                Set(controller, "_" + (f == "hotdog" ? "hotDog" : "burger") + "BunBottomTablePoint", bottom.transform);
                var draw = Obj(f + "_sauce_draw", wrapper.transform, 0, -0.2f);
                var drawSprite = Sprite(draw, "sauce_draw", 1.4f, 0.4f, "Characters", 30);
                // The collider exists but starts disabled.
                Box(draw, 1.4f, 0.4f).enabled = false;
                draw.AddComponent<PaintingAlpha>();
                Set(controller, "_" + (f == "hotdog" ? "hotDog" : "burger") + "SauceDrawSprite", drawSprite);
            }
            for (int i = 0; i < CircusSauces.Length; i++)
            {
                var sauce = Obj("sauce_" + CircusSauces[i], null, 6f + 1f * i, 1.5f);
                Sprite(sauce, "sauce_bottle_" + CircusSauces[i], 0.8f, 1.6f, "Characters", 6);
                // The outline sits one order below the bottle so it shows around it.
                Sprite(Obj("outline", sauce.transform), "sauce_outline", 0.9f, 1.7f, "Characters", 5);
                Set(controller, "_" + CircusSauces[i] + "Collider", Box(sauce, 0.8f, 1.6f));
            }
            var ingredients = Obj("Ingredients", null, 6.5f, -1.5f);
            // Starts at 1 to skip sausage, which is built per food below. The five boxes land at x
            // -2.4 to 2.4, 1.2 apart.
            for (int i = 1; i < CircusIngredients.Length; i++)
            {
                var box = Obj(CircusIngredients[i] + "_hotdog_burger", ingredients.transform, -2.4f + 1.2f * (i - 1), 0);
                Sprite(box, CircusIngredients[i] + "_box", 1f, 0.8f, "Characters", 6);
                Box(box, 1f, 0.8f);
            }
            Set(controller, "_ingridientsParent", ingredients.transform);
            var sausages = Obj("Sausages", null, 6.5f, -3.2f);
            // 2 is CircusFoods.Length; the sausages sit at x -0.8 and 0.8.
            for (int i = 0; i < 2; i++)
            {
                var sausage = Obj("sausage_" + CircusFoods[i], sausages.transform, -0.8f + 1.6f * i, 0);
                Sprite(sausage, "sausage_" + CircusFoods[i], 1.2f, 0.4f, "Characters", 6);
                Box(sausage, 1.2f, 0.4f);
            }
            Set(controller, "_sausages", sausages.transform);
            // Parked at y -20, far below everything else in this scene.
            var parts = Obj("FoodParts", null, 0, -20f);
            // 6 ingredients times 2 foods give 12 parts, sausage_hotdog among them.
            foreach (var i in CircusIngredients)
                foreach (var f in CircusFoods)
                    Sprite(Obj(i + "_" + f, parts.transform), i + "_" + f + "_part", 1.2f, 0.3f, "Characters", 7);
            Set(controller, "_foodPartsParent", parts.transform);

            var grid = Obj("GridIngridients", null, -7.5f, -2.5f);
            var gridNames = new List<string>();
            // Names have no separators, e.g. hotdogwhitetop. 8 bun entries, 3 sauces and 7
            // fillings make 18 items, each hidden along with its mark.
            foreach (var f in CircusFoods) foreach (var c in new[] { "white", "black" }) foreach (var p in new[] { "top", "bottom" }) gridNames.Add(f + c + p);
            gridNames.AddRange(CircusSauces);
            gridNames.AddRange(new[] { "cabbage", "tomatoes", "cheese", "onion", "mushrooms", "sausagehotdog", "sausageburger" });
            foreach (var n in gridNames)
            {
                var item = Obj(n, grid.transform);
                Sprite(item, "grid_" + n, 0.5f, 0.5f, "Foreground", 10);
                var mark = Obj("Image_Mark", item.transform);
                Sprite(mark, "galochka", 0.4f, 0.4f, "Foreground", 11);
                mark.SetActive(false);
                item.SetActive(false);
            }
            Set(controller, "_gridIngridients", grid.transform);

            var canvas = Canvas("TabCanvas", 20);
            var tab = UI("Tab", canvas.transform, 1700, 540, 300, 800);
            var gridFood = UI("Grid_Food", tab, 1700, 540, 300, 800);
            gridFood.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            var itemPrefab = UI("Item_Prefab", gridFood, 1700, 900, 280, 80);
            itemPrefab.gameObject.AddComponent<Image>();
            UI("FoodIcon", itemPrefab, 1600, 900, 60, 60).gameObject.AddComponent<Image>();
            UI("Text", itemPrefab, 1740, 900, 180, 60).gameObject.AddComponent<Text>();
            UI("Image_Outline", gridFood, 1700, 900, 290, 90).gameObject.AddComponent<Image>();
            Set(controller, "_tabTransform", tab);
            // Only fields typed exactly Sprite with a name ending in Sprite are filled, and any
            // such field set above is overwritten here. Trim('_') strips underscores at both ends,
            // so _foodSprite asks Blank for foodSprite.
            foreach (var field in typeof(CircusSorterCookingController).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (field.FieldType == typeof(UnityEngine.Sprite) && field.Name.EndsWith("Sprite"))
                    field.SetValue(controller, Blank(field.Name.Trim('_')));
        }
    }
}
