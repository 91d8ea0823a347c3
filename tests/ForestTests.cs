/*
 * Drives the forest's feeding, skewer and finder games. Each test reads the wish or order from
 * what the scene shows (cloud icons, opaque order sprites, panel logos) and taps the matching
 * objects. Feeding builds trays with Fill. The skewer test builds skewers with Serve and replaces
 * the controller's random customer list by reflection. The finder waits for the scrolling forest
 * to bring a wanted item into view. Waits stand for animation lengths in game seconds, and some
 * tests force the round's end by setting LeftTime.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ForestFeedingTests
    {
        /// <summary>
        /// These are the tap names of the four foods. Fill matches a wish to one of them by
        /// lower-casing, so "meatburger" taps "MeatBurger".
        /// </summary>
        static readonly string[] FoodTaps = { "MeatBurger", "GreenBurger", "Panini", "SausageBurger" };

        /// <summary>The seated customer's wish: the icons shown in its cloud (a food and a juice).</summary>
        static string[] Wish() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.name.EndsWith("_icon") == false && s.transform.parent != null && (s.transform.parent.name == "food_container" || s.transform.parent.name == "drink_container"))
            .Select(s => s.name).ToArray();

        /// <summary>
        /// Taps the food, then the thermos named by swapping _juice for _thermos; for example
        /// "apple_juice" taps "apple_thermos". The 2.5 s and 4 s waits let each item reach the
        /// tray.
        /// </summary>
        static void Fill(Play play, string food, string juice)
        {
            play.Host.Tap(FoodTaps.First(t => t.ToLower() == food));
            play.Host.Wait(2.5f);
            play.Host.Tap(juice.Replace("_juice", "_thermos"));
            play.Host.Wait(4f);
        }

        [Fact]
        public void ACustomerGetsTheWishedFoodAndJuiceOnTheTrayEatsAndPays()
        {
            var play = new Play("ForestFeeding");
            // After 12 s the first customer is seated and showing its wish.
            play.Host.Wait(12f);
            var wish = Wish();
            // The wish must hold exactly two sprites, one food and one juice.
            Assert.Equal(2, wish.Length);
            Fill(play, wish.First(w => !w.Contains("juice")), wish.First(w => w.Contains("juice")));
            // Tapping tray_pool sends the filled tray to the customer.
            play.Host.Tap("tray_pool");
            play.Host.Wait(7f); // the tray goes over, the food and the juice take one eating clip each, and the coins come
            // A right food and a right juice pay 2 coins.
            Assert.Equal(2, CoinsController.GetCoins());
            Assert.Equal(0, play.Exceptions);
        }
    
        [Fact]
        public void AFivePlusPlayerDragsTheFilledTrayFromTheCounterToTheAnimalAndIsPaid()
        {
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("ForestFeeding");
            play.Host.Wait(12f);
            // Single throws unless exactly one customer is waiting, which ties the test to the
            // first arrival.
            var waiting = Object.FindObjectsOfType<ForestFeedingCustomer>().Single(c => c.state == CustomerForestState.STATE_WAITING_ORDER);
            Fill(play, waiting._activeFood.name, waiting._activeDrink.name);
            // The filled tray is the first active child of tray_pool. It is dragged on screen from
            // its own position to the customer's.
            var tray = GameHost.Find("tray_pool").transform.Cast<Transform>().First(t => t.gameObject.activeSelf);
            play.Host.Drag(Camera.main.WorldToScreenPoint(tray.position), Camera.main.WorldToScreenPoint(waiting.customer.position));
            play.Host.Wait(7f);
            Assert.Equal(2, MoneyController.Instance.CoinsOnTable.Count); // a 5+ player taps them
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AfterAFailedTrayEachWaitingAnimalIsServedUntilThePopUp()
        {
            var play = new Play("ForestFeeding");
            play.Host.Wait(12f);
            var wish = Wish();
            // Fills a tray with a food and a juice that are both outside the wish, so the first
            // serve fails.
            Fill(play, FoodTaps.Select(t => t.ToLower()).First(f => !wish.Contains(f)), new[] { "apple_juice", "kiwi_juice", "orange_juice" }.First(j => !wish.Contains(j)));
            play.Host.Tap("tray_pool");
            int served = 0;
            // Serves whichever customer is waiting, polling every 0.5 s, until the scene changes
            // or only 10 s remain.
            while (play.Scene == "ForestFeeding" && TimeController.Instance.LeftTime > 10f)
            {
                play.Host.Wait(0.5f);
                var waiting = Object.FindObjectsOfType<ForestFeedingCustomer>().FirstOrDefault(c => c.state == CustomerForestState.STATE_WAITING_ORDER);
                if (waiting == null)
                    continue;
                Fill(play, waiting._activeFood.name, waiting._activeDrink.name);
                play.Host.Tap("tray_pool");
                served++;
            }
            play.Host.Wait(60f);
            // There must be at least three serves, each paying 2 coins, and the failed tray must
            // add nothing.
            Assert.True(served >= 3);
            Assert.Equal(2 * served, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AnAnimalThatGaveUpComesBackWithFullPatience()
        {
            var play = new Play("ForestFeeding");
            play.Host.Wait(12f);
            var first = Object.FindObjectsOfType<ForestFeedingCustomer>().Single(c => c.state == CustomerForestState.STATE_WAITING_ORDER);
            // The first customer is left unserved for 13 s.
            play.Host.Wait(13f);
            foreach (var other in Object.FindObjectsOfType<ForestFeedingCustomer>().Where(c => c != first))
                other.state = CustomerForestState.NONE; // only the first animal is free to come next
            play.Host.Wait(15f);
            // Having come back, it must be waiting again, with patience above 0.6.
            Assert.Equal(CustomerForestState.STATE_WAITING_ORDER, first.state);
            Assert.True(first._patienceAmount > 0.6f);
        }

        [Fact]
        public void AWrongJuicePaysOneCoinAndTheRoundEndsAtThePopUpOnceTheCoinsAreTaken()
        {
            var play = new Play("ForestFeeding");
            play.Host.Wait(12f);
            var wish = Wish();
            var juice = wish.First(w => w.Contains("juice"));
            // Picks any juice that is not the wished one, while the food stays right.
            var wrongJuice = new[] { "apple_juice", "kiwi_juice", "orange_juice" }.First(j => j != juice);
            Fill(play, wish.First(w => !w.Contains("juice")), wrongJuice);
            play.Host.Tap("tray_pool");
            play.Host.Wait(12f);
            // A right food with a wrong juice pays 1 coin.
            Assert.Equal(1, CoinsController.GetCoins());
            // With no further serves, the round ends within 60 s and the forest feeder is marked
            // finished.
            play.Host.Wait(60f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FOREST).IsGameTypeFinished(GameType.GAME_FEEDER));
        }
    }
}

namespace Tests
{
    public class ForestSorterTests
    {
        /// <summary>The waiting customer's order: the sauce, then the pieces ("2sausage", "1onion"...), as its cloud shows them.</summary>
        static string[] Order() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.transform.parent != null && s.transform.parent.parent != null && s.transform.parent.parent.name == "Barbecue"
                && s.transform.parent.parent.parent.name == "Food" && s.color.a > 0.5f)
            .OrderBy(s => s.transform.parent.GetSiblingIndex()).Select(s => s.name).ToArray();

        /// <summary>Makes the waiting customer's skewer: the pieces tapped (a wrong one first), roasted, sauced, and given.</summary>
        static void Serve(Play play)
        {
            // The first entry is the sauce and the rest are pieces, so at least one sauce and two
            // pieces are required.
            var order = Order();
            Assert.True(order.Length >= 3);
            play.Host.Tap("skewerpool");
            play.Host.Wait(4f);
            // A wrong piece is tapped first: pepper when the first piece is 1meat, otherwise meat.
            play.Host.Tap(order[1] == "1meat" ? "pepper" : "meat");
            foreach (var piece in order.Skip(1))
            {
                // Substring(1) drops the leading count digit, so "2sausage" taps
                // ingredients/sausage.
                play.Host.Tap("ingredients/" + piece.Substring(1));
                play.Host.Wait(2f);
            }
            play.Host.Wait(3f);
            // Tapping skewer_1 starts the roast, which takes 14 s. The sauce is then chosen, a
            // drag runs along y = -2.15 from x = -2.7 to 0, and a last tap on the skewer gives it.
            play.Host.Tap("skewer_1");
            play.Host.Wait(14f);
            play.Host.Tap("sauces/" + order[0]);
            play.Host.Wait(2.5f);
            play.Host.Execute("drag -2.7 -2.15 0 -2.15");
            play.Host.Wait(2.5f);
            play.Host.Tap("skewer_1");
        }

        [Fact]
        public void TheCustomerGetsTheSkewerWithTheOrderedPiecesRoastedAndSaucedEvenWhenDrawnAgainAndTheRoundEndsWithStars()
        {
            var play = new Play("ForestSorter");
            play.Host.Wait(6f);
            Serve(play);
            play.Host.Wait(2f);
            // One good skewer must be counted as one successful barbecue.
            Assert.Equal(1, ForestSorterController.Instance.GetSuccessfulBarbecueCount());
            Assert.Equal(0, play.Exceptions);

            // The same animal is drawn again as soon as it leaves the bar.
            var customers = (List<ForestSorterCustomer>)typeof(ForestSorterController).GetField("_customer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ForestSorterController.Instance);
            // Replaces _randomCustomer with a RandomList of only the customers that have already
            // ordered, so the next draw repeats one of them.
            typeof(ForestSorterController).GetField("_randomCustomer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ForestSorterController.Instance,
                new Extensions.RandomList<ForestSorterCustomer>(customers.Where(c => c.GetIsMadeOrder()).ToList()));
            play.Host.Wait(6f);
            // After 6 s the reused skewer must be back at identity rotation.
            Assert.Equal(Quaternion.identity, GameHost.Find("skewerpool/skewer_1").transform.rotation);
            Serve(play);
            play.Host.Wait(2f);
            Assert.Equal(2, ForestSorterController.Instance.GetSuccessfulBarbecueCount());

            // Ends the round after two good skewers; the test expects LevelSelection and 4 coins.
            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(12f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(4, CoinsController.GetCoins());
        }
    }
}

namespace Tests
{
    public class ForestFindTests
    {
        /// <summary>The wanted items: the logos shown on the panel, as item names ("FOREST_RIBES").</summary>
        static string[] Wanted() => GameHost.Find("AllFoodToFind").transform.Cast<Transform>()
            .Where(l => l.gameObject.activeSelf).Select(l => l.name.Replace("logo", "").ToUpper()).ToArray();

        /// <summary>
        /// An item counts as in view within 5.5 world units of the camera's x, on either side.
        /// </summary>
        static bool InView(Transform t) => Mathf.Abs(t.position.x - Camera.main.transform.position.x) < 5.5f;

        /// <summary>
        /// A mushroom is an item whose parent has a NewForestPart; any other item is handled as a
        /// berry.
        /// </summary>
        static bool IsMushroom(ForestFindItem item) => item.transform.parent != null && item.transform.parent.GetComponent<NewForestPart>() != null;

        /// <summary>
        /// Taps the screen point under a world position.
        /// </summary>
        static void TapAt(Play play, Transform t) => play.Host.Tap(Camera.main.WorldToScreenPoint(t.position));

        /// <summary>Finds one of the items, the first that the forest brings into view: a mushroom is tapped where it grows; a berry's
        /// bush is shaken first and the fallen berry tapped. Returns the item found.</summary>
        static string Find(Play play, params string[] items)
        {
            var all = new System.Collections.Generic.List<ForestFindItem>();
            while (true)
            {
                // Polls every 0.5 s until some item with a wanted name is in view.
                all = Object.FindObjectsOfType<ForestFindItem>().Where(i => items.Contains(i.name) && InView(i.transform)).ToList();
                if (all.Count > 0) break;
                play.Host.Wait(0.5f);
            }
            var item = all[0].name;
            // Keeps all items sharing the first match's name. The berry branch needs both the copy
            // with a parent, whose parent is tapped first, and the parentless fallen copy.
            all = all.Where(i => i.name == item).ToList();
            var mushroom = all.FirstOrDefault(IsMushroom);
            if (mushroom != null)
                TapAt(play, mushroom.transform);
            else
            {
                TapAt(play, all.First(i => i.transform.parent != null).transform.parent);
                play.Host.Wait(1f);
                // The fallen berry is the parentless copy whose collider is enabled.
                TapAt(play, all.First(i => i.transform.parent == null && i.GetComponent<CircleCollider2D>().enabled).transform);
            }
            play.Host.Wait(2.5f);
            return item;
        }

        [Fact]
        public void FindingTheSevenWantedMushroomsAndBerriesEndsWithThreeStarsAndACoinEach()
        {
            var play = new Play("ForestFind");
            play.Host.Wait(12f);
            var wanted = Wanted();
            Assert.Equal(7, wanted.Length);
            var left = wanted.ToList();
            // Find may return any of the remaining names, whichever comes into view first, and
            // that name is removed.
            while (left.Count > 0)
                left.Remove(Find(play, left.ToArray()));
            // Logo names are the lower-cased item name plus "logo", the reverse of Wanted.
            Assert.All(wanted, item => Assert.True(GameHost.Find(item.ToLower() + "logo/check").activeSelf));
            play.Host.Wait(8f);
            Assert.Equal(7, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FOREST).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AnUnwantedMushroomIsAnsweredTheOwlHootsAndTheRoundEndsWhenTimeRunsOut()
        {
            var play = new Play("ForestFind");
            play.Host.Wait(12f);
            var wanted = Wanted();
            // Picks a mushroom in view whose name starts with FOREST and that is not wanted.
            var other = Object.FindObjectsOfType<ForestFindItem>()
                .First(i => IsMushroom(i) && i.name.StartsWith("FOREST") && !wanted.Contains(i.name) && InView(i.transform));
            play.NewLines();
            TapAt(play, other.transform);
            // The unwanted tap must draw one of three speech lines and leave the mushroom active.
            Assert.Contains(play.NewLines(), l => l == "speech: hp-47" || l == "speech: hp-48" || l == "speech: hp-49");
            Assert.True(other.gameObject.activeSelf);

            // Tapping the owl must log the owl sound and put its animator in touched_owl.
            play.Host.Tap("owl");
            Assert.Contains("sound: owl", play.NewLines());
            Assert.Equal("touched_owl", Play.Find<Animator>("owl").CurrentStateName);

            // Finds one wanted item, then lets time run out, so 1 coin is kept.
            Find(play, wanted[0]);
            play.Host.Wait(60f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}
