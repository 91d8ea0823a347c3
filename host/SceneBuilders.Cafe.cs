/*
 * Builds the four cafe scenes in code: finding lost things, serving desserts and coffee, taking
 * pizza orders and cooking pizza. Each makes a camera, the shared TutorialController object and
 * the scene's controller, then a root holding the named hierarchy. Clients for the first three are
 * built once into an inactive clients_pool. Each client has a character whose Animator triggers
 * map to states, a Telo/Ruka_2 hand, and a wish cloud from CafeCloud; two scenes also give it a
 * patience bar from PatienceBar. The spawner on the pool gets further objects through Set.
 * Variants such as products, icons, ticks and pizzas are made up front and left inactive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VelbeLia.Objects;
using VelbeLia.Spawners;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>
        /// Lost things come in two display sets of 28 on the table plus 28 icons for the clouds.
        /// </summary>
        const int CafeLostThings = 28;

        /// <summary>The tutorial helper every cafe scene holds: the pulsing hints and the hand.</summary>
        static void CafeTutorials() => Obj("TutorialController").AddComponent<VelbeLia.Tutorials.TutorialController>();

        /// <summary>A cafe client's cloud: the "helper_cloud/cloud_wish_char/cloud_base/staff_сontainer" chain (the с is Cyrillic), shown and hidden by triggers.</summary>
        static Transform CafeCloud(Transform client, float x, float y)
        {
            // The helper starts inactive, so the cloud is hidden until something turns it on. The
            // returned container is where callers put the wish icons.
            var helper = Obj("helper_cloud", client, x, y);
            var cloud = Obj("cloud_wish_char", helper.transform);
            // cloud_wish_show shows the cloud at once; cloud_wish_hide plays a half-second hide
            // before resting in hidden.
            Animator(cloud, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .State("cloud_hide", 0.5f, next: "hidden").On("cloud_wish_show", "shown").On("cloud_wish_hide", "cloud_hide"));
            var cloudBase = Obj("cloud_base", cloud.transform);
            Sprite(cloudBase, "cloud_wish", 2.4f, 1.6f, "Characters", 20);
            helper.SetActive(false);
            return Obj("staff_\u0441ontainer", cloudBase.transform).transform;
        }

        /// <summary>A client's patience bar above it: a frame, a back when asked for, and the progress line, last.</summary>
        static GameObject PatienceBar(Transform client, float y, bool withBack)
        {
            // Both callers set the bar's scale to zero, so it starts invisible.
            var patience = Obj("patience_bar", client, 0, y);
            Sprite(Obj("frame", patience.transform), "patience_frame", 2f, 0.3f, "Characters", 22);
            if (withBack) Sprite(Obj("back", patience.transform), "patience_back", 2f, 0.25f, "Characters", 22);
            // The progress line sorts at 23, over the frame and back at 22.
            Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.25f, "Characters", 23);
            return patience;
        }

        /// <summary>Cafe find: the door at the left, the table of lost things at the right, the clients who come for two things each.</summary>
        static void CafeFind()
        {
            Camera(6f);
            CafeTutorials();
            // Made first, so it starts before the spawner sends the first client (as the scripts' execution order had it).
            Obj("CafeFindController").AddComponent<VelbeLia.Controllers.CafeFindController>();
            var root = Obj("cafe_find").transform;
            Sprite(Obj("background", root, 9.85f, 0), "cafe_find_background", 32f, 12f, "Background");
            Obj("win_menu", root);

            var available = Obj("available_things", root).transform;
            // Two identical sets of all 28 things, both inactive at start.
            for (int set = 0; set < 2; set++)
            {
                var things = Obj("things_set_" + set, available);
                for (int k = 1; k <= CafeLostThings; k++)
                {
                    // Six things per row from x 11, 1.2 apart: thing_1 lands at (11, -4.6),
                    // thing_7 at (11, -3.4) and thing_28 at (14.6, 0.2).
                    var thing = Obj("thing_" + k, things.transform, 11f + 1.2f * ((k - 1) % 6), -4.6f + 1.2f * ((k - 1) / 6));
                    Sprite(thing, "lost_images_" + k, 0.9f, 0.9f, order: 0);
                    Box(thing, 0.9f, 0.9f);
                }
                things.SetActive(false);
            }
            // The cloud icons and used_things are parked at y -20, away from the rest of the
            // scene.
            var forCloud = Obj("things_for_cloud", root, 0, -20f);
            for (int k = 1; k <= CafeLostThings; k++)
            {
                var item = Obj("thing_" + k, forCloud.transform);
                // Each cloud icon is shrunk to 0.6 and drawn above the cloud (21 over 20), with a
                // hidden tick at 22 over it.
                item.transform.localScale = Vector3.one * 0.6f;
                Sprite(item, "lost_images_" + k, 0.9f, 0.9f, "Characters", 21);
                var tick = Obj("tick", item.transform);
                Sprite(tick, "galochka", 0.5f, 0.5f, "Characters", 22);
                tick.SetActive(false);
                item.SetActive(false);
            }
            var used = Obj("used_things", root, 0, -20f);

            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "char_cat", "char_dog", "char_bear" })
            {
                // Clients start inside the pool at (-1.69, -1.25).
                var client = Obj(name, pool.transform, -1.69f, -1.25f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("find_idle", 1f, loop: true).State("joy", 1.5f, next: "find_idle").State("sad", 1.5f, next: "find_idle")
                    .On("Char_walk_out", "walk").On("Char_find_idle", "find_idle").On("Char_joy", "joy").On("Char_sad", "sad"));
                // The thing held in the hand has a renderer but no sprite yet.
                Sprite(Obj("given_thing", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.6f, 0).transform), "given_thing", 0.9f, 0.9f, "Characters", 12).sprite = null;
                // Wished things go into lost_things inside the client's cloud.
                Obj("lost_things", CafeCloud(client.transform, 1.4f, 2.2f));
                PatienceBar(client.transform, 0f, false).transform.localScale = Vector3.zero;
                client.AddComponent<AnimalCafeFindBehavior>();
                client.SetActive(false);
            }
            // The spawner sits on the pool beside the inactive clients and gets both holders of
            // cloud icons.
            var spawner = pool.AddComponent<CafeFindClientsSpawner>();
            Set(spawner, "_thingsForCloud", forCloud);
            Set(spawner, "_usedThings", used);
        }
    }
}

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>
        /// Seven desserts and seven coffees, numbered 1 to 7 in every list below.
        /// </summary>
        const int CafeProducts = 7;

        /// <summary>A machine of the cafe bar, off screen at first: its menu of icons, the tray where the product comes out, its light.</summary>
        static Transform CafeMachine(Transform machines, string kind, float x, float y)
        {
            var machine = Obj(kind + "_machine", machines, x, y);
            Sprite(machine, kind + "_machine", 2.6f, 2.4f, order: 2);
            var menu = Obj(kind + "_menu_list", machine.transform, 1.2f, 0.9f);
            // The menu is scaled to 0.3, and its seven icons start hidden with their colliders
            // off.
            menu.transform.localScale = Vector3.one * 0.3f;
            for (int k = 1; k <= CafeProducts; k++)
            {
                var icon = Obj(kind + "_" + k, menu.transform);
                Sprite(icon, "menu_" + kind + "_" + k, 2f, 2f, order: 5);
                Box(icon, 2f, 2f).enabled = false;
                icon.SetActive(false);
            }
            // tray_placeholder holds two points one unit apart at the same height: start at (0.3,
            // -0.9) and end at (1.3, -0.9).
            var tray = Obj("tray_placeholder", machine.transform);
            Obj("start", tray.transform, 0.3f, -0.9f);
            Obj("end", tray.transform, 1.3f, -0.9f);
            var light = Obj("light", machine.transform);
            // The light draws under the machine (1 below 2) and starts hidden.
            Sprite(light, kind + "_light", 2.8f, 2.6f, order: 1);
            light.SetActive(false);
            return machine.transform;
        }

        /// <summary>Cafe feeding: the bar with its two machines and salvers, the table with two chairs and the trash, the clients who wait at the door to be picked.</summary>
        static void CafeFeeding()
        {
            Camera();
            CafeTutorials();
            // Made first, so it starts before the spawner sends the first client (as the scripts' execution order had it).
            Obj("ClientsFeedingController").AddComponent<VelbeLia.Controllers.ClientsFeedingController>();
            var rootObject = Obj("cafe_feeding");
            // Triggers move the whole scene between its far and near states.
            Animator(rootObject, new RuntimeAnimatorController().State("far", 1f, loop: true).State("near", 1f, loop: true)
                .On("Bg_move_approach", "near").On("bg_move_retraction", "far"));
            var root = rootObject.transform;
            Sprite(Obj("background", root), "cafe_feeding_background", 18f, 10f, "Background");

            // Fourteen hidden products: desserts at scale 0.3 and coffees at 0.32, each with its
            // collider off and a highlight drawn behind it (3 below 4).
            var orders = Obj("available_orders", root);
            foreach (var kind in new[] { "dessert", "coffee" })
                for (int k = 1; k <= CafeProducts; k++)
                {
                    var product = Obj(kind + "_" + k, orders.transform);
                    product.transform.localScale = Vector3.one * (kind == "dessert" ? 0.3f : 0.32f);
                    Sprite(product, kind + "_" + k, 2f, 2f, order: 4);
                    Box(product, 2f, 2f).enabled = false;
                    var highlight = Obj("highlight", product.transform);
                    Sprite(highlight, kind + "_highlight", 2.4f, 2.4f, order: 3);
                    highlight.SetActive(false);
                    // Only coffees carry an empty cup and a hidden filling.
                    if (kind == "coffee")
                    {
                        Sprite(Obj("empty", product.transform), "coffee_cup_empty", 2f, 2f, order: 4);
                        var filling = Obj("filling", product.transform);
                        Sprite(filling, "coffee_cup_filling", 2f, 2f, order: 4);
                        filling.SetActive(false);
                    }
                    product.SetActive(false);
                }

            var machines = Obj("machines", root).transform;
            // The dessert machine stands far left and the coffee machine far right; only the
            // coffee machine gets a particle system, named coffee.
            CafeMachine(machines, "dessert", -10.83f, -4.33f);
            var coffeeMachine = CafeMachine(machines, "coffee", 10.28f, -4.49f);
            Obj("coffee", coffeeMachine, 1.3f, -0.3f).AddComponent<ParticleSystem>();

            var salvers = Obj("active_salvers", root);
            // Three salvers share one spot and scale 0.22, each with desserts on the left and
            // coffees on the right; all items and salvers start hidden.
            for (int s = 0; s < 3; s++)
            {
                var salver = Obj("salver_" + s, salvers.transform, -0.32f, -2.7f);
                salver.transform.localScale = Vector3.one * 0.22f;
                Sprite(salver, "salver", 8f, 2f, order: 0);
                foreach (var (kind, x) in new[] { ("dessert", -2f), ("coffee", 2f) })
                {
                    var holder = Obj(kind + "_holder", salver.transform, x, 1.5f);
                    for (int k = 1; k <= CafeProducts; k++)
                    {
                        var item = Obj(kind + "_" + k, holder.transform);
                        Sprite(item, kind + "_" + k, 2f, 2f, order: 1);
                        item.SetActive(false);
                    }
                }
                salver.SetActive(false);
            }

            var bar = Obj("bar_counter", root, 0, -3.6f);
            Sprite(bar, "bar_counter", 9f, 1.4f, order: -1);
            Obj("client_holder", bar.transform, 0.54f, 0.85f);
            // The coin is parked at y -20; coin_holder sits in table_centrall, at the same place
            // as the table.
            Sprite(Obj("coin", root, 0, -20f), "coin", 0.5f, 0.5f);
            Obj("coin_holder", Obj("table_centrall", root, 0.4f, -2f).transform);
            var table = Obj("table_test_left", root, 0.4f, -2f);
            Sprite(Obj("table_cloth", table.transform), "table_cloth", 5f, 1f, order: -14);
            var chairs = Obj("target_chairs", table.transform);
            var chairList = new List<GameObject>();
            // The left chair stands at -2.2 and the right at 2.15; chairList keeps them in that
            // order for the spawner.
            foreach (var (side, x) in new[] { ("left", -2.2f), ("right", 2.15f) })
            {
                var chair = Obj("client_chair_" + side, chairs.transform, x, 0.2f);
                Sprite(Obj("chair_" + side + "_img", chair.transform), "chair_" + side, 1f, 1.6f, order: -15);
                chairList.Add(chair);
            }
            Obj("servicedClients", root);
            var trash = Obj("trash", root, 5.5f, -2.5f);
            // Each throw plays for a second and returns to idle.
            Animator(trash, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("Left_throw", 1f, next: "idle").State("Right_throw", 1f, next: "idle")
                .On("Left_throw", "Left_throw").On("Right_throw", "Right_throw"));
            Sprite(Obj("bin", trash.transform), "trash_bin", 1f, 1.2f, order: 2);
            Sprite(Obj("lid", trash.transform), "trash_lid", 1f, 0.3f, order: 3);
            // The thrown object's renderer starts with no sprite.
            Sprite(Obj("thrown", trash.transform), "thrown", 0.5f, 0.5f, order: 1).sprite = null;

            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "client_rabbit", "client_squirrel", "client_hedgehog" })
            {
                // Clients wait in the pool at (-10.5, 2.41).
                var client = Obj(name, pool.transform, -10.5f, 2.41f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 0.8f, 1.4f, "Characters", 10);
                // Unlike the beach feeding customers, these clients carry the collider on the
                // character child rather than on the client root.
                Box(character, 0.8f, 1.4f);
                // Each trigger starts one state. Char_idle_sad starts sad, which runs out to idle,
                // while the other one-shot states return to sit.
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("sit", 1f, loop: true).State("sit_on_chair_joy", 1.2f, next: "sit").State("sit_on_chair_sad", 1.2f, next: "sit")
                    .State("sad", 1.2f, next: "idle").State("eating_idle", 1f, next: "sit").State("drinking_idle", 1f, next: "sit")
                    .State("take_dessert", 1f, next: "sit").State("take_coffee_test", 1f, next: "sit").State("throw_order", 1f, next: "sit")
                    .On("Char_move_to_target", "walk").On("Char_idle", "idle").On("Char_idle_sit", "sit").On("Char_idle_joy", "sit_on_chair_joy")
                    .On("Char_idle_sad", "sad").On("Char_idle_eating", "eating_idle").On("Char_idle_drinking", "drinking_idle")
                    .On("Char_take_dessert", "take_dessert").On("Char_take_coffee", "take_coffee_test").On("Char_throw_product", "throw_order"));
                // The hand renderer starts with no sprite.
                Sprite(Obj("2324_10", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.4f, 0).transform), "in_hand", 0.5f, 0.5f, "Characters", 12).sprite = null;
                var staff = CafeCloud(client.transform, 1f, 1.6f);
                // The cloud holds a dessert column on the left and a coffee column on the right,
                // seven icons each, every icon with a hidden tick and cross.
                foreach (var (kind, x) in new[] { ("dessert", -0.5f), ("coffee", 0.5f) })
                {
                    var container = Obj(kind + "_container", staff, x, 0);
                    for (int k = 1; k <= CafeProducts; k++)
                    {
                        var icon = Obj(kind + "_" + k, container.transform);
                        Sprite(icon, "icon_" + kind + "_" + k, 0.7f, 0.7f, "Characters", 21);
                        var tick = Obj("tick", icon.transform);
                        Sprite(tick, "galochka", 0.4f, 0.4f, "Characters", 22);
                        tick.SetActive(false);
                        var cross = Obj("cross", icon.transform);
                        Sprite(cross, "cross", 0.4f, 0.4f, "Characters", 22);
                        cross.SetActive(false);
                        icon.SetActive(false);
                    }
                }
                // This bar has a back and sits 1.1 above the client.
                PatienceBar(client.transform, 1.1f, true).transform.localScale = Vector3.zero;
                // coin_pos marks a point half a unit below the client.
                Obj("coin_pos", client.transform, 0, -0.5f);
                client.AddComponent<AnimalFeedingBehavior>();
                client.SetActive(false);
            }
            // The spawner on the pool is handed the trash and the two chairs.
            var spawner = pool.AddComponent<FeedingClientsSpawner>();
            Set(spawner, "_trash", trash);
            Set(spawner, "_chairs", chairList);
        }
    }
}

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>The four pizzas the cafe cooks, each with its ingredient groups and how many icons each group has on the recipe card.</summary>
        static readonly (string pizza, (string group, int icons)[] groups)[] CafePizzas =
        {
            ("pizza_margarita", new[] { ("tomato", 3), ("cheese", 2) }),
            ("pizza_pepperoni", new[] { ("sausage", 3), ("cheese", 2) }),
            ("pizza_mushroom", new[] { ("mushroom", 3), ("olive", 2) }),
            ("pizza_hawaii", new[] { ("pineapple", 2), ("ham", 3) }),
        };
        /// <summary>
        /// The seven ingredients the pizzas above use; their order sets the order of the extra
        /// boxes in CafeCooking.
        /// </summary>
        static readonly string[] CafeIngredients = { "tomato", "cheese", "sausage", "mushroom", "olive", "pineapple", "ham" };

        /// <summary>Plays states by name for their length, then goes back to idle.</summary>
        static RuntimeAnimatorController Clips(float length, params string[] states)
        {
            // Every state given plays for the same length and returns to idle. The controller is
            // returned so callers can chain states with other lengths.
            var controller = new RuntimeAnimatorController().State("idle", 1f, loop: true);
            foreach (var state in states) controller.State(state, length, next: "idle");
            return controller;
        }

        /// <summary>Cafe sorter: the counter where clients order pizza, the hippo cook, the stove and the pizza box.</summary>
        static void CafeSorter()
        {
            Camera();
            CafeTutorials();
            // Made first, so it starts before the spawner (as the scripts' execution order had it).
            Obj("CafeSorterController").AddComponent<VelbeLia.Controllers.CafeSorterController>();
            var root = Obj("cafe_sorter").transform;
            Sprite(Obj("background", root), "cafe_sorter_background", 18f, 10f, "Background");
            // One pizza sprite per pizza, parked at y -20.
            var pizzas = Obj("pizza_container", root, 0, -20f);
            foreach (var (pizza, _) in CafePizzas) Sprite(Obj(pizza, pizzas.transform), pizza, 2f, 2f);
            // rack and serviced_client are empty holders.
            Obj("rack", root);
            Obj("serviced_client", root);

            var stove = Obj("stove_anim", Obj("stove", root, -5f, 0.5f).transform);
            Sprite(stove, "stove", 2.5f, 2f, order: 2);
            // Open and close last a second each, and cocking_pizza lasts two.
            Animator(stove, Clips(1f, "stove_open", "stove_close").State("cocking_pizza", 2f, next: "idle"));
            Obj("steam", stove.transform).AddComponent<ParticleSystem>();
            for (int i = 1; i <= 3; i++) Obj("stove_part_" + i, stove.transform);
            Sprite(Obj("pizza", stove.transform), "stove_pizza", 1.2f, 1.2f, order: 3);

            // The pack's collider starts disabled; its animated child holds pisssa_1, whose pizza
            // shows in the box.
            var pack = Obj("pissa_pack", root, -2f, -2.6f);
            Box(pack, 1.6f, 1.6f).enabled = false;
            var packAnim = Obj("pissa anim", pack.transform);
            Sprite(packAnim, "pizza_box", 1.6f, 1.6f, order: 5);
            Animator(packAnim, Clips(0.5f, "open_pack", "close_pack"));
            Sprite(Obj("pizza", Obj("pisssa_1", packAnim.transform).transform), "box_pizza", 1.2f, 1.2f, order: 6);

            var cook = Obj("char_hippo_cook", root, -3.5f, -0.5f);
            Sprite(cook, "char_hippo_cook", 1.6f, 2.8f, "Characters", 10);
            // Eight one-shot cook states of 0.8 seconds return to idle, plus a looping Char_idle.
            Animator(cook, Clips(0.8f, "get_pizza_on_shovel", "walk_with_shovel_pizza", "cook_with_pizza_idle", "pizza_to_oven", "pizza_from_oven",
                "pizza_to_pack", "walk_with_shovel", "hide_shovel").State("Char_idle", 1f, loop: true));
            var shovel = Obj("lopata", Obj("Ruka_2", Obj("Telo", cook.transform).transform, 0.6f, 0).transform);
            // The pizza on the shovel starts with its renderer off.
            Sprite(Obj("Pizza", shovel.transform), "shovel_pizza", 1f, 1f, "Characters", 12).enabled = false;
            Obj("steam", shovel.transform).AddComponent<ParticleSystem>();
            var cooker = cook.AddComponent<CookerController>();
            // Both objects are looked up by the names given just above, so those names and these
            // lookups must change together.
            Set(cooker, "pizzaInStove", stove.transform.Find("pizza").gameObject);
            Set(cooker, "pizzaInPack", packAnim.transform.Find("pisssa_1").gameObject);

            var doors = Obj("spawn_points", root).transform;
            // The left door comes first, then the right; clients start at the left one.
            var spawnPoints = new List<Transform> { Obj("spawn_pos_left", doors, -11f, -1.8f).transform, Obj("spawn_pos_right", doors, 11f, -1.8f).transform };
            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "char_dog_mom", "char_raccoon_dad", "char_cat_mom", "char_bear_dad" })
            {
                var client = Obj(name, pool.transform, -11f, -1.8f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 1.4f, 2.6f, "Characters", 10);
                // Char_walk and Char_walk_out both start walk.
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("talk", 1f, next: "idle").State("joy", 1.2f, next: "idle")
                    .On("Char_walk", "walk").On("Char_idle", "idle").On("Char_idle_talk", "talk").On("Char_walk_out", "walk"));
                var inHand = Obj("pizza", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.5f, 0).transform);
                Sprite(inHand, "hand_pizza", 0.8f, 0.8f, "Characters", 12);
                inHand.SetActive(false);
                // The cloud holds one hidden icon per pizza, named as the pizza.
                var wishes = Obj("pizza_container", CafeCloud(client.transform, 1.2f, 2f));
                foreach (var (pizza, _) in CafePizzas)
                {
                    var icon = Obj(pizza, wishes.transform);
                    Sprite(icon, "icon_" + pizza, 0.9f, 0.9f, "Characters", 21);
                    icon.SetActive(false);
                }
                client.AddComponent<AnimalCafeSorterBehavior>();
                client.SetActive(false);
            }
            Set(pool.AddComponent<CafeSorterSpawner>(), "_spawnPoints", spawnPoints);
        }

        /// <summary>Cafe cooking: the board where the dough is rolled and the sauce rubbed on, the recipe cards, the dough and the ingredient boxes.</summary>
        static void CafeCooking()
        {
            Camera();
            CafeTutorials();
            var controller = Obj("CookingPizzaController").AddComponent<VelbeLia.Controllers.CookingPizzaController>();
            var root = Obj("\u0441ooking_pizza").transform;
            Sprite(Obj("background", root), "cafe_kitchen_background", 18f, 10f, "Background");
            // The rolling surface starts at scale zero, inactive, with its collider off; the pin
            // starts hidden too.
            Sprite(Obj("table_surface", root, 1.3f, 1f), "table_surface", 6f, 6f, order: 0);
            var roll = Obj("roll_dough", root, 1.3f, 1f);
            Sprite(roll, "roll_dough", 10f, 10f, order: 2);
            Box(roll, 10f, 10f).enabled = false;
            roll.transform.localScale = Vector3.zero;
            roll.SetActive(false);
            var pin = Obj("rolling_pin", root, 1.32f, -0.7f);
            Sprite(pin, "rolling_pin", 4f, 0.6f, order: 4);
            pin.SetActive(false);

            var pizzas = Obj("pizza_container", root, 1.3f, 1f);
            var menus = Obj("menu_list", root);
            var products = Obj("product_containers", Obj("containers", root).transform);
            // Each pizza gets its base with the pieces, a recipe card and a row of ingredient
            // boxes, all inactive at start.
            foreach (var (pizza, groups) in CafePizzas)
            {
                var pizzaObject = Obj(pizza, pizzas.transform);
                Sprite(pizzaObject, pizza + "_base", 5f, 5f, order: 1);
                var pieces = Obj("ingridients", pizzaObject.transform);
                foreach (var (group, icons) in groups)
                {
                    var groupObject = Obj(group, pieces.transform);
                    for (int k = 0; k < icons; k++)
                    {
                        // Pieces step 0.75 from x -1.5, with the first group at y 0.8 and the
                        // second at -0.8; three tomatoes land at -1.5, -0.75 and 0.
                        var piece = Obj(group + "_piece_" + k, groupObject.transform, -1.5f + 0.75f * k, group == groups[0].group ? 0.8f : -0.8f);
                        Sprite(piece, group + "_piece", 0.6f, 0.6f, order: 5);
                        piece.SetActive(false);
                    }
                }
                var parsley = Obj("parsley", pizzaObject.transform);
                Sprite(Obj("leaf", parsley.transform), "parsley", 0.4f, 0.4f, order: 6);
                // The parsley holder stays active while its leaf is hidden.
                parsley.transform.GetChild(0).gameObject.SetActive(false);
                // The sauce, its rub area and the mask camera that sees the rubbing belong to the pizza: they are live once its dough is rolled out.
                var sauce = Obj("sauce", pizzaObject.transform);
                Sprite(sauce, "sauce", 5f, 5f, order: 3);
                var rubArea = Obj("sauce_area", pizzaObject.transform);
                Box(rubArea, 5f, 5f);
                var maskCameraObject = Obj("MaskCamera", pizzaObject.transform);
                // The mask camera renders into a 100 by 75 texture, and the eraser uses a blank
                // 100 by 100 texture.
                maskCameraObject.AddComponent<UnityEngine.Camera>().targetTexture = new RenderTexture(100, 75, 0);
                var mask = maskCameraObject.AddComponent<MaskCamera>();
                // These members are assigned directly rather than through Set.
                mask._dust = sauce;
                mask._eraserMaterial = new Material(Shader.Find("eraser")) { mainTexture = new Texture2D(100, 100) };
                mask._backgroundCollider = rubArea.GetComponent<Collider2D>();
                pizzaObject.SetActive(false);

                // All cards overlap at (-11.55, 0.95).
                var card = Obj("menu_" + pizza, menus.transform, -11.55f, 0.95f);
                Sprite(card, "recipe_card", 3f, 5f, order: 8);
                var cardIcons = Obj("ingredients", card.transform);
                var names = Obj("ingridient_name", card.transform);
                var substrates = Obj("substrates", card.transform);
                for (int g = 0; g < groups.Length; g++)
                {
                    var (group, icons) = groups[g];
                    // Rows step down 1.5 from 1.2, so the first group sits at 1.2 and the second
                    // at -0.3; icons for k 1 to 3 sit at x -0.1, 0.4 and 0.9.
                    var row = Obj(group, cardIcons.transform, 0.4f, 1.2f - 1.5f * g);
                    for (int k = 1; k <= icons; k++) Sprite(Obj(group + "_" + k, row.transform, -0.6f + 0.5f * k, 0), "card_" + group, 0.4f, 0.4f, order: 10);
                    Sprite(Obj(group, names.transform, -0.9f, 1.2f - 1.5f * g), "name_" + group, 1f, 0.4f, order: 10);
                    Sprite(Obj(group, substrates.transform, 0, 1.2f - 1.5f * g), "substrate", 2.6f, 0.8f, order: 9);
                }
                // back_light starts at scale zero over the first row.
                Sprite(Obj("back_light", card.transform, 0, 1.2f), "back_light", 2.8f, 1f, order: 9).transform.localScale = Vector3.zero;
                card.SetActive(false);

                var boxes = Obj(pizza, products.transform);
                // The pizza's own groups come first, then the other ingredients in CafeIngredients
                // order. Margarita gives tomato, cheese, sausage, mushroom, olive, pineapple, ham;
                // hawaii gives pineapple, ham, tomato, cheese, sausage, mushroom, olive.
                var order = groups.Select(g => g.group).Concat(CafeIngredients.Where(i => groups.All(g => g.group != i))).ToList();
                for (int i = 0; i < order.Count; i++)
                {
                    // Seven boxes run from x -0.9 in steps of 1.2; each pizza has two groups, so
                    // its own ingredients are always the two leftmost boxes.
                    var box = Obj(order[i], boxes.transform, -0.9f + 1.2f * i, -3.9f);
                    box.transform.localScale = Vector3.one * 0.47f;
                    Sprite(box, "box_" + order[i], 2f, 2f, order: 3);
                    Box(box, 2f, 2f).enabled = false;
                }
                boxes.SetActive(false);
            }
            // The dough sits beside the box sets under containers, with three pieces at x -6.5,
            // -5.4 and -4.3.
            var dough = Obj("dough", products.transform.parent);
            for (int d = 0; d < 3; d++)
            {
                var piece = Obj("dough_" + d, dough.transform, -6.5f + 1.1f * d, -3.6f);
                piece.transform.localScale = Vector3.one * 0.61f;
                Sprite(piece, "dough", 1.6f, 1.6f, order: 3);
                Box(piece, 1.6f, 1.6f);
            }
            // A hidden copy of each ingredient's box sprite, one per ingredient.
            var copies = Obj("ingredients", root);
            foreach (var ingredient in CafeIngredients)
            {
                var copy = Obj(ingredient, copies.transform);
                Sprite(copy, "box_" + ingredient, 0.9f, 0.9f, order: 10);
                copy.SetActive(false);
            }


            // Each path is a from point and a to point: rolling runs level from x 0.3 to 2.3 at y
            // 1, and the sauce stroke runs diagonally from (0.3, 1.5) to (2.3, 0.5).
            Set(controller, "_rollDough", new List<Transform> { Obj("roll_from", root, 0.3f, 1f).transform, Obj("roll_to", root, 2.3f, 1f).transform });
            Set(controller, "_useSouse", new List<Transform> { Obj("sauce_from", root, 0.3f, 1.5f).transform, Obj("sauce_to", root, 2.3f, 0.5f).transform });
        }
    }
}
