using System.Collections.Generic;
using UnityEngine;
using VelbeLia.Objects;
using VelbeLia.Spawners;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        const int CafeLostThings = 18;

        /// <summary>The tutorial helper every cafe scene holds: the pulsing hints and the hand.</summary>
        static void CafeTutorials() => Obj("TutorialController").AddComponent<VelbeLia.Tutorials.TutorialController>();

        /// <summary>A cafe client's cloud: the "helper_cloud/cloud_wish_char/cloud_base/staff_сontainer" chain (the с is Cyrillic), shown and hidden by triggers.</summary>
        static Transform CafeCloud(Transform client, float x, float y)
        {
            var helper = Obj("helper_cloud", client, x, y);
            var cloud = Obj("cloud_wish_char", helper.transform);
            Animator(cloud, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .State("cloud_hide", 0.5f, next: "hidden").On("cloud_wish_show", "shown").On("cloud_wish_hide", "cloud_hide"));
            var cloudBase = Obj("cloud_base", cloud.transform);
            Sprite(cloudBase, "cloud_wish", 2.4f, 1.6f, "Characters", 20);
            helper.SetActive(false);
            return Obj("staff_\u0441ontainer", cloudBase.transform).transform;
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
            for (int set = 0; set < 2; set++)
            {
                var things = Obj("things_set_" + set, available);
                for (int k = 1; k <= CafeLostThings; k++)
                {
                    var thing = Obj("thing_" + k, things.transform, 11f + 1.2f * ((k - 1) % 6), -4.6f + 1.2f * ((k - 1) / 6));
                    Sprite(thing, "lost_images_" + k, 0.9f, 0.9f, order: 0);
                    Box(thing, 0.9f, 0.9f);
                }
                things.SetActive(false);
            }
            var forCloud = Obj("things_for_cloud", root, 0, -20f);
            for (int k = 1; k <= CafeLostThings; k++)
            {
                var item = Obj("thing_" + k, forCloud.transform);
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
                var client = Obj(name, pool.transform, -1.69f, -1.25f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("find_idle", 1f, loop: true).State("joy", 1.5f, next: "find_idle").State("sad", 1.5f, next: "find_idle")
                    .On("Char_walk_out", "walk").On("Char_find_idle", "find_idle").On("Char_joy", "joy").On("Char_sad", "sad"));
                Sprite(Obj("given_thing", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.6f, 0).transform), "given_thing", 0.9f, 0.9f, "Characters", 12).sprite = null;
                Obj("lost_things", CafeCloud(client.transform, 1.4f, 2.2f));
                var patience = Obj("patience_bar", client.transform);
                Sprite(Obj("frame", patience.transform), "patience_frame", 2f, 0.3f, "Characters", 22);
                Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.25f, "Characters", 23);
                patience.transform.localScale = Vector3.zero;
                client.AddComponent<AnimalCafeFindBehavior>();
                client.SetActive(false);
            }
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
        const int CafeProducts = 7;

        /// <summary>A machine of the cafe bar, off screen at first: its menu of icons, the tray where the product comes out, its light.</summary>
        static Transform CafeMachine(Transform machines, string kind, float x, float y)
        {
            var machine = Obj(kind + "_machine", machines, x, y);
            Sprite(machine, kind + "_machine", 2.6f, 2.4f, order: 2);
            var menu = Obj(kind + "_menu_list", machine.transform, 1.2f, 0.9f);
            menu.transform.localScale = Vector3.one * 0.3f;
            for (int k = 1; k <= CafeProducts; k++)
            {
                var icon = Obj(kind + "_" + k, menu.transform);
                Sprite(icon, "menu_" + kind + "_" + k, 2f, 2f, order: 5);
                Box(icon, 2f, 2f).enabled = false;
                icon.SetActive(false);
            }
            var tray = Obj("tray_placeholder", machine.transform);
            Obj("start", tray.transform, 0.3f, -0.9f);
            Obj("end", tray.transform, 1.3f, -0.9f);
            var light = Obj("light", machine.transform);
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
            Animator(rootObject, new RuntimeAnimatorController().State("far", 1f, loop: true).State("near", 1f, loop: true)
                .On("Bg_move_approach", "near").On("bg_move_retraction", "far"));
            var root = rootObject.transform;
            Sprite(Obj("background", root), "cafe_feeding_background", 18f, 10f, "Background");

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
            CafeMachine(machines, "dessert", -10.83f, -4.33f);
            var coffeeMachine = CafeMachine(machines, "coffee", 10.28f, -4.49f);
            Obj("coffee", coffeeMachine, 1.3f, -0.3f).AddComponent<ParticleSystem>();

            var salvers = Obj("active_salvers", root);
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
            Sprite(Obj("coin", root, 0, -20f), "coin", 0.5f, 0.5f);
            Obj("coin_holder", Obj("table_centrall", root, 0.4f, -2f).transform);
            var table = Obj("table_test_left", root, 0.4f, -2f);
            Sprite(Obj("table_cloth", table.transform), "table_cloth", 5f, 1f, order: -14);
            var chairs = Obj("target_chairs", table.transform);
            var chairList = new List<GameObject>();
            foreach (var (side, x) in new[] { ("left", -2.2f), ("right", 2.15f) })
            {
                var chair = Obj("client_chair_" + side, chairs.transform, x, 0.2f);
                Sprite(Obj("chair_" + side + "_img", chair.transform), "chair_" + side, 1f, 1.6f, order: -15);
                chairList.Add(chair);
            }
            Obj("servicedClients", root);
            var trash = Obj("trash", root, 5.5f, -2.5f);
            Animator(trash, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("Left_throw", 1f, next: "idle").State("Right_throw", 1f, next: "idle")
                .On("Left_throw", "Left_throw").On("Right_throw", "Right_throw"));
            Sprite(Obj("bin", trash.transform), "trash_bin", 1f, 1.2f, order: 2);
            Sprite(Obj("lid", trash.transform), "trash_lid", 1f, 0.3f, order: 3);
            Sprite(Obj("thrown", trash.transform), "thrown", 0.5f, 0.5f, order: 1).sprite = null;

            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "client_rabbit", "client_squirrel", "client_hedgehog" })
            {
                var client = Obj(name, pool.transform, -10.5f, 2.41f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 0.8f, 1.4f, "Characters", 10);
                Box(character, 0.8f, 1.4f);
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("sit", 1f, loop: true).State("sit_on_chair_joy", 1.2f, next: "sit").State("sit_on_chair_sad", 1.2f, next: "sit")
                    .State("sad", 1.2f, next: "idle").State("eating_idle", 1f, next: "sit").State("drinking_idle", 1f, next: "sit")
                    .State("take_dessert", 1f, next: "sit").State("take_coffee_test", 1f, next: "sit").State("throw_order", 1f, next: "sit")
                    .On("Char_move_to_target", "walk").On("Char_idle", "idle").On("Char_idle_sit", "sit").On("Char_idle_joy", "sit_on_chair_joy")
                    .On("Char_idle_sad", "sad").On("Char_idle_eating", "eating_idle").On("Char_idle_drinking", "drinking_idle")
                    .On("Char_take_dessert", "take_dessert").On("Char_take_coffee", "take_coffee_test").On("Char_throw_product", "throw_order"));
                Sprite(Obj("2324_10", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.4f, 0).transform), "in_hand", 0.5f, 0.5f, "Characters", 12).sprite = null;
                var staff = CafeCloud(client.transform, 1f, 1.6f);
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
                var patience = Obj("patience_bar", client.transform, 0, 1.1f);
                Sprite(Obj("frame", patience.transform), "patience_frame", 2f, 0.3f, "Characters", 22);
                Sprite(Obj("back", patience.transform), "patience_back", 2f, 0.25f, "Characters", 22);
                Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.25f, "Characters", 23);
                patience.transform.localScale = Vector3.zero;
                Obj("coin_pos", client.transform, 0, -0.5f);
                client.AddComponent<AnimalFeedingBehavior>();
                client.SetActive(false);
            }
            var spawner = pool.AddComponent<FeedingClientsSpawner>();
            Set(spawner, "_trash", trash);
            Set(spawner, "_chairs", chairList);
        }
    }
}
