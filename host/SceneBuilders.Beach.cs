/*
 * Builds the three beach scenes in code. Each builder makes a camera and background, adds the
 * scene's controller component, creates the named hierarchy the controller works with, and hands
 * pieces of it over through Set by member name. BeachFind leaves its hidden items to the shared
 * FindItems helper. BeachFeeding lays out the icebox, fruit box, tray, waypoints and the customers
 * made by FeedingCustomer. BeachSorter lays out the ice cream bar, whose parts and the customers'
 * orders both come from IceCreamParts. The string arrays above each builder drive object, sprite
 * and member names, so one entry feeds several names at once.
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
        /// Seven types; each row of the find grid below holds each type once.
        /// </summary>
        static readonly string[] BeachItems = { "ball", "bucket", "circle", "hat", "shell", "ship", "shovel" };

        /// <summary>Beach find: seven pools of hidden beach items ("beach_ball_1"...), the panel of their logos, and the dolphins.</summary>
        static void BeachFind()
        {
            Camera();
            Sprite(Obj("Beach"), "beach_background", 17.8f, 10f, "Background");

            var dolphins = new List<Transform>();
            // Two dolphins at the left and right edges, each with a body child that idles and
            // returns to idle after its 2-second clip.
            foreach (var x in new[] { -11f, 11f })
            {
                var dolphin = Obj("Dolphin", null, x, 3.4f);
                var body = Obj("delfin", dolphin.transform);
                Sprite(body, "dolphin", 1.5f, 0.8f, "Background", 1);
                Animator(body, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("delfin 0001", 2f, next: "idle"));
                dolphins.Add(dolphin.transform);
            }
            Set(Obj("Dolphins").AddComponent<DolphinsController>(), "_dolphinsOnScene", dolphins);

            var controller = Obj("BeachFindController").AddComponent<BeachFindController>();
            // A 7 x 4 grid of spots, mixed so that each type's spots lie apart.
            FindItems(controller, BeachItems.Select(i => (i, "beach_" + i)).ToArray(), 4, 0.8f, "Default",
                (t, k) => new Vector2(-7f + (t + 3 * k) % 7 * 2.3f, 2f - k * 1.9f + (t % 2) * 0.4f), new Vector2(0, 1), new Vector2(153, 70), true);
        }

        /// <summary>
        /// Each entry makes the shelf name FOOD_DRINK_ORANGE, its lower-case sprite, and the member
        /// name drinkOrange from the first letter plus the lower-cased rest.
        /// </summary>
        static readonly string[] BeachDrinks = { "ORANGE", "RED", "YELLOW", "GREEN" };
        /// <summary>
        /// Fruits follow the same rule: DARKBLUE gives FOOD_FRUIT_DARKBLUE and fruitDarkblue.
        /// </summary>
        static readonly string[] BeachFruits = { "BROWN", "DARKBLUE", "GREEN", "ORANGE", "PINK", "STRANGE" };

        /// <summary>A feeding customer: its collider, "character" (animator, hand), and the cloud with one order icon per food.</summary>
        static Transform FeedingCustomer(string name, Transform parent, float x, float y, IEnumerable<string> foods)
        {
            var customer = Obj(name, parent, x, y);
            // The collider is on the customer root, sized like the character sprite.
            Box(customer, 1.6f, 2.6f);
            var character = Obj("character", customer.transform);
            Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
            // Each trigger has the name of the state it starts. drink and eat play their named
            // clips for 2 seconds and settle to idle_sit, while dont_receive goes back to walk.
            Animator(character, new RuntimeAnimatorController()
                .State("walk", 1f, loop: true).State("idle_sit", 2f, loop: true)
                .State("drink", 2f, next: "idle_sit", clip: "Anim_Drinking").State("eat", 2f, next: "idle_sit", clip: "Anim_Eating")
                .State("dont_receive", 1f, next: "walk")
                .On("idle_sit", "idle_sit").On("drink", "drink").On("eat", "eat").On("dont_receive", "dont_receive").On("walk", "walk"));
            // An empty hand at the end of the Telo/Ruka_2 chain, offset (0.5, 0.2) from the body.
            Obj("hand", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.5f, 0.2f).transform);
            Sprite(Obj("shadow", customer.transform, 0, -1.3f), "shadow", 1.4f, 0.3f, "Characters", 1);
            var helper = Obj("Helper_clouds", customer.transform, 1.2f, 1.8f);
            var clouds = Obj("Clouds", helper.transform);
            foreach (var (part, cx, size) in new[] { ("cloud_main", 0.3f, 1.6f), ("cloud_middle", -0.5f, 0.4f), ("cloud_small", -0.8f, 0.2f) })
                Sprite(Obj(part, clouds.transform, cx, cx < 0 ? -0.8f - cx : 0), part, size, size * 0.7f, "Characters", 20);
            var icons = Obj("Food", Obj("Orders", helper.transform, 0.3f, 0).transform);
            foreach (var food in foods)
            {
                // Order icons are UI rects inside a world hierarchy, so scale 0.008 makes 60 units
                // 0.48 world units. There is one icon per food, named as the food, with a sprite
                // such as food_drink_orange_icon, and all start hidden.
                var icon = UI(food, icons.transform, 0, 0, 60, 60);
                icon.localPosition = Vector3.zero;
                icon.localScale = Vector3.one * 0.008f;
                icon.gameObject.AddComponent<Image>().sprite = Blank(food.ToLower() + "_icon");
                icon.gameObject.SetActive(false);
            }
            return customer.transform;
        }

        /// <summary>Beach feeding: the bar with the icebox (drinks behind two doors) and the fruit, the tray, the chairs, and the customers.</summary>
        static void BeachFeeding()
        {
            Camera();
            Sprite(Obj("Beach"), "beach_bar_background", 17.8f, 10f, "Background");
            var controller = Obj("BeachController").AddComponent<BeachController>();

            // Collects the ten food names, drinks first, which every customer later gets as order
            // icons.
            var foods = new List<string>();
            var icebox = Obj("Icebox", null, 5.6f, -3f);
            Sprite(icebox, "icebox", 3f, 2.4f, order: 1);
            var leftDrinks = new List<Collider2D>();
            var rightDrinks = new List<Collider2D>();
            for (int i = 0; i < BeachDrinks.Length; i++)
            {
                var name = "FOOD_DRINK_" + BeachDrinks[i];
                // The first two drinks go in the left column and the others in the right, with
                // even indexes on top: ORANGE (-0.7, 0.5), RED (-0.7, -0.5), YELLOW (0.7, 0.5),
                // GREEN (0.7, -0.5).
                var shelf = Obj(name, icebox.transform, i < 2 ? -0.7f : 0.7f, i % 2 == 0 ? 0.5f : -0.5f);
                Sprite(shelf, name.ToLower(), 0.6f, 0.8f, order: 2);
                (i < 2 ? leftDrinks : rightDrinks).Add(Box(shelf, 0.6f, 0.8f));
                // The controller receives this item child, not the shelf that holds the collider.
                var item = Obj(name.ToLower(), shelf.transform);
                Sprite(item, name.ToLower(), 0.6f, 0.8f, order: 3);
                Set(controller, "drink" + BeachDrinks[i][0] + BeachDrinks[i].Substring(1).ToLower(), item.transform);
                foods.Add(name);
            }
            var leftDoor = Obj("LeftDoor", icebox.transform, -0.7f, 0);
            // Doors draw at order 5, above the shelves (2) and items (3) of the column they cover.
            Sprite(leftDoor, "icebox_door", 1.4f, 2.2f, order: 5);
            var rightDoor = Obj("RightDoor", icebox.transform, 0.7f, 0);
            Sprite(rightDoor, "icebox_door", 1.4f, 2.2f, order: 5);
            var iceboxScript = icebox.AddComponent<BeachIcebox>();
            Set(iceboxScript, "_leftDoor", Box(leftDoor, 1.4f, 2.2f));
            Set(iceboxScript, "_rightDoor", Box(rightDoor, 1.4f, 2.2f));
            Set(iceboxScript, "_leftDrinks", leftDrinks);
            Set(iceboxScript, "_rightDrinks", rightDrinks);
            Set(controller, "_icebox", iceboxScript);

            var fruitBox = Obj("FruitBox", null, -5.4f, -3.3f);
            Sprite(fruitBox, "fruit_box", 4f, 1.8f, order: 1);
            for (int i = 0; i < BeachFruits.Length; i++)
            {
                var name = "FOOD_FRUIT_" + BeachFruits[i];
                // Three fruits per row at x -1.4, 0 and 1.4; the first three sit at y 0.4 and the
                // rest at -0.4.
                var shelf = Obj(name, fruitBox.transform, -1.4f + (i % 3) * 1.4f, i < 3 ? 0.4f : -0.4f);
                Sprite(shelf, name.ToLower(), 0.7f, 0.7f, order: 2);
                Box(shelf, 0.7f, 0.7f);
                var item = Obj(name.ToLower(), shelf.transform);
                Sprite(item, name.ToLower(), 0.7f, 0.7f, order: 3);
                Set(controller, "fruit" + BeachFruits[i][0] + BeachFruits[i].Substring(1).ToLower(), item.transform);
                foods.Add(name);
            }

            var tray = Obj("Tray", null, 0, -3.6f);
            Sprite(tray, "tray", 2.4f, 0.6f, order: 100);
            Box(tray, 2.4f, 0.8f);
            // Tray_Front at order 140 draws above the tray at 100, with the three Position slots
            // between them.
            Sprite(Obj("Tray_Front", tray.transform, 0, -0.15f), "tray_front", 2.4f, 0.3f, order: 140);
            var slots = Obj("Positions", tray.transform, 0, 0.2f);
            foreach (var sx in new[] { -0.7f, 0f, 0.7f }) Obj("Position", slots.transform, sx, 0);
            Set(controller, "trayPrefab", tray.transform);
            Set(controller, "_outTrayPos", Obj("OutTrayPos", null, 0, -7f).transform);
            Set(controller, "_resetTrayPos", Obj("ResetTrayPos", null, 10f, -3.6f).transform);
            Set(controller, "tablePosition", Obj("TablePosition", null, 0, -1.6f).transform);

            var points = Obj("Points");
            // Each visit point sits under a group of its own, at x -10.5 and 10.5 near the sides.
            Obj("visit_left_point", Obj("visit_left", points.transform).transform, -10.5f, -0.5f);
            Obj("visit_right_point", Obj("visit_right", points.transform).transform, 10.5f, -0.5f);
            var chairs = Obj("final", points.transform);
            foreach (var (chair, cx) in new[] { ("chair_left", -3.2f), ("chair_right", 2.6f) })
            {
                var c = Obj(chair, chairs.transform, cx, -0.5f);
                Sprite(c, "chair", 1.2f, 1f, order: 2);
                // Each chair's Tray_Point is offset 1.2 toward the middle: -3.2 + 1.2 gives -2 for
                // the left chair, and 2.6 - 1.2 gives 1.4 for the right.
                Obj("Tray_Point", c.transform, cx < 0 ? 1.2f : -1.2f, 0.2f);
            }
            Set(controller, "points", points.transform);

            var customers = Obj("Customers");
            foreach (var name in new[] { "Crocodile", "Hippo", "Monkey" })
                FeedingCustomer(name, customers.transform, -10.5f, -0.5f, foods);
            Set(controller, "customers", customers.transform);

            foreach (var (field, name, x) in new[] { ("_leoPapaAnimator", "LeoPapa", -7.5f), ("_jiraffeDadAnimator", "JiraffeDad", 7f), ("_jiraffeMomAnimator", "JiraffeMom", 8f) })
            {
                var animal = Obj(name, null, x, 2.5f);
                Sprite(animal, name, 1.2f, 2f, "Background", 2);
                // Animator returns the component, so the controller gets each background animal's
                // Animator under the given member name.
                Set(controller, field, Animator(animal, new RuntimeAnimatorController().State("idle_sit", 3f, loop: true)));
            }
        }

        /// <summary>
        /// One row per category, in the order of IceCreamCategories, each with three variants.
        /// </summary>
        static readonly string[][] IceCreamParts =
        {
            new[] { "wafer_1", "wafer_2", "wafer_3" },
            new[] { "ball_vanilla", "ball_chocolate", "ball_strawberry" },
            new[] { "jam_cherry", "jam_caramel", "jam_blueberry" },
            new[] { "decor_nuts", "decor_sprinkles", "decor_cookie" },
        };
        static readonly string[] IceCreamCategories = { "Wafer", "Ball", "Jam", "Decor" };

        /// <summary>An ice cream: one child per category, each holding its variants, hidden.</summary>
        static GameObject IceCreamParts_(string name, Transform parent, float x, float y, int order)
        {
            var iceCream = Obj(name, parent, x, y);
            for (int c = 0; c < IceCreamParts.Length; c++)
            {
                // Categories stack 0.35 apart: Wafer at 0, Ball at 0.35, Jam at 0.7 and Decor at
                // 1.05. Sort order rises with them, so upper layers draw on top.
                var category = Obj(IceCreamCategories[c], iceCream.transform, 0, c * 0.35f);
                foreach (var part in IceCreamParts[c])
                {
                    var p = Obj(part, category.transform);
                    Sprite(p, part, 0.6f, 0.4f, "Characters", order + c);
                    // Every variant starts hidden, so an ice cream shows nothing until parts are
                    // switched on.
                    p.SetActive(false);
                }
            }
            return iceCream;
        }

        /// <summary>Beach sorter: the ice cream bar (wafer list, ice cream, jam and decor machines, the stand), the seller, and the customers.</summary>
        static void BeachSorter()
        {
            Camera(6f);
            // The background is 40 wide, enough to span from the customers' start at x -16 to the
            // end point at 14.
            Sprite(Obj("Beach"), "beach_sorter_background", 40f, 12f, "Background");
            var controller = Obj("BeachSorterController").AddComponent<BeachSorterController>();

            var bar = Obj("Bar");
            var wafers = Obj("List_wafers", bar.transform, -4f, -1.2f);
            Sprite(wafers, "list_wafers", 3f, 1.2f, order: 10);
            for (int i = 0; i < 3; i++)
            {
                // Wafers sit at -1, 0 and 1 within the list, each with its own collider; they are
                // the first category's parts.
                var wafer = Obj(IceCreamParts[0][i], wafers.transform, -1f + i, 0);
                Sprite(wafer, IceCreamParts[0][i], 0.8f, 0.9f, order: 11);
                Box(wafer, 0.8f, 0.9f);
            }
            // The ball, jam and decor machines stand at x 2, 6 and 10, each holding the three
            // variants of one category.
            foreach (var (machine, parts, mx) in new[] { ("IceCream_machine", IceCreamParts[1], 2f), ("Jam_machine", IceCreamParts[2], 6f), ("Decor_machine", IceCreamParts[3], 10f) })
            {
                var m = Obj(machine, bar.transform, mx, 1f);
                Sprite(m, machine.ToLower(), 3.4f, 2.4f, order: 5);
                for (int i = 0; i < 3; i++)
                {
                    var part = Obj(parts[i], m.transform, -1.1f + 1.1f * i, 0);
                    Sprite(part, parts[i], 0.9f, 1f, order: 6);
                    Box(part, 0.9f, 1f);
                    // Each part has a hidden stream below it; only the jam parts also get a
                    // tapPosition above.
                    var stream = Obj("stream", part.transform, 0, -0.8f);
                    Sprite(stream, parts[i] + "_stream", 0.2f, 0.6f, order: 6);
                    stream.SetActive(false);
                    if (machine == "Jam_machine") Obj("tapPosition", part.transform, 0, 0.2f);
                }
            }
            var stand = Obj("Stand", bar.transform, -4f, -2.6f);
            Sprite(stand, "stand", 1.2f, 0.5f, order: 12);
            // The ice cream being built sits on the stand, with IceCreamPoint at the same offset.
            IceCreamParts_("IceCream", stand.transform, 0, 0.4f, 13);
            Obj("IceCreamPoint", stand.transform, 0, 0.4f);

            var seller = Obj("Seller", null, -2.5f, -0.8f);
            var sellerBody = Obj("seller", seller.transform);
            Sprite(sellerBody, "seller", 1.6f, 2.8f, "Characters", 8);
            Animator(sellerBody, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("move", 1f, loop: true).State("work", 1f, loop: true)
                .On("move", "move", value: true).On("work", "work", value: true).On("idle", "idle"));

            var points = Obj("Points");
            Obj("Start_point", points.transform, -16f, -1.6f);
            Obj("Final_point", points.transform, -8f, -1.6f);
            Obj("End_point", points.transform, 14f, -1.6f); // served customers walk on past the decor machine, out to the right

            var customers = Obj("Customers");
            foreach (var name in new[] { "Crocodile", "Hippo", "Monkey" })
            {
                // Customers begin at the Start_point position.
                var customer = Obj(name, customers.transform, -16f, -1.6f);
                var character = Obj("character", customer.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                // receive_order plays joy for 1.2 seconds, then wait_order.
                Animator(character, new RuntimeAnimatorController().State("walk", 1f, loop: true).State("wait_order", 2f, loop: true).State("joy", 1.2f, next: "wait_order")
                    .On("move", "walk").On("wait_order", "wait_order").On("receive_order", "joy"));
                Obj("stuff_ctrlr", Obj("Ruka_1", Obj("Telo", character.transform).transform, 0.5f, 0.3f).transform);
                var helper = Obj("Helper_clouds", customer.transform, 1.6f, 2.2f);
                var clouds = Obj("Clouds", helper.transform);
                foreach (var (part, cx, size) in new[] { ("cloud_main", 0.3f, 2f), ("cloud_middle", -0.6f, 0.4f), ("cloud_small", -0.9f, 0.2f) })
                    Sprite(Obj(part, clouds.transform, cx, cx < 0 ? -0.9f - cx : 0), part, size, size * 0.8f, "Characters", 30);
                // The order in the cloud is a full hidden ice cream sorting from 31 up, above the
                // clouds at 30.
                IceCreamParts_("IceCream", Obj("Food", Obj("Orders", helper.transform, 0.3f, -0.5f).transform).transform, 0, 0, 31);
            }

            Set(controller, "_customers", customers.transform);
            Set(controller, "_seller", seller.transform);
            Set(controller, "_bar", bar.transform);
            Set(controller, "_points", points.transform);
        }
    }
}
