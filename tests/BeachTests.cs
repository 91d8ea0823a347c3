/*
 * Plays three beach mini-games through the Play harness: finding items, feeding customers and
 * assembling ice creams. Each test starts a fresh Play on a scene and runs a fixed timeline of
 * taps, drags and waits, so every assertion depends on the pause lengths before it. The helpers
 * read live scene objects (colliders, UI images, sprite renderers) to learn what the game picked
 * at random, such as which items lie on the sand or what a customer wishes for. Each test then
 * checks results through static controllers: coins, the loaded scene, location progress and the
 * number of exceptions recorded.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BeachTests
    {
        /// <summary>
        /// The first test taps one item of each type and expects seven coins, so this list and that
        /// asserted 7 must change together.
        /// </summary>
        static readonly string[] Items = { "ball", "bucket", "circle", "hat", "shell", "ship", "shovel" };

        /// <summary>The names of the beach items of one type that lie on the sand, ready to be tapped.</summary>
        static string[] OnSand(string item) => Object.FindObjectsOfType<CircleCollider2D>()
            .Where(c => c.enabled && c.name.StartsWith("beach_" + item + "_")).Select(c => c.name).OrderBy(n => n).ToArray();

        [Fact]
        public void BeachFindAllSevenItemsEndsAtThePopUpWithCoinsAndOpensTheNextGame()
        {
            // The 1.5 s wait lets the items appear before OnSand is called, because OnSand only
            // lists enabled colliders.
            var play = new Play("BeachFind");
            play.Host.Wait(1.5f);
            foreach (var item in Items)
            {
                // OnSand sorts the names, so index 0 is a repeatable pick; an empty result makes
                // the indexer throw, which fails the test.
                play.Host.Tap(OnSand(item)[0]);
                play.Host.Wait(0.3f);
            }
            play.Host.Wait(2.5f);
            // Finding one item of a type is enough to turn on that type's check mark on its logo.
            Assert.All(Items, item => Assert.True(GameHost.Find($"beach_{item}_logo/check").activeSelf));
            play.Host.Wait(5f);
            Assert.Equal(7, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_BEACH).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FAIR).IsGameTypeOpen(GameType.GAME_FEEDER));
            // Nothing must throw during the whole run.
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void BeachFindAnswersAFoundTypeWithAVoiceHintsAfter8SecondsAndEndsWhenTimeRunsOut()
        {
            var play = new Play("BeachFind");
            play.Host.Wait(1.5f);
            // The ball names are read once, so both taps use the same snapshot and balls[1] is a
            // different ball from the one already found.
            var balls = OnSand("ball");
            play.Host.Tap(balls[0]);
            play.Host.Wait(2f);
            // The result is dropped so that the next NewLines covers only the second tap.
            play.NewLines();
            play.Host.Tap(balls[1]);
            // Tapping a second item of a type that is already found must produce one of these two
            // voice lines.
            Assert.Contains(play.NewLines(), l => l == "speech: hp-47" || l == "speech: hp-117");

            // After 8.5 s with no tap, exactly one sprite has sorting order 200, and it must be a
            // shovel, the only type not yet found.
            play.Host.Wait(8.5f);
            var hinted = Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.sortingOrder == 200).ToList();
            Assert.Single(hinted);
            Assert.StartsWith("beach_shovel_", hinted[0].name);

            // 50 more seconds uses up the round's time; one coin remains, from the single ball
            // found.
            play.Host.Wait(50f);
            Assert.Contains(play.Host.Output, l => l == "sound: moneta");
            play.Host.Wait(3f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}

namespace Tests
{
    public class BeachFeedingTests
    {
        /// <summary>The foods the seated customers wish for: the order icons shown in their clouds.</summary>
        static string[] Wished() => Object.FindObjectsOfType<UnityEngine.UI.Image>()
            .Where(i => i.transform.parent != null && i.transform.parent.name == "Food").Select(i => i.name).ToArray();

        /// <summary>Takes one food: drinks are behind the icebox doors, the left one for orange and red, the right one for yellow and green.</summary>
        static void Take(Play play, string food)
        {
            // A name containing ORANGE or RED opens the left door and any other name opens the
            // right one; the door is used only when the name also contains DRINK.
            string door = food.Contains("ORANGE") || food.Contains("RED") ? "LeftDoor" : "RightDoor";
            bool drink = food.Contains("DRINK");
            // A drink takes four steps: tap the door, wait 1.2 s, tap the drink, then tap the door
            // again and wait 1.2 s; any other food is a single tap.
            if (drink) { play.Host.Tap(door); play.Host.Wait(1.2f); }
            play.Host.Tap(food);
            if (drink) { play.Host.Tap(door); play.Host.Wait(1.2f); }
        }

        [Fact]
        public void TwoPlusCustomersGetTheWishedFoodByTapsEatAndPayOnTraysThatComeBackVisible()
        {
            var play = new Play("BeachFeeding");
            for (int customer = 1; customer <= 3; customer++)
            {
                // Each pass waits 4 s for the next customer, who must show exactly one wish, while
                // every tray sprite must be fully opaque.
                play.Host.Wait(4f);
                var wished = Wished();
                Assert.Single(wished);
                Assert.All(GameHost.Find("Tray").GetComponentsInChildren<SpriteRenderer>(), s => Assert.Equal(1f, s.color.a));
                Take(play, wished[0]);
                play.Host.Wait(6f);
                // One coin per customer, so the total equals the loop counter: 1, then 2, then 3.
                Assert.Equal(customer, CoinsController.GetCoins());
            }
            Assert.Contains("sound: Klient est", play.Host.Output);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AFivePlusPlayerDragsTheTrayOntoTheCustomerAndAWrongItemIsNotPaid()
        {
            // The scene starts at MainMenu so the age can be set before BeachFeeding opens.
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("BeachFeeding");
            play.Host.Wait(4f);
            var wished = Wished();
            foreach (var food in wished) Take(play, food);
            // The wrong food is the first of the two fruits the customer did not wish for; First
            // throws if both are wished.
            var wrong = new[] { "FOOD_FRUIT_STRANGE", "FOOD_FRUIT_PINK" }.First(f => !wished.Contains(f));
            Take(play, wrong);
            // The customer is the enabled box collider whose Helper_clouds/Clouds child exists and
            // is active, that is, the one showing a wish.
            var customer = Object.FindObjectsOfType<BoxCollider2D>().First(c => c.enabled && c.transform.Find("Helper_clouds/Clouds") != null && c.transform.Find("Helper_clouds/Clouds").gameObject.activeSelf);
            play.Host.Drag(GameHost.ScreenPointOf("Tray"), Camera.main.WorldToScreenPoint(customer.bounds.center));
            // Allows 3 s for each item on the tray, including the wrong one, plus 3 s; with two
            // wished foods that is 3 × 3 + 3 = 12 s.
            play.Host.Wait(3f * (wished.Length + 1) + 3f);
            // Only the wished foods pay; the wrong item adds no coin to the table.
            Assert.Equal(wished.Length, MoneyController.Instance.CoinsOnTable.Count);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AnUnservedCustomerLeavesAndTheRoundEndsAtThePopUp()
        {
            var play = new Play("BeachFeeding");
            // After 20 s with nobody served, the leaving customer's sound must have played; 45
            // more seconds end the round, which still counts as finished.
            play.Host.Wait(20f);
            Assert.Contains("sound: hp-27", play.Host.Output);
            play.Host.Wait(45f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_BEACH).IsGameTypeFinished(GameType.GAME_FEEDER));
        }
    }
}

namespace Tests
{
    public class BeachSorterTests
    {
        /// <summary>
        /// Serve pairs each part with the machine at the same index, so this order must match the
        /// order Order() returns: wafer, ball, jam, decor.
        /// </summary>
        static readonly string[] Machines = { "List_wafers", "IceCream_machine", "Jam_machine", "Decor_machine" };

        /// <summary>The ice cream the waiting customer shows in its cloud: wafer, ball, jam, decor.</summary>
        static string[] Order() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.transform.parent != null && s.transform.parent.parent != null && s.transform.parent.parent.name == "IceCream"
                && s.transform.parent.parent.parent != null && s.transform.parent.parent.parent.name == "Food")
            .OrderBy(s => s.transform.parent.GetSiblingIndex()).Select(s => s.name).ToArray();

        /// <summary>Taps the four parts in turn, each when the bar has moved on to it; ends 5 s after the last, when the customer has the ice cream.</summary>
        static void Serve(Play play, string[] order)
        {
            // Waits 8 s between parts and 5 s after the last, so four parts take 3 × 8 + 5 = 29 s.
            for (int i = 0; i < order.Length; i++)
            {
                play.Host.Tap(Machines[i] + "/" + order[i]);
                play.Host.Wait(i < order.Length - 1 ? 8f : 5f);
            }
        }

        [Fact]
        public void ACustomerOrdersAnIceCreamThePlayerTapsEachPartAndTheCustomerPays()
        {
            var play = new Play("BeachSorter");
            play.Host.Wait(6f);
            var order = Order();
            Assert.Equal(4, order.Length);
            // Picks a wafer that is not the ordered one; tapping it must bring a speech line with
            // this prefix.
            var wrongWafer = new[] { "wafer_1", "wafer_2", "wafer_3" }.First(w => w != order[0]);
            play.NewLines();
            play.Host.Tap("List_wafers/" + wrongWafer);
            Assert.Contains(play.NewLines(), l => l.StartsWith("speech: hp-4"));

            Serve(play, order);
            play.Host.Wait(3f);
            Assert.Equal(4, CoinsController.GetCoins());
            Assert.Contains("sound: Zvyk morya (loop)", play.Host.Output);

            // A second customer arrives after 4 s, and its order is read again because it is
            // chosen anew.
            play.Host.Wait(4f);
            Serve(play, Order());
            play.Host.Wait(3f);
            Assert.True(CoinsController.GetCoins() > 4);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void WhenTheTimeRunsOutBetweenCustomersTheRoundStillEndsAtThePopUp()
        {
            var play = new Play("BeachSorter");
            play.Host.Wait(6f);
            Serve(play, Order());
            // The timer is set almost to zero right after a customer is served, so time runs out
            // while no order is open.
            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(6f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_BEACH).IsGameTypeFinished(GameType.GAME_SORTER));
        }
    }
}
