/*
 * Builds three forest scenes in code: feeding, sorter and find. Each one creates a named object
 * tree of sprites, colliders and animators, and hands the parts to that scene's controller through
 * Set under the field names given here. Most repeated pieces are made inactive, transparent or
 * scaled to zero, so that the controllers can reveal them later. ForestFind calls ForestPartObject
 * once per segment. Each call appends that segment's berries and mushroom spots to one shared
 * list, which the controller receives at the end. The Barbecue helper is shared by the sorter's
 * help sticker and by each sorter customer's order cloud.
 */
using System.Collections.Generic;
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>
        /// Food names in the order the customer's cloud lists its food icons. Each name becomes
        /// both an icon object name and, with "_icon", its sprite name.
        /// </summary>
        static readonly string[] ForestFoods = { "meatburger", "greenburger", "panini", "sausageburger" };
        /// <summary>
        /// Juice names that drive the thermos loop. Index j sets each thermos's x position, so
        /// their order is their order on the counter, left to right.
        /// </summary>
        static readonly string[] ForestJuices = { "apple", "kiwi", "orange" };

        /// <summary>Forest feeding: the counter (baskets, thermoses, trays) that drops in, the rugs and start points, and the customers with their clouds.</summary>
        static void ForestFeeding()
        {
            Camera();
            Sprite(Obj("Forest"), "forest_feeding_background", 40f, 10f, "Background");
            var controller = Obj("ForestController").AddComponent<ForestController>();

            // The counter sits at y 8. Baskets, thermoses and the tray pool are its children, so
            // all of them move with it.
            var counter = Obj("FoodAsortment", null, 0, 8f);
            Sprite(counter, "food_counter", 16f, 2.2f, "Characters", 100);
            // The tray pool's own box is the one left enabled. Its three trays are built inactive
            // under it.
            var trays = Obj("tray_pool", counter.transform, 0, -0.4f);
            Box(trays, 2.6f, 1f);
            for (int t = 1; t <= 3; t++)
            {
                var tray = Obj("tray_" + t, trays.transform);
                Sprite(tray, "forest_tray", 2.6f, 0.7f, "Characters", 105);
                Box(tray, 2.6f, 0.9f).enabled = false; // a press on the counter's tray is the tray_pool's; the controller only ever disables a tray's box
                // The glow is drawn at order 104, one step behind the tray at 105, and slightly
                // larger, so it shows as an outline once it is activated.
                var light = Obj("tray_illumination", tray.transform);
                Sprite(light, "tray_illumination", 2.8f, 0.9f, "Characters", 104);
                light.SetActive(false);
                var places = Obj("order_places", tray.transform);
                // Each tray has two place points at x -0.6 and 0.6, one per item it carries.
                Obj("traypoint_1", places.transform, -0.6f, 0.2f);
                Obj("traypoint_2", places.transform, 0.6f, 0.2f);
                tray.SetActive(false);
            }
            // Each tuple holds a basket name, two (collider name, food name) pairs and an x
            // position. For example, the meat_green_basket at x -6 gets a MeatBurger collider and
            // a food_meatburger_pool.
            foreach (var (basketName, foods, x) in new[] { ("meat_green_basket", new[] { ("MeatBurger", "meatburger"), ("GreenBurger", "greenburger") }, -6f), ("panini_sausage_basket", new[] { ("Panini", "panini"), ("SausageBurger", "sausageburger") }, -3.2f) })
            {
                var basket = Obj(basketName, counter.transform, x, 0);
                Sprite(basket, basketName, 2.4f, 1.4f, "Characters", 101);
                for (int i = 0; i < 2; i++)
                {
                    var (tap, food) = foods[i];
                    // The two slots in a basket sit at x -0.6 and 0.6 (i = 0, 1). The pool, the
                    // cap and the collider of a slot all share that x.
                    var bx = -0.6f + 1.2f * i;
                    var pool = Obj("food_" + food + "_pool", basket.transform, bx, 0);
                    // Three hidden copies of the food are made per pool, all with the same name
                    // "food_" plus the food.
                    for (int k = 0; k < 3; k++) { var item = Obj("food_" + food, pool.transform); Sprite(item, "food_" + food, 0.8f, 0.6f, "Characters", 103); item.SetActive(false); }
                    // The cap is drawn at order 106, above the food items at 103, and sits 0.5
                    // above its slot.
                    Sprite(Obj(tap + "cap", basket.transform, bx, 0.5f), "basket_cap", 1.1f, 0.3f, "Characters", 106);
                    // The pressable collider is named by the tap string, for example
                    // "GreenBurger", not by the food. It sits on the same spot as its pool.
                    var collider = Obj(tap, basket.transform, bx, 0);
                    Box(collider, 1.1f, 1.2f);
                }
            }
            for (int j = 0; j < ForestJuices.Length; j++)
            {
                var juice = ForestJuices[j];
                // Thermoses stand at x 3.5, 5.1 and 6.7 for apple, kiwi and orange. They sit to
                // the right of the baskets at -6 and -3.2.
                var thermos = Obj(juice + "_thermos", counter.transform, 3.5f + 1.6f * j, 0);
                Sprite(thermos, juice + "_thermos", 1.2f, 1.8f, "Characters", 101);
                Box(thermos, 1.2f, 1.8f);
                var fall = Obj("fall_of_juice", thermos.transform, 0, -0.4f);
                Sprite(fall, "fall_of_juice_" + juice, 0.2f, 0.6f, "Characters", 102);
                fall.SetActive(false);
                // The glass is placed 0.8 below the thermos. It shares that offset with the juice
                // pool made just below it.
                Sprite(Obj("juice_in_glass", Obj("glass", thermos.transform, 0, -0.8f).transform), "juice_in_glass", 0.4f, 0.5f, "Characters", 103);
                Obj("thermos_button", thermos.transform, 0, 0.6f);
                var pool = Obj(juice + "_juice_pool", thermos.transform, 0, -0.8f);
                // Like the food pools, each juice pool holds three hidden glasses named juice plus
                // "_juice".
                for (int k = 0; k < 3; k++) { var glass = Obj(juice + "_juice", pool.transform); Sprite(glass, juice + "_juice", 0.4f, 0.6f, "Characters", 103); glass.SetActive(false); }
            }
            Set(controller, "_foodAsortment", counter.transform);

            var starts = Obj("StartPoints");
            var rugs = Obj("SittingPoints");
            for (int i = 0; i < 3; i++)
            {
                // The start points alternate sides: i = 0 and 2 go to x -12, and i = 1 goes to x
                // 12.
                Obj("start_" + i, starts.transform, i % 2 == 0 ? -12f : 12f, -2f);
                // The rugs stand at x -4, 0 and 4, drawn on the Background layer at order 2.
                Sprite(Obj("rug_" + i, rugs.transform, -4f + 4f * i, -2.2f), "rug", 2f, 0.6f, "Background", 2);
            }
            Set(controller, "_startPointsPool", starts);
            Set(controller, "_sittinPointsPool", rugs);

            var customers = new List<ForestFeedingCustomer>();
            var all = Obj("Customers");
            // The four customers are all placed at (-12, -2), the same spot as start_0, before the
            // controller moves them.
            foreach (var name in new[] { "Bear", "Fox", "Hedgehog", "Rabbit" })
            {
                var customer = Obj(name, all.transform, -12f, -2f);
                // Each customer root is tagged "customer" and gets the large box. The animator and
                // the behaviour script go on the child "character".
                customer.tag = "customer";
                Box(customer, 1.6f, 2.6f);
                var character = Obj("character", customer.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                // Walking and sitting states loop. The joy and sad reactions chain to idle_sit,
                // and each On pairs a trigger name with the state it starts.
                Animator(character, new RuntimeAnimatorController()
                    .State("walk_foot", 1f, loop: true).State("walk_talk_foot", 1f, loop: true).State("idle_sit", 2f, loop: true)
                    .State("forest_eating", 2f).State("forest_drinkin", 2f) // held at their end until the controller sets idle_sit
                    .State("sit_on_chair_joy", 1.5f, next: "idle_sit").State("sit_on_chair_sad", 1.5f, next: "idle_sit")
                    .On("Char_sit", "idle_sit").On("idle_sit", "idle_sit").On("eat_food", "forest_eating").On("drink_juice", "forest_drinkin")
                    .On("char_joy", "sit_on_chair_joy").On("Char_sad_on_chair", "sit_on_chair_sad").On("Char_walk_out", "walk_foot"));
                // The hand is nested as Telo/Ruka_2 under the character. The hand and dishes
                // sprites are drawn at orders 12 and 13, above the body at 10.
                var hand = Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.5f, 0.3f);
                Sprite(Obj("a_0013", hand.transform), "hand", 0.3f, 0.3f, "Characters", 12);
                Sprite(Obj("dishes_11", hand.transform), "dishes", 0.3f, 0.3f, "Characters", 13);
                var helper = Obj("helper_cloud", customer.transform, 1.4f, 2.2f);
                var cloud = Obj("cloud_wish_char", Obj("switcher", helper.transform).transform);
                // The wish cloud's own animator has a looping shown state and a hidden state,
                // which the cloud_wish_hide trigger starts.
                Animator(cloud, new RuntimeAnimatorController().State("shown", 1f, loop: true).State("hidden", 1f, loop: true).On("cloud_wish_hide", "hidden"));
                var cloudBase = Obj("cloud_base", cloud.transform);
                Sprite(cloudBase, "cloud_wish", 1.8f, 1.2f, "Characters", 30);
                var staff = Obj("staff_\u0441ontainer", cloudBase.transform);
                // The food icons come from ForestFoods at x -0.4 and the juice icons at x 0.4.
                // Every icon starts inactive.
                foreach (var (containerName, icons, cx) in new[] { ("food_container", ForestFoods, -0.4f), ("drink_container", new[] { "apple_juice", "kiwi_juice", "orange_juice" }, 0.4f) })
                {
                    var container = Obj(containerName, staff.transform, cx, 0);
                    foreach (var icon in icons)
                    {
                        var i = Obj(icon, container.transform);
                        Sprite(i, icon + "_icon", 0.5f, 0.5f, "Characters", 31);
                        var marks = Obj("marks", i.transform);
                        foreach (var mark in new[] { "success_mark", "fail_mark" })
                            Sprite(Obj(mark, marks.transform), mark, 0.3f, 0.3f, "Characters", 32).transform.localScale = Vector3.zero;
                        i.SetActive(false);
                    }
                }
                var patience = Obj("patience_bar", customer.transform, 0, 1.6f);
                // The patience bar is hidden by zero scale, so its progress sprite stays active
                // beneath it.
                patience.transform.localScale = Vector3.zero;
                Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.3f, "Characters", 33);
                // tray_place is an empty point 0.9 to the right of the customer, at y -0.4.
                Obj("tray_place", customer.transform, 0.9f, -0.4f);
                // The script is added to the character child, not to the customer root, and the
                // same controller is set on each copy.
                var script = character.AddComponent<ForestFeedingCustomer>();
                Set(script, "_forestFeedingController", controller);
                customers.Add(script);
            }
            // The list holds the four customer scripts in the order Bear, Fox, Hedgehog, Rabbit.
            Set(controller, "_customerPool", customers);
        }

        /// <summary>
        /// Each piece string starts with a digit and then the ingredient name. The sorter strips
        /// the digit for object and sprite names and uses it to scale a piece's width.
        /// </summary>
        static readonly string[][] BarbecueGroups =
        {
            new[] { "1meat", "2sausage" },
            new[] { "1tomato", "1pepper" },
            new[] { "1mushroom", "1onion" },
        };
        static readonly string[] Sauces = { "ketchup", "mustard", "mayo" };

        /// <summary>A barbecue order display: "skewer", "sauces", then the ingredient groups, every piece hidden.</summary>
        static void Barbecue(Transform parent, int order)
        {
            var barbecue = Obj("Barbecue", parent);
            var skewer = Obj("skewer", barbecue.transform);
            // The skewer is present but fully transparent (alpha 0), not inactive.
            Sprite(skewer, "skewer", 1.6f, 0.15f, "Characters", order).color = new Color(1, 1, 1, 0);
            var sauces = Obj("sauces", barbecue.transform);
            foreach (var sauce in Sauces) Sprite(Obj(sauce, sauces.transform), "sauce_" + sauce, 1.2f, 0.1f, "Characters", order + 2).gameObject.SetActive(false);
            for (int g = 0; g < BarbecueGroups.Length; g++)
            {
                // The three groups are spaced at x -0.4, 0 and 0.4.
                var group = Obj("group_" + g, barbecue.transform, -0.4f + 0.4f * g, 0);
                foreach (var piece in BarbecueGroups[g]) Sprite(Obj(piece, group.transform), "piece_" + piece, 0.35f, 0.35f, "Characters", order + 1).gameObject.SetActive(false);
            }
        }

        /// <summary>Forest sorter: the barbecue grill (ingredients, sauces, skewers, cap), the help sticker, the walk points and the customers.</summary>
        static void ForestSorter()
        {
            Camera();
            Sprite(Obj("Forest"), "forest_sorter_background", 17.8f, 10f, "Background");
            var controller = Obj("ForestSorterController").AddComponent<ForestSorterController>();

            var points = Obj("Points");
            // Start_point and After_service_point share the position (-11, -1.2), which is also
            // where customers are placed.
            Obj("Start_point", points.transform, -11f, -1.2f);
            Obj("Final_point", points.transform, -5.5f, -1.2f);
            Obj("After_service_point", points.transform, -11f, -1.2f);
            Set(controller, "_points", points.transform);
            var cooking = Obj("CookingPoints");
            Obj("select_ingredient_point", cooking.transform, -1.38f, -2.2f);
            Obj("grillpoint", cooking.transform, 2.5f, -0.4f);
            Set(controller, "_coockingpoints", cooking.transform);
            // GrillHelperPoint has no parent. It sits 0.5 above world origin at x 2.5, over the
            // grill.
            Set(controller, "_grillHelperPoint", Obj("GrillHelperPoint", null, 2.5f, 0.5f).transform);

            var grill = Obj("Grill", null, 2.5f, -1f);
            Sprite(grill, "grill", 3f, 2f, "Characters", 100);
            var ingredients = Obj("ingredients", grill.transform);
            var sauces = Obj("sauces", ingredients.transform);
            for (int i = 0; i < Sauces.Length; i++)
            {
                // The bottles stand at local x 2, 2.9 and 3.8 under the grill's ingredients, with
                // their boxes disabled.
                var bottle = Obj(Sauces[i], sauces.transform, 2f + 0.9f * i, -2f);
                Sprite(bottle, "bottle_" + Sauces[i], 0.7f, 1.4f, "Characters", 110);
                Box(bottle, 0.7f, 1.4f).enabled = false;
            }
            // n counts pieces across all groups, so the boxes form one row. meat, sausage, tomato,
            // pepper, mushroom and onion land at x -7.5, -6.4, -5.3, -4.2, -3.1 and -2.0.
            int n = 0;
            foreach (var group in BarbecueGroups)
                foreach (var piece in group)
                {
                    // The leading digit is dropped, so "2sausage" gives the box, pool and sprite
                    // name "sausage".
                    var name = piece.Substring(1);
                    var box = Obj(name, ingredients.transform, -7.5f + 1.1f * n++, -2.6f);
                    Sprite(box, "box_" + name, 1f, 0.8f, "Characters", 105);
                    var collider = box.AddComponent<PolygonCollider2D>();
                    // A 1 by 0.8 rectangle outline that matches the box sprite's size. It starts
                    // disabled.
                    collider.points = new[] { new Vector2(-0.5f, -0.4f), new Vector2(0.5f, -0.4f), new Vector2(0.5f, 0.4f), new Vector2(-0.5f, 0.4f) };
                    collider.enabled = false;
                    var pool = Obj(name + "pool", box.transform);
                    for (int k = 0; k < 2; k++)
                    {
                        // Each pool holds two hidden copies, named with the full piece string
                        // including the digit, for example "1meat".
                        var p = Obj(piece, pool.transform);
                        // The digit scales width: "1meat" is 0.4 wide and "2sausage" is 0.8. Both
                        // the raw and the fried sprite use it, and the fried one starts inactive.
                        Sprite(Obj("raw", p.transform), "raw_" + name, 0.4f * (piece[0] - '0'), 0.35f, "Characters", 120);
                        var fried = Obj("fried", p.transform);
                        Sprite(fried, "fried_" + name, 0.4f * (piece[0] - '0'), 0.35f, "Characters", 120);
                        fried.SetActive(false);
                        p.SetActive(false);
                    }
                }
            var cap = Obj("grillcap", grill.transform, 0, 0.6f);
            Sprite(cap, "grill_cap", 3f, 1f, "Characters", 130);
            // The cap's box is made taller (1.4) than its sprite (1) and starts disabled.
            Box(cap, 3f, 1.4f).enabled = false;
            // Grill_open plays once and holds its end. Grill_close returns to the looping
            // Grill_closed state.
            Animator(cap, new RuntimeAnimatorController().State("Grill_closed", 1f, loop: true).State("Grill_open", 0.5f).State("Grill_close", 0.5f, next: "Grill_closed"));
            var closed = Obj("grillcapclosed", cap.transform);
            Obj("indicatorarrow", closed.transform);
            Obj("littlesmoke", closed.transform).SetActive(false);
            var smoke = Obj("main_smoke", grill.transform, 0, 1f);
            smoke.AddComponent<ParticleSystem>();
            smoke.SetActive(false);
            var skewers = Obj("skewer", grill.transform);
            var skewerPool = Obj("skewerpool", skewers.transform, -4.5f, 0.3f);
            Sprite(skewerPool, "skewer_pool", 1.6f, 0.8f, "Characters", 108);
            var poolCollider = skewerPool.AddComponent<PolygonCollider2D>();
            // The skewer pool keeps its collider enabled, unlike the skewer and the ingredient
            // boxes.
            poolCollider.points = new[] { new Vector2(-0.8f, -0.4f), new Vector2(0.8f, -0.4f), new Vector2(0.8f, 0.4f), new Vector2(-0.8f, 0.4f) };
            var skewer = Obj("skewer_1", skewerPool.transform);
            Sprite(skewer, "skewer", 3f, 0.15f, "Characters", 109);
            var skewerCollider = skewer.AddComponent<PolygonCollider2D>();
            skewerCollider.points = new[] { new Vector2(-1.5f, -0.3f), new Vector2(1.5f, -0.3f), new Vector2(1.5f, 0.3f), new Vector2(-1.5f, 0.3f) };
            skewerCollider.enabled = false;
            Obj("skewerpoint", skewer.transform, 0, 0.8f);
            Obj("helperPoint1", skewer.transform, -1f, 0);
            Obj("helperPoint2", skewer.transform, 1f, 0);
            // Four slots sit along the skewer at x -1.05, -0.35, 0.35 and 1.05.
            for (int i = 0; i < 4; i++) Obj("slot_" + (i + 1), skewer.transform, -1.05f + 0.7f * i, 0);
            foreach (var sauce in Sauces)
            {
                var sauceOnSkewer = Obj(sauce, skewer.transform);
                // Each sauce gets five points from x -1.2 to 1.2, all fully transparent like the
                // sticker's skewer.
                for (int i = 0; i < 5; i++) Sprite(Obj("point_" + i, sauceOnSkewer.transform, -1.2f + 0.6f * i, 0.05f), "sauce_point_" + sauce, 0.5f, 0.2f, "Characters", 112).color = new Color(1, 1, 1, 0);
            }
            var skewerSmoke = Obj("smoke", skewer.transform, 0, 0.4f);
            skewerSmoke.AddComponent<ParticleSystem>();
            skewerSmoke.SetActive(false);
            // The glow uses the same position as select_ingredient_point, (-1.38, -2.2).
            var illuminate = Obj("illuminate", skewers.transform, -1.38f, -2.2f);
            Sprite(illuminate, "skewer_illuminate", 3.4f, 0.6f, "Characters", 107);
            illuminate.SetActive(false);
            Set(controller, "_grill", grill.transform);

            var canvas = Canvas("StickerCanvas", 10);
            // The sticker is pinned to the top centre by its anchors and pivot at (0.5, 1), then
            // moved 70 units up from there. Its image is transparent.
            var sticker = UI("HelpSticker", canvas.transform, 960, 1080, 400, 200);
            sticker.anchorMin = sticker.anchorMax = sticker.pivot = new Vector2(0.5f, 1f);
            sticker.anchoredPosition = new Vector2(0, 70);
            sticker.gameObject.AddComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0);
            // The sticker's barbecue uses base order 50, so it draws above the customers' order
            // clouds, which use 31.
            Barbecue(sticker, 50);
            OnCamera(canvas);
            Set(controller, "_helpSticker", sticker);

            var customers = Obj("Customers");
            foreach (var name in new[] { "Bear", "Boar" })
            {
                var customer = Obj(name, customers.transform, -11f, -1.2f);
                // The two sorter customers start with their boxes disabled, unlike the feeding
                // customers.
                Box(customer, 1.8f, 3f).enabled = false;
                var character = Obj("character", customer.transform);
                Sprite(character, name, 1.8f, 3f, "Characters", 10);
                Animator(character, new RuntimeAnimatorController().State("walk_foot", 1f, loop: true).State("walk_talk_foot", 1f, loop: true)
                    .State("wait", 2f, loop: true).State("joy", 1.2f, next: "walk_foot").On("wait_order", "wait").On("receive_order", "joy"));
                var arm = Obj("Ruka_1", Obj("Telo", character.transform).transform, 0.6f, 0.2f);
                Obj("stuff_ctrlr", arm.transform);
                Sprite(Obj("a_0012", arm.transform), "arm", 0.3f, 0.6f, "Characters", 12);
                var helper = Obj("Helper_clouds", customer.transform, 2f, 2.2f);
                var clouds = Obj("Clouds", helper.transform);
                foreach (var (part, cx, size) in new[] { ("cloud_main", 0.3f, 2.4f), ("cloud_middle", -0.8f, 0.5f), ("cloud_small", -1.1f, 0.25f) })
                    Sprite(Obj(part, clouds.transform, cx, cx < 0 ? -1.1f - cx : 0), part, size, size * 0.8f, "Characters", 30);
                // The order display sits at Clouds/Orders/Food, 0.3 to the right, matching
                // cloud_main's x.
                Barbecue(Obj("Food", Obj("Orders", helper.transform, 0.3f, 0).transform).transform, 31);
            }
            Set(controller, "_customers", customers.transform);
        }

        /// <summary>A forest segment: its background, a bush for each of the eight berry types, ten empty mushroom
        /// spots, and an owl on the first.</summary>
        static GameObject ForestPartObject(string name, NewForestFindController controller, List<ForestFindItem> allItems, float x, bool owl)
        {
            // The background is 16 wide, which is also the step between the later segments'
            // positions in ForestFind.
            var part = Obj(name, null, x, 0);
            Sprite(part, "forest_part", 16f, 10f, "Background");
            var script = part.AddComponent<NewForestPart>();
            var bushes = new List<Bush>();
            for (int b = 0; b < 8; b++)
            {
                // The eight bushes stand at x -7 to 7 in steps of 2, at y -2.6.
                var bush = Obj("bush_" + b, part.transform, -7f + 2f * b, -2.6f);
                Sprite(bush, "bush", 1.8f, 1.4f, order: 3);
                Box(bush, 1.8f, 1.4f);
                var leaves = Obj("LeavesFall", bush.transform);
                var berries = new List<ForestFindItem>();
                for (int k = 0; k < 3; k++)
                {
                    // The three berry spots per bush are all named "empty", at x -0.5, 0 and 0.5.
                    // Each is added both to its bush's list and to the shared allItems.
                    var berry = Obj("empty", bush.transform, -0.5f + 0.5f * k, 0.3f);
                    Sprite(berry, "berry", 0.3f, 0.3f, order: 4);
                    berry.AddComponent<CircleCollider2D>().radius = 0.2f;
                    var item = berry.AddComponent<ForestFindItem>();
                    Set(item, "_mainController", controller);
                    berries.Add(item);
                    allItems.Add(item);
                }
                var little = Obj("little_barries", bush.transform);
                for (int k = 0; k < 2; k++) Sprite(Obj("little_" + k, little.transform, -0.3f + 0.6f * k, 0.5f), "little_berry", 0.2f, 0.2f, order: 4);
                var bushScript = bush.AddComponent<Bush>();
                Set(bushScript, "_mainController", controller);
                Set(bushScript, "_barries", berries);
                // The particle system is created on LeavesFall as part of this call, and it is
                // passed to a field without a leading underscore.
                Set(bushScript, "LeavesFall", leaves.AddComponent<ParticleSystem>());
                Set(bushScript, "_barriesContainer", bush.transform);
                Set(bushScript, "_littleBarries", little.transform);
                bushes.Add(bushScript);
            }
            var spots = new List<Transform>();
            for (int m = 0; m < 10; m++)
            {
                // The ten mushroom spots run from x -6.5 to 6.55 in steps of 1.45. Their y
                // alternates between -1.2 (even m) and -0.2 (odd m).
                var spot = Obj("empty", part.transform, -6.5f + 1.45f * m, m % 2 == 0 ? -1.2f : -0.2f);
                // A spot gets a SpriteRenderer with no sprite, so it shows nothing until a sprite
                // is set.
                spot.AddComponent<SpriteRenderer>().sortingOrder = 5;
                spot.AddComponent<CircleCollider2D>().radius = 0.3f;
                var item = spot.AddComponent<ForestFindItem>();
                Set(item, "_mainController", controller);
                allItems.Add(item);
                spots.Add(spot.transform);
            }
            if (owl)
            {
                var owlObject = Obj("owl", part.transform, 0f, 2f);
                Sprite(owlObject, "owl", 1f, 1.2f, order: 6);
                Box(owlObject, 1f, 1.2f);
                // The owl has no transition from touched_owl back to owl_idle.
                Animator(owlObject, new RuntimeAnimatorController().State("owl_idle", 2f, loop: true).State("touched_owl", 1f));
            }
            Set(script, "_mainController", controller);
            // _mushrooms and _barries are handed new empty lists. Only the bushes and the mushroom
            // spots are filled here.
            Set(script, "_mushrooms", new List<Transform>());
            Set(script, "_barries", new List<Transform>());
            Set(script, "_bushes", bushes);
            Set(script, "_mushroomContainers", spots);
            return part;
        }

        /// <summary>Forest find: the forest parts that scroll by, the falling trigger and the panel with a logo for every findable forest item.</summary>
        static void ForestFind()
        {
            Camera();
            var controller = Obj("NewForestFindController").AddComponent<NewForestFindController>();
            var allItems = new List<ForestFindItem>();
            // Only the start segment, at x -6, has the owl and stays active.
            var start = ForestPartObject("ForestPart_start", controller, allItems, -6f, true);
            var parts = new List<GameObject> { start };
            for (int p = 1; p <= 3; p++)
            {
                // The later segments are placed at x 26, 42 and 58 and made inactive. Their items
                // still join allItems.
                var part = ForestPartObject("ForestPart_" + p, controller, allItems, 10f + 16f * p, false);
                part.SetActive(false);
                parts.Add(part);
            }
            var falling = Obj("fallinTrigger", null, 0, -3.2f);
            // A 40 wide trigger strip at y -3.2. Its collider is then disabled.
            Box(falling, 40f, 0.2f).isTrigger = true;
            falling.GetComponent<BoxCollider2D>().enabled = false;

            var canvas = Canvas("FoodCanvas", 10);
            var panel = UI("AllFoodToFind", canvas.transform, 0, 0, 800, 120);
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0, 1);
            panel.anchoredPosition = new Vector2(20, -10);
            int n = 0;
            // Only enum values whose names start with "FOREST_" get a logo. A value FOREST_X would
            // become object "forest_xlogo" with sprite "forest_x_logo".
            foreach (ItemsToFind type in System.Enum.GetValues(typeof(ItemsToFind)))
            {
                if (!type.ToString().StartsWith("FOREST_")) continue;
                var name = type.ToString().ToLower();
                // The x position wraps every seven logos (55 to 715 in steps of 110), and y stays
                // at -60. Every logo starts inactive.
                FindLogo(panel, name + "logo", name + "_logo", new Vector3(55 + 110 * (n++ % 7), -60), true).gameObject.SetActive(false);
            }
            OnCamera(canvas);

            Set(controller, "_fallingCollider", falling.transform);
            Set(controller, "_allFindContainers", allItems);
            Set(controller, "_allFoodToFind", panel.gameObject);
            Set(controller, "_startForestPart", start);
            Set(controller, "ForestParts", parts);
        }
    }
}
