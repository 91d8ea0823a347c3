/*
 * Plays three fair mini-games from start to finish through a Play session and its Host, which
 * taps, drags and waits in game seconds, then checks coins, scene changes and finished flags. The
 * finder tests tap each wanted item's enabled collider. The feeding tests read the served client's
 * wish icons and hand over a matching tray. The sorter tests read the private order by reflection
 * and rebuild the cake in the kitchen scene. Each test starts from a new Play, and the waits
 * follow the game's animation lengths, so shortening one can make the next tap land before the
 * scene is ready.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FairFindTests
    {
        /// <summary>
        /// These are the seven items a finder round asks for, tapped in this order. The first test
        /// expects 7 coins after tapping all of them, one per item.
        /// </summary>
        static readonly string[] Items = { "hippycake", "lollipop", "hipposurprise", "hippobar", "hippochocolate", "lemonsoda", "mojitosoda" };

        /// <summary>
        /// Resolves an item to the name of the first enabled collider whose name starts with
        /// "fair_&lt;item&gt;_", so a copy with a disabled collider is skipped. First throws if
        /// none is enabled, and the test then fails at that tap.
        /// </summary>
        static string Shown(string item) => Object.FindObjectsOfType<CircleCollider2D>()
            .First(c => c.enabled && c.name.StartsWith("fair_" + item + "_")).name;

        [Fact]
        public void FairFindAllSevenSweetsAndDrinksEndsAtThePopUpWithCoins()
        {
            var play = new Play("FairFind");
            // The 6 s wait comes before any tap, so the round has started when the items are
            // tapped.
            play.Host.Wait(6f);
            foreach (var item in Items)
            {
                play.Host.Tap(Shown(item));
                play.Host.Wait(0.2f);
            }
            play.Host.Wait(3f);
            // After 3 s, each item's logo must show its check child active, proving every tap was
            // accepted.
            Assert.All(Items, item => Assert.True(GameHost.Find($"fair_{item}_logo/check").activeSelf));
            // The 10 s wait lets the round close; the test then expects 7 coins, a return to
            // LevelSelection and the fair finder marked finished.
            play.Host.Wait(10f);
            Assert.Equal(7, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FAIR).IsGameTypeFinished(GameType.GAME_FINDER));
        }

        [Fact]
        public void FairFindHintsAWantedItemAfter8SecondsAndEndsWhenTimeRunsOut()
        {
            var play = new Play("FairFind");
            play.Host.Wait(6f);
            play.Host.Tap(Shown("lollipop"));
            // After one find the player stays idle for 9 s, just past the 8 s named by the test. A
            // mojitosoda sprite must then be drawn at sorting order 200.
            play.Host.Wait(9f);
            Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), s => s.sortingOrder == 200 && s.name.StartsWith("fair_mojitosoda_"));
            // No other item is tapped, so the round ends on time, keeping only the single coin
            // from the lollipop.
            play.Host.Wait(60f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}

namespace Tests
{
    public class FairFeedingTests
    {
        /// <summary>
        /// Reads the client being served from the controller singleton. Its candy and lollipop
        /// fields hold the icons of its wish.
        /// </summary>
        static FairFeedingClient Client() => FairFeedingController.Instance.servicedClient.GetComponent<FairFeedingClient>();
        /// <summary>
        /// A wish is the last underscore-separated part of an icon name; for example
        /// "icon_candy_red" gives "red".
        /// </summary>
        static string Wish(GameObject icon) => icon.name.Split('_').Last();

        /// <summary>
        /// Taps the candy jar, waits 2.5 s, taps the lollipop stick of the given colour, waits 1 s,
        /// then drags the tray to (0, 0.35) to hand it over. Each wait lets the previous pick
        /// finish before the next input.
        /// </summary>
        static void Serve(Play play, string candy, string lollipop)
        {
            play.Host.Tap(candy + "_candies");
            play.Host.Wait(2.5f);
            play.Host.Tap("lollipop_stick_" + lollipop);
            play.Host.Wait(1f);
            play.Host.Execute("drag tray_prefab 0 0.35");
        }

        [Fact]
        public void ThreeClientsGetTheirWishedCandiesAndLollipopAndTheRoundEndsWithThreeStars()
        {
            var play = new Play("FairFeeding");
            play.Host.Wait(4.5f);
            for (int i = 0; i < 3; i++)
            {
                // The client is read again on each pass because a new one takes over after each
                // serve.
                var client = Client();
                Serve(play, Wish(client.candy), Wish(client.lollipop));
                // The first two serves wait 8 s so that the next client can arrive. The last one
                // waits 6 s and goes straight to the result checks.
                play.Host.Wait(i < 2 ? 8f : 6f);
            }
            // Three right serves must pay 6 coins and give the third star the MenuLevelStar_2
            // sprite.
            Assert.Equal(6, CoinsController.GetCoins());
            Assert.Equal("MenuLevelStar_2", Play.Find<UnityEngine.UI.Image>("Star3").sprite.name);
            play.Host.Wait(5f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AWrongLollipopPaysOneCoinAndAClientOutOfPatienceLeavesUnserved()
        {
            var play = new Play("FairFeeding");
            play.Host.Wait(4.5f);
            var client = Client();
            // Picks the first of the three colours that differs from the wish, so the lollipop is
            // always wrong while the candy is right.
            var wrong = new[] { "red", "green", "yellow" }.First(l => l != Wish(client.lollipop));
            Serve(play, Wish(client.candy), wrong);
            play.Host.Wait(8f);
            // A half-right tray pays 1 coin.
            Assert.Equal(1, CoinsController.GetCoins());

            var next = Client();
            // The served client must have been replaced by now.
            Assert.NotSame(client, next);
            // The new client is left unserved for 40 s, and the controller must count one failed
            // service.
            play.Host.Wait(40f);
            Assert.Equal(1, FairFeedingController.Instance.servicedFailed);
        }

        [Fact]
        public void TheWalkersInTheBackgroundStopWhenTheRoundEndsEvenOnTheirWayOut()
        {
            var play = new Play("FairFeeding");
            // Collects the children of Rand_ckients_on_background whose names start with Walker_.
            var walkers = GameHost.Find("Rand_ckients_on_background").transform.Cast<Transform>().Where(w => w.name.StartsWith("Walker_")).ToArray();
            // Polls in 0.1 s steps until an active walker is left of x = -1, the test's sign that
            // a walker is heading out.
            while (!walkers.Any(w => w.gameObject.activeSelf && w.position.x < -1f))
                play.Host.Wait(0.1f);
            // Setting LeftTime to 0.05 s ends the round almost at once, while that walker is still
            // moving.
            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(0.5f);
            // Takes each walker's active flag and position after the end. Both must stay the same
            // over the next 5 s.
            var stopped = walkers.Select(w => (w.gameObject.activeSelf, w.position)).ToArray();
            play.Host.Wait(5f);
            Assert.Equal(stopped, walkers.Select(w => (w.gameObject.activeSelf, w.position)));
        }
    }
}

namespace Tests
{
    public class FairSorterTests
    {
        /// <summary>
        /// Reads the controller's private _order field by reflection. If the field is renamed,
        /// GetField returns null and the call on it throws.
        /// </summary>
        static FairSorterCookingRemadeController.FairSorterOrder Order() =>
            (FairSorterCookingRemadeController.FairSorterOrder)typeof(FairSorterCookingRemadeController)
                .GetField("_order", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Object.FindObjectOfType<FairSorterCookingRemadeController>());

        /// <summary>
        /// Names the top child of the black or white corn stack, which is the corn the player takes
        /// next.
        /// </summary>
        static string TopCorn(FairSorterCorn corn) =>
            GameHost.Find(corn == FairSorterCorn.CORN_BLACK ? "corns_black" : "corns_white").transform.GetChild(0).name;

        /// <summary>Rubs across the cream of the given layer on the table.</summary>
        static void Paint(Play play, int layer)
        {
            // Layer rows start at y = -2.4, rise 0.45 per layer and are raised by 0.05. Layer 0
            // gives -2.35 and the print layer 3 gives -1.0; the drag runs from x = -1.1 to 1.1.
            var y = -2.4f + 0.45f * layer + 0.05f;
            play.Host.Execute($"drag -1.1 {y} 1.1 {y}");
            play.Host.Wait(0.5f);
        }

        /// <summary>Builds the ordered cake in the kitchen by taps, as a 2+ player does.</summary>
        static void Cook(Play play)
        {
            var order = Order();
            // Each of the three cream layers takes corn, cream, a rub and an ingredient. The print
            // layer afterwards takes corn and print only.
            for (int layer = 0; layer < 3; layer++)
            {
                var wanted = order.creamLayers[layer];
                play.Host.Tap(TopCorn(wanted.corn));
                play.Host.Wait(1f);
                // Enum values are tapped by their ToString names, so scene object names must match
                // them exactly.
                play.Host.Tap(wanted.creamChosen.ToString());
                play.Host.Wait(0.5f);
                Paint(play, layer);
                play.Host.Tap(wanted.ingridient.ToString());
                play.Host.Wait(1f);
            }
            play.Host.Tap(TopCorn(order.printLayer.corn));
            play.Host.Wait(2f);
            play.Host.Tap(order.printLayer.creamChosen.ToString());
            play.Host.Wait(1.2f);
            Paint(play, 3);
        }

        [Fact]
        public void ACustomerOrdersACakeThePlayerBuildsItInTheKitchenAndGivesItBack()
        {
            var play = new Play("FairSorter");
            play.Host.Wait(6f);
            // Six seconds in, the customer has ordered and play has moved to the kitchen scene.
            Assert.Equal("FairCooking", play.Scene);
            Cook(play);
            play.Host.Wait(4.5f);
            Assert.Equal("FairSorter", play.Scene);
            play.Host.Wait(1f);
            // Tapping the cake hands it over; the test accepts any coin count from 5 to 7.
            play.Host.Tap("cake");
            play.Host.Wait(4f);
            Assert.InRange(CoinsController.GetCoins(), 5, 7);

            play.Host.Wait(3f); // the next customer has ordered; the kitchen is 2.2 s away
            // Forces the end while the next customer's order is under way.
            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(8f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FAIR).IsGameTypeFinished(GameType.GAME_SORTER));
            Assert.Equal(0, play.Exceptions);

            // Opening FairSorter again must reach the kitchen again after 6 s.
            play.Host.OpenScene("FairSorter");
            play.Host.Wait(6f);
            Assert.Equal("FairCooking", play.Scene);
        }

        [Fact]
        public void ACakeOfOneCornColourIsFinishedAndHandedBackToTheCustomer()
        {
            var play = new Play("MainMenu");
            // Starts from MainMenu and stores an order in the buffer before opening FairCooking,
            // so the kitchen builds that order. Every layer uses white corn, raspberry and the
            // same values.
            var layer = new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>(
                FairSorterCorn.CORN_WHITE, FairSorterIngredient.INGREDIENT_RASPBERRY, 6, FairSorterCream.CREAM_GREEN);
            BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER, new FairSorterCookingRemadeController.FairSorterOrder(
                new List<FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>> { layer, layer, layer },
                new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterPrint>(FairSorterCorn.CORN_WHITE, FairSorterIngredient.INGREDIENT_RASPBERRY, 6, FairSorterPrint.Print_1)));
            play.Host.OpenScene("FairCooking");
            Cook(play);
            play.Host.Wait(4.5f);
            Assert.Equal("FairSorter", play.Scene);
        }

        [Fact]
        public void TheKitchenRefusesAWrongCornAndAFivePlusPlayerDragsTheCornToTheTable()
        {
            var play = new Play("MainMenu");
            // With the age set to five-plus, corn is dragged to the table at y = -2.4 instead of
            // tapped.
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("FairCooking");
            var wanted = Order().creamLayers[0].corn;
            var wrong = wanted == FairSorterCorn.CORN_BLACK ? FairSorterCorn.CORN_WHITE : FairSorterCorn.CORN_BLACK;
            // Empties the log so the next read holds only lines from the drag.
            play.NewLines();
            play.Host.Execute($"drag {TopCorn(wrong)} 0 -2.4");
            // The wrong corn draws speech hp-108, and after 1 s it is back, leaving its stack at
            // 5.
            Assert.Contains("speech: hp-108", play.NewLines());
            play.Host.Wait(1f);
            Assert.Equal(5, GameHost.Find(wrong == FairSorterCorn.CORN_BLACK ? "corns_black" : "corns_white").transform.childCount);

            play.Host.Execute($"drag {TopCorn(wanted)} 0 -2.4");
            // The right corn leaves its stack at 4 and becomes the single child of TableStarting,
            // with no wait needed.
            Assert.Equal(4, GameHost.Find(wanted == FairSorterCorn.CORN_BLACK ? "corns_black" : "corns_white").transform.childCount);
            Assert.Equal(1, GameHost.Find("TableStarting").transform.childCount);
        }
    }
}
