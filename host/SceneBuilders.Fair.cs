/*
 * Builds the object hierarchies for four fair scenes: a find game, a feeding counter, a cake
 * sorter and a kitchen. Each builder places the camera first, lays a 17.8 by 10 background sprite,
 * creates named objects with sprites, colliders and animators, and then attaches a controller
 * component. Transforms and sprites are passed to those controllers through Set, using string
 * field names, so the objects must exist before each Set call. The static name arrays drive both
 * object names and sprite names. CakeLayer and Prints are shared by the sorter and the kitchen,
 * and each call builds new objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>
        /// Each name is paired with "fair_" plus its lowercase form, e.g. "lemonSoda" becomes
        /// "fair_lemonsoda".
        /// </summary>
        static readonly string[] FairItems = { "hippyCake", "lollipop", "hippoSurprise", "hippoBar", "hippoChocolate", "lemonSoda", "mojitoSoda" };

        /// <summary>A passer-by of the fair: an animator and the sprite order controller on its root, its body below.</summary>
        static Transform Passerby(string name, Transform parent)
        {
            // The root sits at y -2.2, the same base height as the walk points built in FairFind.
            var walker = Obj(name, parent, 0, -2.2f);
            Sprite(Obj("body", walker.transform), name, 1.4f, 2.6f, "Characters", 1);
            // Two looping states, each reached through a name of its own: "walking" leads to
            // walk_footOUT and "idle" leads to idle.
            Animator(walker, new RuntimeAnimatorController().State("walk_footOUT", 1f, loop: true).State("idle", 1f, loop: true)
                .On("walking", "walk_footOUT").On("idle", "idle"));
            // The controller is given an empty list for this field instead of being left without
            // one.
            Set(walker.AddComponent<SpriteOrderAndLayerController>(), "_ignoredParts", new List<Transform>());
            return walker.transform;
        }

        /// <summary>Fair find: seven pools of hidden sweets and drinks ("fair_lemonsoda_1"...), their logos, and the passers-by.</summary>
        static void FairFind()
        {
            Camera();
            Sprite(Obj("Fair"), "fair_background", 17.8f, 10f, "Background");
            var controller = Obj("FairFindController").AddComponent<FairFindController>();

            var walkers = Obj("Customers");
            // Eight passers-by are built, but only five walk points.
            for (int i = 1; i <= 8; i++) Passerby("Passerby_" + i, walkers.transform);
            var path = Obj("Positions");
            // x runs from -9 to 9 in steps of 4.5, and odd points are raised by 0.2; for example,
            // i = 3 gives (4.5, -2.0).
            for (int i = 0; i < 5; i++) Obj("Point_" + i, path.transform, -9f + 4.5f * i, -2.2f + (i % 2) * 0.2f);
            Set(controller, "_customersParent", walkers.transform);
            Set(controller, "_positionsPoolParent", path.transform);

            // The position lambda takes t and k: x = -4.5 + ((t + 2k) mod 7) × 1.5 and y = 2.2 −
            // 1.7k, plus 0.3 when t is odd. For example, t = 1 and k = 1 give (3 mod 7) × 1.5 −
            // 4.5 = 0 and 2.2 − 1.7 + 0.3 = 0.8. The 2k shift moves each row's columns sideways.
            FindItems(controller, FairItems.Select(i => (i, "fair_" + i.ToLower())).ToArray(), 3, 0.6f, "Closest",
                (t, k) => new Vector2(-4.5f + (t + 2 * k) % 7 * 1.5f, 2.2f - k * 1.7f + (t % 2) * 0.3f), new Vector2(1, 1), new Vector2(-55, 130), false);
        }

        /// <summary>
        /// Three names each; shelf objects, cups, tray images and wish icons are all named from
        /// these arrays, so renaming an entry renames every one of them together.
        /// </summary>
        static readonly string[] Candies = { "chocolate", "strawberry", "mint" };
        static readonly string[] Lollipops = { "red", "green", "yellow" };

        /// <summary>Fair feeding: under "FairFeeding" the lollipop and candy shelves, the candy cups, the tray, the walkers and the pool of clients.</summary>
        static void FairFeeding()
        {
            Camera();
            var root = Obj("FairFeeding").transform;
            Sprite(Obj("background", root), "fair_feeding_background", 17.8f, 10f, "Background");

            var lollipops = Obj("lollipops_container", root, -6f, -3.2f);
            for (int i = 0; i < Lollipops.Length; i++)
            {
                // Sticks sit at -1, 0 and 1 relative to the container at x -6.
                var lollipop = Obj("lollipop_stick_" + Lollipops[i], lollipops.transform, -1f + i, 0);
                lollipop.transform.localScale = Vector3.one * 0.4f;
                Sprite(lollipop, "lollipop_" + Lollipops[i], 1.5f, 2.5f, order: 10);
                // The collider is added but disabled at build time.
                Box(lollipop, 1.5f, 2.5f).enabled = false;
            }
            var candies = Obj("candy_container", root, -2.8f, -3.4f);
            var cups = Obj("candy_cup_prefab", root, -2.8f, -1.9f);
            for (int i = 0; i < Candies.Length; i++)
            {
                // Candies and cups use the same offsets (-0.9, 0, 0.9), so each cup stands 1.5
                // above its candy, because the containers are at y -3.4 and -1.9.
                var candy = Obj(Candies[i] + "_candies", candies.transform, -0.9f + 0.9f * i, 0);
                candy.transform.localScale = Vector3.one * 0.71f;
                Sprite(candy, Candies[i] + "_candies", 1.1f, 1.1f, order: 10);
                Box(candy, 1.1f, 1.1f).enabled = false;
                var cup = Obj("cup_" + Candies[i] + "_prefab", cups.transform, -0.9f + 0.9f * i, 0);
                cup.transform.localScale = Vector3.one * 0.3f;
                Sprite(Obj("cup", cup.transform), "candy_cup_" + Candies[i], 2f, 2.4f, order: 11);
                // Cup parts are ordered cup 11, bottom 12, and shelf items are at 10, so a cup's
                // bottom draws over its body.
                Sprite(Obj("bottom", cup.transform, 0, -1f), "candy_cup_bottom", 2f, 0.4f, order: 12);
                // A bare ParticleSystem is placed 1.2 above each cup, with no further settings
                // made here.
                Obj("sugar", cup.transform, 0, 1.2f).AddComponent<ParticleSystem>();
            }

            var tray = Obj("tray_prefab", root, 0.6f, -2.53f);
            tray.transform.localScale = Vector3.one * 0.8f;
            Sprite(tray, "fair_tray", 2.6f, 0.8f, order: 20);
            // The tray collider is 1.0 tall, while its sprite is 0.8 tall.
            Box(tray, 2.6f, 1f);
            // lollipop_target and Lollipop_holder share the same local position (0.6, 0.4).
            Obj("lollipop_target", tray.transform, 0.6f, 0.4f);
            var candyHolder = Obj("Candies_holder", tray.transform, -0.6f, 0.4f);
            // One hidden tray image per candy and per lollipop, at order 21, just above the tray's
            // 20.
            foreach (var c in Candies) { var img = Obj("Image_cup_" + c, candyHolder.transform); Sprite(img, "tray_cup_" + c, 0.8f, 0.8f, order: 21); img.SetActive(false); }
            var lollipopHolder = Obj("Lollipop_holder", tray.transform, 0.6f, 0.4f);
            foreach (var l in Lollipops) { var img = Obj("Image_lollipop_" + l, lollipopHolder.transform); Sprite(img, "tray_lollipop_" + l, 0.5f, 0.9f, order: 21); img.SetActive(false); }

            var walkers = Obj("Rand_ckients_on_background", root);
            var wayPoints = Obj("WayPoints", walkers.transform);
            // Waypoints run right to left at y 2.6: start 11, middle 0, end -11.
            foreach (var (name, x) in new[] { ("start", 11f), ("middle", 0f), ("end", -11f) }) Obj(name, wayPoints.transform, x, 2.6f);
            var walkerList = new List<Transform>();
            for (int i = 1; i <= 3; i++)
            {
                // Walkers begin at the start waypoint's position and are deactivated before being
                // listed for the spawner.
                var walker = Obj("Walker_" + i, walkers.transform, 11f, 2.6f);
                Sprite(walker, "fair_walker_" + i, 0.8f, 1.4f, "Background", 2);
                Animator(walker, new RuntimeAnimatorController().State("walk", 1f, loop: true));
                walker.SetActive(false);
                walkerList.Add(walker.transform);
            }
            var randomWalkers = walkers.AddComponent<RandomClientsSpawner>();
            Set(randomWalkers, "_clients", walkerList);
            Set(randomWalkers, "_wayPointsHolder", wayPoints.transform);

            Obj("serviced_client", root);
            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "Bunny", "Fox", "Bear" })
            {
                // x 12.5 lies beyond the background's right edge at 8.9 (half of 17.8).
                var client = Obj(name, pool.transform, 12.5f, 1.25f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 0.6f, 0.9f, "Characters", 10);
                // joy and sad each last 1.5 and then fall back to idle through next.
                Animator(character, new RuntimeAnimatorController().State("walk", 1f, loop: true).State("idle", 1f, loop: true)
                    .State("joy", 1.5f, next: "idle").State("sad", 1.5f, next: "idle")
                    .On("Set_char_idle", "idle").On("Set_char_joy", "joy").On("Set_char_sad", "sad").On("Set_char_walk", "walk"));
                var helper = Obj("helper_cloud", client.transform, 0.35f, 0.65f);
                var cloud = Obj("cloud_wish_char", helper.transform);
                // The cloud animator toggles between two looping states, hidden and shown, through
                // cloud_wish_show and cloud_wish_hide.
                Animator(cloud, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                    .On("cloud_wish_show", "shown").On("cloud_wish_hide", "hidden"));
                var cloudBase = Obj("cloud_base", cloud.transform);
                Sprite(cloudBase, "cloud_wish", 0.8f, 0.5f, "Characters", 20);
                // The escape in this name is part of the built string; writing a plain letter here
                // instead would produce a different name.
                var staff = Obj("staff_\u0441ontainer", cloudBase.transform);
                var wishedCandies = Obj("candies_container", staff.transform, -0.15f, 0);
                // Wish icons sit at order 21, above the cloud base's 20, with candies on the left
                // (-0.15) and lollipops on the right (0.15).
                foreach (var c in Candies) Sprite(Obj("icon_cloud_candies_" + c, wishedCandies.transform), "icon_candies_" + c, 0.25f, 0.25f, "Characters", 21);
                var wishedLollipops = Obj("lollipop_container", staff.transform, 0.15f, 0);
                foreach (var l in Lollipops) Sprite(Obj("icon_lollipop_" + l, wishedLollipops.transform), "icon_lollipop_" + l, 0.15f, 0.3f, "Characters", 21);
                // The cloud helper is hidden, and the client itself is inactive by the end of the
                // loop.
                helper.SetActive(false);
                PatienceBar(client.transform, 0.6f, false);
                client.AddComponent<FairFeedingClient>();
                client.SetActive(false);
            }
            pool.AddComponent<FairFeedingSpawner>();
            Obj("FairFeedingController").AddComponent<FairFeedingController>();
        }

        static readonly string[] CakeIngredients = { "raspberry", "strawberry", "blueberry", "pineapple" };

        /// <summary>One cake layer: the corn sprite, its ingredients (hidden), its cream and the cream's outline.</summary>
        static GameObject CakeLayer(string name, Transform parent, float x, float y, int order, float width = 2f)
        {
            // Sizes scale with width: at width 2 the corn is 2×0.5, each ingredient 1.6×0.3, and
            // the cream and outline 2×0.6.
            var layer = Obj(name, parent, x, y);
            Sprite(layer, "corn_white", width, width * 0.25f, "Characters", order);
            var ingredients = Obj("Ingredients", layer.transform, 0, 0.1f);
            foreach (var i in CakeIngredients)
            {
                var piece = Obj(i, ingredients.transform);
                // Orders within a layer are: corn at order, cream +1, outline +2, ingredients +3.
                // Callers step layers by 5, e.g. 31..34 and then 36..39, so one layer's parts stay
                // below the next layer's corn.
                Sprite(piece, "cake_" + i, width * 0.8f, width * 0.15f, "Characters", order + 3);
                piece.SetActive(false);
            }
            var cream = Obj("Cream", layer.transform, 0, 0.05f);
            Sprite(cream, "cream", width, width * 0.3f, "Characters", order + 1);
            cream.SetActive(false);
            var outline = Obj("CreamOutline", layer.transform, 0, 0.05f);
            Sprite(outline, "cream_outline", width, width * 0.3f, "Characters", order + 2);
            outline.SetActive(false);
            return layer;
        }

        /// <summary>
        /// Five blank sprites named print_1 to print_5, each 2×0.6. A new list is made on every
        /// call, so the sorter and kitchen controllers get separate lists.
        /// </summary>
        static List<UnityEngine.Sprite> Prints()
        {
            var prints = new List<UnityEngine.Sprite>();
            for (int i = 1; i <= 5; i++) prints.Add(Blank("print_" + i, 2f, 0.6f));
            return prints;
        }

        /// <summary>Fair sorter: the customers ("char_..."), the counter with the plate and the cake, the walk points and the animals behind.</summary>
        static void FairSorter()
        {
            Camera();
            Sprite(Obj("Fair"), "fair_sorter_background", 17.8f, 10f, "Background");
            var controller = Obj("FairSorterController").AddComponent<FairSorterController>();

            var points = Obj("Points");
            // Start and End share (-11, -1), and customers are also created there; Final_point at
            // x -3.5 is the only other stop.
            Obj("Start_point", points.transform, -11f, -1f);
            Obj("Final_point", points.transform, -3.5f, -1f);
            Obj("End_point", points.transform, -11f, -1f);

            var customers = Obj("Customers");
            foreach (var name in new[] { "char_dog_dad", "char_cat_mom", "char_pig_kid" })
            {
                var customer = Obj(name, customers.transform, -11f, -1f);
                Box(customer, 1.8f, 3f);
                var character = Obj("character", customer.transform);
                Sprite(character, name, 1.8f, 3f, "Characters", 5);
                Animator(character, new RuntimeAnimatorController().State("walk", 1f, loop: true).State("wait_order", 2f, loop: true).State("joy", 1.2f, next: "wait_order")
                    .On("wait_order", "wait_order").On("receive_order", "joy"));
                // A chain of three empty objects, with the middle one offset by (0.6, 0.2).
                Obj("stuff_ctrlr", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.6f, 0.2f).transform);
                var helper = Obj("Helper_clouds", customer.transform, 2f, 2.3f);
                var clouds = Obj("Clouds", helper.transform);
                // For negative cx the y is −1.1 − cx: cloud_middle (-0.8) gets y -0.3, and
                // cloud_small (-1.1) gets y 0, the same as cloud_main. Heights are 0.8 of their
                // size, e.g. 2.4×1.92 for the main cloud.
                foreach (var (part, cx, size) in new[] { ("cloud_main", 0.3f, 2.4f), ("cloud_middle", -0.8f, 0.5f), ("cloud_small", -1.1f, 0.25f) })
                    Sprite(Obj(part, clouds.transform, cx, cx < 0 ? -1.1f - cx : 0), part, size, size * 0.8f, "Characters", 30);
                var cake = Obj("Cake", Obj("Orders", helper.transform, 0.3f, -0.4f).transform);
                // The order cake has four hidden layers of width 1, 0.2 apart, with orders 31, 36,
                // 41 and 46, all above the clouds' 30.
                for (int l = 0; l < 4; l++) CakeLayer("Layer_" + l, cake.transform, 0, l * 0.2f, 31 + 5 * l, 1f).SetActive(false);
            }
            Set(controller, "_customers", customers.transform);
            Set(controller, "_points", points.transform);

            var plate = Obj("Plate", null, 1.5f, -2.9f);
            Sprite(plate, "plate", 2.6f, 0.5f, "Characters", 1);
            var counterCake = Obj("cake", null, 1.5f, -2.6f);
            Box(counterCake, 2.2f, 1.8f);
            // The counter cake has four hidden layers of width 2, 0.45 apart, with orders 10 to 25
            // plus offsets, drawn above the plate's order 1.
            for (int l = 0; l < 4; l++) CakeLayer("Layer_" + l, counterCake.transform, 0, l * 0.45f, 10 + 5 * l).SetActive(false);
            Set(controller, "_plate", plate.transform);
            Set(controller, "_cake", counterCake.transform);
            Set(controller, "prints", Prints());
            Set(controller, "whiteCornSprite", Blank("corn_white", 2f, 0.5f));
            Set(controller, "blackCornSprite", Blank("corn_black", 2f, 0.5f));
            // Each animal's Animator result is passed straight to Set under the paired field name.
            foreach (var (field, name, x) in new[] { ("_leoPapaAnimator", "LeoPapa", 6f), ("_pumaMamaAnimator", "PumaMama", 7.5f) })
            {
                var animal = Obj(name, null, x, 0.5f);
                Sprite(animal, name, 1.4f, 2.4f, "Background", 2);
                Set(controller, field, Animator(animal, new RuntimeAnimatorController().State("idle", 2f, loop: true)));
            }
        }

        static readonly string[] Creams = { "CREAM_GREEN", "CREAM_PURPLE", "CREAM_WHITE", "CREAM_BLACK" };

        /// <summary>Fair kitchen: the corn piles (five each, one more than a four-layer order takes: the kitchen reads the pile's first corn after the last), the creams, the ingredients, the table, the prints panel and the recipe card.</summary>
        static void FairCooking()
        {
            Camera();
            Sprite(Obj("Kitchen"), "fair_kitchen_background", 17.8f, 10f, "Background");
            var controller = Obj("FairSorterCookingRemadeController").AddComponent<FairSorterCookingRemadeController>();

            foreach (var (field, colour, x) in new[] { ("_whiteCornsParent", "white", -6.5f), ("_blackCornsParent", "black", -3.8f) })
            {
                var pile = Obj("corns_" + colour, null, x, -3f);
                for (int c = 0; c < 5; c++)
                {
                    // Corns stack downward at y 1.2, 0.8, 0.4, 0 and -0.4, with base orders 10
                    // down to 6, so the top corn gets the highest base order.
                    var corn = CakeLayer("corn_" + colour + "_" + (c + 1), pile.transform, 0, 1.2f - c * 0.4f, 10 - c, 2f);
                    // The white sprite that CakeLayer assigned is replaced with a blank of this
                    // pile's colour.
                    corn.GetComponent<SpriteRenderer>().sprite = Blank("corn_" + colour, 2f, 0.5f);
                    Box(corn, 2f, 0.5f);
                    // The cream collider matches the cream height at width 2 (2 × 0.3 = 0.6) and
                    // starts disabled.
                    Box(corn.transform.Find("Cream").gameObject, 2f, 0.6f).enabled = false;
                }
                Set(controller, field, pile.transform);
            }

            var creams = Obj("Creams", null, 5.5f, 1.5f);
            for (int i = 0; i < Creams.Length; i++)
            {
                // Creams sit at x 4, 5, 6 and 7; sprite names are the lowercase forms, e.g.
                // "cream_green".
                var cream = Obj(Creams[i], creams.transform, -1.5f + i, 0);
                Sprite(cream, Creams[i].ToLower(), 0.8f, 1.4f, "Characters", 5);
                Box(cream, 0.8f, 1.4f);
                var outline = Obj("Image_Outline", cream.transform);
                Sprite(outline, "cream_outline", 0.9f, 1.5f, "Characters", 4);
                // The outline is active but scaled to zero, so it is not visible.
                outline.transform.localScale = Vector3.zero;
            }
            Set(controller, "_creamsParent", creams.transform);
            var ingredients = Obj("Ingredients", null, 5.5f, -1.5f);
            for (int i = 0; i < CakeIngredients.Length; i++)
            {
                // For example, "raspberry" gives the object "INGREDIENT_RASPBERRY" and the sprite
                // "ingredient_raspberry".
                var name = "INGREDIENT_" + CakeIngredients[i].ToUpper();
                var box = Obj(name, ingredients.transform, -1.5f + i, 0);
                Sprite(box, name.ToLower(), 0.9f, 0.9f, "Characters", 5);
                Box(box, 0.9f, 0.9f);
            }
            Set(controller, "_ingridientsParent", ingredients.transform);
            Set(controller, "_tableStarting", Obj("TableStarting", null, 0f, -2.4f).transform);

            var printsBg = Obj("PrintsBackground", null, 0, 0);
            // The value passed to Set is whatever Sprite returns for the full-screen panel at
            // order 50; the prints draw above it at 60.
            Set(controller, "_printsBg", Sprite(printsBg, "prints_background", 17.8f, 10f, "Foreground", 50));
            Box(printsBg, 17.8f, 10f);
            var prints = Obj("Prints");
            for (int i = 1; i <= 5; i++)
            {
                // Prints sit at x -4, -2, 0, 2 and 4.
                var print = Obj("Print_" + i, prints.transform, -4f + 2f * (i - 1), 0);
                Sprite(print, "print_" + i, 1.6f, 1.6f, "Foreground", 60);
                Box(print, 1.6f, 1.6f);
            }
            Set(controller, "_printsHolder", prints.transform);
            Set(controller, "_prints", Prints());

            // y 7.5 places the table above the background's top edge at 5.
            var helper = Obj("HelperTable", null, 0, 7.5f);
            Sprite(helper, "helper_table", 4f, 2.4f, "Characters", 20);
            var images = Obj("Images", helper.transform, 0, -0.6f);
            for (int l = 0; l < 4; l++)
            {
                var layer = CakeLayer("Layer_" + l, images.transform, 0, l * 0.3f, 21 + 5 * l, 1.4f);
                // The corn is made fully transparent rather than inactive.
                layer.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
                foreach (Transform part in layer.transform)
                {
                    part.gameObject.SetActive(true);
                    // The true argument also returns sprites on inactive objects. Parts that
                    // CakeLayer hid are switched on here, so every sprite below the layer ends up
                    // active and fully transparent.
                    foreach (var sprite in part.GetComponentsInChildren<SpriteRenderer>(true)) { sprite.gameObject.SetActive(true); sprite.color = new Color(1, 1, 1, 0); }
                }
            }
            Set(controller, "_helperTable", helper.transform);
            Set(controller, "_whiteCornSprite", Blank("corn_white", 2f, 0.5f));
            Set(controller, "_blackCornSprite", Blank("corn_black", 2f, 0.5f));
        }
    }
}
