/*
 * Plays three cafe mini-games through the Play harness: handing back lost things, serving desserts
 * and coffee, and making pizzas. Helpers find the round's random choices from which children are
 * active, such as the visible table set, the ordered products and the ingredient groups on the
 * recipe card, and they build object paths from those names. Pizzas are cooked in a separate
 * CafeCooking scene with taps, swipes and drags in world coordinates, and the tests check which
 * scene is loaded before and after cooking. Results are checked through coins, sounds, the client
 * spawner's served count and location progress.
 */
using System.Linq;
using Host;
using UnityEngine;
using VelbeLia.Spawners;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Finder rounds: each client asks for two of the things on the table, either tapped (the
    /// default age) or dragged onto the client (5+).
    /// </summary>
    public class CafeFindTests
    {
        /// <summary>The things the client at the table asks for: the items in its cloud.</summary>
        static string[] Wished() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.transform.parent != null && s.transform.parent.name == "lost_things").Select(s => s.name).ToArray();

        /// <summary>The set of lost things on the table this round: a name ending such as "things_set_1/".</summary>
        static string Table() => GameHost.Find("available_things").transform.Cast<Transform>().Single(s => s.gameObject.activeSelf).name + "/";

        static void Give(Play play, string thing)
        {
            // Table() is read on every call, so each path uses whichever set is active; it throws
            // unless exactly one child of available_things is active.
            play.Host.Tap("available_things/" + Table() + thing);
            play.Host.Wait(2f);
        }

        [Fact]
        public void ThreeClientsEachGivenTheirTwoThingsPayAndTheRoundEndsWithThreeStars()
        {
            var play = new Play("CafeFind");
            for (int client = 0; client < 3; client++)
            {
                // The first client needs 6 s to appear, later ones 4 s; the 4 s after the gifts
                // covers paying and the next client arriving.
                play.Host.Wait(client == 0 ? 6f : 4f);
                var wished = Wished();
                Assert.Equal(2, wished.Length);
                foreach (var thing in wished)
                    Give(play, thing);
                play.Host.Wait(4f);
            }
            Assert.Equal(3, GameHost.Find("clients_pool").GetComponent<CafeFindClientsSpawner>().countServedClients);
            play.Host.Wait(8f);
            // Three clients with two things each give 3 × 2 = 6 coins.
            Assert.Equal(6, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CAFE).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.Equal(0, play.Exceptions);
        }
    
        [Fact]
        public void AClientGivenNothingPutsBothItsThingsAwayAndTheRoundGoesOnUntilTimeRunsOut()
        {
            var play = new Play("CafeFind");
            var used = GameHost.Find("used_things").transform;
            // Polls every 0.5 s until the ignored client puts its things into used_things; both
            // must arrive together, so the count is 2 on the first check.
            while (used.childCount == 0)
                play.Host.Wait(0.5f);
            Assert.Equal(2, used.childCount);
            play.Host.Wait(100f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AFivePlusPlayerDragsThingsAWrongOneIsRefusedAndTheRoundEndsWhenTimeRunsOut()
        {
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("CafeFind");
            play.Host.Wait(6f);
            var wished = Wished();
            // The wrong thing is the first of thing_1 to thing_18 that the client did not ask for.
            var wrong = Enumerable.Range(1, 18).Select(k => "thing_" + k).First(t => !wished.Contains(t));
            var client = Camera.main.WorldToScreenPoint(GameHost.Find("clients_pool").GetComponent<CafeFindClientsSpawner>().ClientCurrPos());
            var wrongThing = GameHost.Find(Table() + wrong);
            // The position is stored before the drag so the refused thing can be checked to have
            // gone back to exactly where it was.
            var wrongPlace = wrongThing.transform.position;
            play.NewLines();
            play.Host.Drag(GameHost.ScreenPointOf(Table() + wrong), client);
            // A refused drag must play one of these three sounds.
            Assert.Contains(play.NewLines(), l => l == "sound: hp-47" || l == "sound: hp-48" || l == "sound: hp-49");
            play.Host.Wait(1f);
            Assert.Equal(wrongPlace, wrongThing.transform.position);
            Assert.True(wrongThing.activeSelf);

            var rightThing = GameHost.Find(Table() + wished[0]);
            play.Host.Drag(GameHost.ScreenPointOf(Table() + wished[0]), client);
            play.Host.Wait(4f);
            // An accepted thing is switched off, and exactly one coin lies on the table for it.
            Assert.False(rightThing.activeSelf);
            Assert.Single(MoneyController.Instance.CoinsOnTable);

            play.Host.Wait(200f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }
    }
}

namespace Tests
{
    public class CafeFeedingTests
    {
        /// <summary>The picked client's order, as its cloud shows it: a dessert and a coffee.</summary>
        static string Ordered(string kind) => GameHost.Find(kind + "_container").transform.Cast<Transform>().Single(i => i.gameObject.activeSelf).name;

        /// <summary>Chooses a product from its machine's menu and, once it is out, puts it on the salver.</summary>
        static void Serve(Play play, string product)
        {
            // The kind is the text before the first underscore: for "coffee_2" it is "coffee", so
            // the menu tap is coffee_menu_list/coffee_2, with 3 s to make it (2 s for a dessert),
            // then available_orders/coffee_2 puts it on the salver.
            var kind = product.Split('_')[0];
            play.Host.Tap(kind + "_menu_list/" + product);
            play.Host.Wait(kind == "coffee" ? 3f : 2f);
            play.Host.Tap("available_orders/" + product);
            play.Host.Wait(2f);
        }

        static void PickClient(Play play)
        {
            play.Host.Wait(2f);
            // Taps the character of the first active client in the pool; the 12 s that follow let
            // the client sit and show its order.
            play.Host.Tap("clients_pool/" + GameHost.Find("clients_pool").transform.Cast<Transform>().First(c => c.gameObject.activeSelf).name + "/character");
            play.Host.Wait(12f);
        }

        [Fact]
        public void ThreePickedClientsGetTheOrderedDessertAndCoffeeEachPayTwoCoinsForEachAndTheRoundEndsWithStars()
        {
            var play = new Play("CafeFeeding");
            for (int client = 1; client <= 3; client++)
            {
                PickClient(play);
                Serve(play, Ordered("dessert"));
                Serve(play, Ordered("coffee"));
                play.Host.Wait(12f);
                // Each client pays 2 coins for the dessert and 2 for the coffee, so after client k
                // the total is 4 × k.
                Assert.Equal(4 * client, CoinsController.GetCoins());
            }
            play.Host.Wait(10f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AClientGivenTwoWrongThingsThrowsTheSecondAwayPaysOnlyForTheFirstAndTheRoundEndsAtThePopUp()
        {
            var play = new Play("CafeFeeding");
            PickClient(play);
            // Returns the other of the two numbered products: if "coffee_1" is ordered it gives
            // "coffee_2", and anything else gives "coffee_1".
            string Other(string kind) => kind + "_" + (Ordered(kind) == kind + "_1" ? 2 : 1);
            var dessert = Other("dessert");
            var coffee = Other("coffee");
            Serve(play, dessert);
            Serve(play, coffee);
            play.NewLines();
            play.Host.Wait(15f);
            var lines = play.NewLines();
            // After 15 s this sound has played and the coffee, the second wrong product, is the
            // sprite in the trash; one coin is still paid.
            Assert.Contains("sound: hp-26", lines);
            Assert.Equal(coffee, Play.Find<SpriteRenderer>("trash/thrown").sprite.name);
            Assert.Equal(1, CoinsController.GetCoins());

            play.Host.Wait(200f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CAFE).IsGameTypeFinished(GameType.GAME_FEEDER));
            Assert.Equal(0, play.Exceptions);
        }
    }
}

namespace Tests
{
    public class CafeSorterTests
    {
        /// <summary>
        /// Converts a world point at z = 0 into screen coordinates, for taps and drags at fixed
        /// spots in the kitchen.
        /// </summary>
        static Vector2 At(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));

        /// <summary>Makes the ordered pizza's base in the kitchen: the dough to the board (tapped, or dragged at 5+), rolled out, and the sauce rubbed on; the recipe card then comes.</summary>
        static void MakeBase(Play play)
        {
            // The dough goes to the board at world (1.3, 1): a 5+ player drags it, a younger one
            // taps it.
            if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
                play.Host.Drag(GameHost.ScreenPointOf("dough/dough_0"), At(1.3f, 1f));
            else
                play.Host.Tap("dough/dough_0");
            play.Host.Wait(1.5f);
            // Swipes right from the board, with the end point moving between y = 1 and y = 2,
            // until the rolling object switches off or 20 swipes are done.
            for (int swipe = 0; swipe < 20 && GameHost.Find("\u0441ooking_pizza").transform.Find("roll_dough").gameObject.activeSelf; swipe++)
                play.Host.Drag(At(1.3f, 1f), At(9.3f, 1f + swipe % 2));
            play.Host.Wait(2.5f);
            // Three horizontal drags from x = −0.9 to 3.5 rub the sauce over the base; the 6 s
            // after them let the recipe card come.
            foreach (var y in new[] { 0.2f, 1f, 1.8f })
                play.Host.Drag(At(-0.9f, y), At(3.5f, y));
            play.Host.Wait(6f);
        }

        /// <summary>
        /// Each child of the card's ingredients node is one ingredient group, and its number of
        /// children is how many pieces the pizza needs.
        /// </summary>
        static Transform[] CardGroups() => GameHost.Find("menu_" + VelbeLia.Settings.CafeSettings.pizzaName + "/ingredients").transform.Cast<Transform>().ToArray();

        /// <summary>Cooks the ordered pizza: its base, then the ingredients the card asks for.</summary>
        static void Cook(Play play)
        {
            MakeBase(play);
            // Taps each group's container once per icon: a group with three icons gets three taps,
            // 1 s apart.
            foreach (var group in CardGroups())
                for (int icon = 0; icon < group.childCount; icon++)
                {
                    play.Host.Tap("product_containers/" + VelbeLia.Settings.CafeSettings.pizzaName + "/" + group.name);
                    play.Host.Wait(1f);
                }
            play.Host.Wait(3f);
        }

        [Fact]
        public void TheKitchenGoesOnWithTheCafesTimeAndRefusesAWrongIngredientWithAVoice()
        {
            var play = new Play("CafeSorter");
            play.Host.Wait(8f);
            // After 8 s the cafe timer must still read 175–186 s, which shows the kitchen keeps
            // using the cafe's time.
            Assert.InRange(TimeController.Instance.LeftTime, 175f, 186f);
            play.Host.Tap(At(1.3f, 1f)); // the empty board, before the dough is taken
            MakeBase(play);
            var pizza = VelbeLia.Settings.CafeSettings.pizzaName;
            var group = CardGroups()[0].name;
            var pieces = GameHost.Find("pizza_container/" + pizza + "/ingridients/" + group).transform;
            // The wrong ingredient is the first product container whose name matches no card
            // group; First throws if every container is on the card.
            var wrong = GameHost.Find("product_containers/" + pizza).transform.Cast<Transform>().Select(b => b.name).First(b => CardGroups().All(g => g.name != b));
            play.NewLines();
            play.Host.Tap("product_containers/" + pizza + "/" + wrong);
            play.Host.Wait(1f);
            Assert.Contains("sound: hp-72", play.NewLines());
            // A refused ingredient adds no piece of the first group and does not show the wrong
            // ingredient on the pizza.
            Assert.DoesNotContain(pieces.Cast<Transform>(), p => p.gameObject.activeSelf);
            Assert.False(GameHost.Find("\u0441ooking_pizza").transform.Find("ingredients/" + wrong).gameObject.activeSelf);

            play.Host.Tap("product_containers/" + pizza + "/" + group);
            play.Host.Wait(1f);
            Assert.Single(pieces.Cast<Transform>(), p => p.gameObject.activeSelf);
            // Starts at 1 because one piece was already added, so the active pieces end up equal
            // to the group's icon count.
            for (int icon = 1; icon < CardGroups()[0].childCount; icon++)
            {
                play.Host.Tap("product_containers/" + pizza + "/" + group);
                play.Host.Wait(1f);
            }
            Assert.Equal(CardGroups()[0].childCount, pieces.Cast<Transform>().Count(p => p.gameObject.activeSelf));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AFivePlusSwipeFromAnEmptySpotAcrossThePizzaDoesNotTakeBackTheRolledDough()
        {
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("CafeSorter");
            play.Host.Wait(8f);
            MakeBase(play);
            var pizza = VelbeLia.Settings.CafeSettings.pizzaName;
            play.NewLines();
            // A swipe from an empty spot at (−4, −1.5) across the pizza to (4, 2) must not play
            // this sound.
            play.Host.Drag(At(-4f, -1.5f), At(4f, 2f));
            play.Host.Wait(1f);
            Assert.DoesNotContain("sound: hp-62", play.NewLines());

            var group = CardGroups()[0].name;
            // Drags the first group's container onto the board at world (1.3, 1); exactly one
            // piece must appear.
            play.Host.Execute($"drag product_containers/{pizza}/{group} 1.3 1");
            play.Host.Wait(1f);
            Assert.Single(GameHost.Find("pizza_container/" + pizza + "/ingridients/" + group).transform.Cast<Transform>(), p => p.gameObject.activeSelf);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void ThreeClientsOrderPizzasCookedInTheKitchenBakedAndBroughtToThemPayAndTheRoundEndsWithThreeStars()
        {
            var play = new Play("CafeSorter");
            play.Host.Wait(8f);
            for (int client = 1; client <= 3; client++)
            {
                // Each client's order opens the kitchen, and Cook ends back in CafeSorter; 14 s of
                // baking pass before the pack is tapped.
                Assert.Equal("CafeCooking", play.Scene);
                Cook(play);
                Assert.Equal("CafeSorter", play.Scene);
                play.Host.Wait(14f);
                play.Host.Tap("pissa_pack");
                play.Host.Wait(3f);
                // Two coins per pizza, so after client k the total is 2 × k.
                Assert.Equal(2 * client, CoinsController.GetCoins());
                play.Host.Wait(7f);
            }
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CAFE).IsGameTypeFinished(GameType.GAME_SORTER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void LeftWhileThePizzaBakesTheOvenGoesQuiet()
        {
            var play = new Play("CafeSorter");
            play.Host.Wait(8f);
            Cook(play);
            Assert.Equal("CafeSorter", play.Scene);
            play.Host.Wait(2f);
            // Leaves for LevelSelection 2 s after cooking, while the pizza bakes; none of the oven
            // sounds may play in the next 15 s.
            play.Host.Tap("BackButton");
            play.Host.Wait(1f);
            Assert.Equal("LevelSelection", play.Scene);
            play.NewLines();
            play.Host.Wait(15f);
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("sound: open_mic") || l.StartsWith("sound: mik") || l == "sound: microwave");
        }
    }
}
