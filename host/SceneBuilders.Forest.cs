using System.Collections.Generic;
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        static readonly string[] ForestFoods = { "meatburger", "greenburger", "panini", "sausageburger" };
        static readonly string[] ForestJuices = { "apple", "kiwi", "orange" };

        /// <summary>Forest feeding: the counter (baskets, thermoses, trays) that drops in, the rugs and start points, and the customers with their clouds.</summary>
        static void ForestFeeding()
        {
            Camera();
            Sprite(Obj("Forest"), "forest_feeding_background", 40f, 10f, "Background");
            var controller = Obj("ForestController").AddComponent<ForestController>();

            var counter = Obj("FoodAsortment", null, 0, 8f);
            Sprite(counter, "food_counter", 16f, 2.2f, "Characters", 100);
            var trays = Obj("tray_pool", counter.transform, 0, -0.4f);
            Box(trays, 2.6f, 1f);
            for (int t = 1; t <= 3; t++)
            {
                var tray = Obj("tray_" + t, trays.transform);
                Sprite(tray, "forest_tray", 2.6f, 0.7f, "Characters", 105);
                Box(tray, 2.6f, 0.9f);
                var light = Obj("tray_illumination", tray.transform);
                Sprite(light, "tray_illumination", 2.8f, 0.9f, "Characters", 104);
                light.SetActive(false);
                var places = Obj("order_places", tray.transform);
                Obj("traypoint_1", places.transform, -0.6f, 0.2f);
                Obj("traypoint_2", places.transform, 0.6f, 0.2f);
                tray.SetActive(false);
            }
            foreach (var (basketName, foods, x) in new[] { ("meat_green_basket", new[] { ("MeatBurger", "meatburger"), ("GreenBurger", "greenburger") }, -6f), ("panini_sausage_basket", new[] { ("Panini", "panini"), ("SausageBurger", "sausageburger") }, -3.2f) })
            {
                var basket = Obj(basketName, counter.transform, x, 0);
                Sprite(basket, basketName, 2.4f, 1.4f, "Characters", 101);
                for (int i = 0; i < 2; i++)
                {
                    var (tap, food) = foods[i];
                    var bx = -0.6f + 1.2f * i;
                    var pool = Obj("food_" + food + "_pool", basket.transform, bx, 0);
                    for (int k = 0; k < 3; k++) { var item = Obj("food_" + food, pool.transform); Sprite(item, "food_" + food, 0.8f, 0.6f, "Characters", 103); item.SetActive(false); }
                    Sprite(Obj(tap + "cap", basket.transform, bx, 0.5f), "basket_cap", 1.1f, 0.3f, "Characters", 106);
                    var collider = Obj(tap, basket.transform, bx, 0);
                    Box(collider, 1.1f, 1.2f);
                }
            }
            for (int j = 0; j < ForestJuices.Length; j++)
            {
                var juice = ForestJuices[j];
                var thermos = Obj(juice + "_thermos", counter.transform, 3.5f + 1.6f * j, 0);
                Sprite(thermos, juice + "_thermos", 1.2f, 1.8f, "Characters", 101);
                Box(thermos, 1.2f, 1.8f);
                var fall = Obj("fall_of_juice", thermos.transform, 0, -0.4f);
                Sprite(fall, "fall_of_juice_" + juice, 0.2f, 0.6f, "Characters", 102);
                fall.SetActive(false);
                Sprite(Obj("juice_in_glass", Obj("glass", thermos.transform, 0, -0.8f).transform), "juice_in_glass", 0.4f, 0.5f, "Characters", 103);
                Obj("thermos_button", thermos.transform, 0, 0.6f);
                var pool = Obj(juice + "_juice_pool", thermos.transform, 0, -0.8f);
                for (int k = 0; k < 3; k++) { var glass = Obj(juice + "_juice", pool.transform); Sprite(glass, juice + "_juice", 0.4f, 0.6f, "Characters", 103); glass.SetActive(false); }
            }
            Set(controller, "_foodAsortment", counter.transform);

            var starts = Obj("StartPoints");
            var rugs = Obj("SittingPoints");
            for (int i = 0; i < 3; i++)
            {
                Obj("start_" + i, starts.transform, i % 2 == 0 ? -12f : 12f, -2f);
                Sprite(Obj("rug_" + i, rugs.transform, -4f + 4f * i, -2.2f), "rug", 2f, 0.6f, "Background", 2);
            }
            Set(controller, "_startPointsPool", starts);
            Set(controller, "_sittinPointsPool", rugs);

            var customers = new List<ForestFeedingCustomer>();
            var all = Obj("Customers");
            foreach (var name in new[] { "Bear", "Fox", "Hedgehog", "Rabbit" })
            {
                var customer = Obj(name, all.transform, -12f, -2f);
                customer.tag = "customer";
                Box(customer, 1.6f, 2.6f);
                var character = Obj("character", customer.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                Animator(character, new RuntimeAnimatorController()
                    .State("walk_foot", 1f, loop: true).State("walk_talk_foot", 1f, loop: true).State("idle_sit", 2f, loop: true)
                    .State("forest_eating", 2f, next: "idle_sit").State("forest_drinkin", 2f, next: "idle_sit")
                    .State("sit_on_chair_joy", 1.5f, next: "idle_sit").State("sit_on_chair_sad", 1.5f, next: "idle_sit")
                    .On("Char_sit", "idle_sit").On("idle_sit", "idle_sit").On("eat_food", "forest_eating").On("drink_juice", "forest_drinkin")
                    .On("char_joy", "sit_on_chair_joy").On("Char_sad_on_chair", "sit_on_chair_sad").On("Char_walk_out", "walk_foot"));
                var hand = Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.5f, 0.3f);
                Sprite(Obj("a_0013", hand.transform), "hand", 0.3f, 0.3f, "Characters", 12);
                Sprite(Obj("dishes_11", hand.transform), "dishes", 0.3f, 0.3f, "Characters", 13);
                var helper = Obj("helper_cloud", customer.transform, 1.4f, 2.2f);
                var cloud = Obj("cloud_wish_char", Obj("switcher", helper.transform).transform);
                Animator(cloud, new RuntimeAnimatorController().State("shown", 1f, loop: true).State("hidden", 1f, loop: true).On("cloud_wish_hide", "hidden"));
                var cloudBase = Obj("cloud_base", cloud.transform);
                Sprite(cloudBase, "cloud_wish", 1.8f, 1.2f, "Characters", 30);
                var staff = Obj("staff_\u0441ontainer", cloudBase.transform);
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
                patience.transform.localScale = Vector3.zero;
                Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.3f, "Characters", 33);
                Obj("tray_place", customer.transform, 0.9f, -0.4f);
                var script = character.AddComponent<ForestFeedingCustomer>();
                Set(script, "_forestFeedingController", controller);
                customers.Add(script);
            }
            Set(controller, "_customerPool", customers);
        }
    }
}
