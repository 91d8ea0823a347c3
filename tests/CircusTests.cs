/*
 * Plays three circus mini-games through the Play harness: finding packages, serving popcorn and
 * cotton candy, and cooking hot dogs or burgers. The sorter helpers read the cooking controller's
 * private order through reflection and turn each enum value into an object name with Suffix, so
 * that Cook and the refusal test tap the right buns, sauces and ingredients. AssertShowsOneOrder
 * checks that an order display holds the expected parts. The remaining checks cover coins, hints,
 * sounds, star images, scene changes and location progress after fixed waits.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CircusFindTests
    {
        /// <summary>
        /// Lists the enabled package colliders, unsorted; after a package is found it is no longer
        /// listed.
        /// </summary>
        static string[] Scattered() => Object.FindObjectsOfType<CircleCollider2D>()
            .Where(c => c.enabled && c.name.StartsWith("circus_package_")).Select(c => c.name).ToArray();

        [Fact]
        public void TheTornadoScattersFifteenPackagesAndFindingAllEndsAtThePopUpWithCoins()
        {
            var play = new Play("CircusFind");
            play.Host.Wait(2.5f);
            var packages = Scattered();
            // After 2.5 s the tornado must have scattered exactly 15 packages; each is tapped 0.2
            // s apart.
            Assert.Equal(15, packages.Length);
            foreach (var package in packages)
            {
                play.Host.Tap(package);
                play.Host.Wait(0.2f);
            }
            play.Host.Wait(6f);
            // The counter on the package logo must read "0" once all packages are found; ten
            // seconds later there is one coin per package.
            Assert.Equal("0", GameHost.Find("circus_package_logo/count").GetComponent<UnityEngine.UI.Text>().text);
            play.Host.Wait(10f);
            Assert.Equal(15, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void APackageIsHintedAfter8SecondsAndTheRoundEndsWhenTimeRunsOut()
        {
            var play = new Play("CircusFind");
            play.Host.Wait(2.5f);
            play.Host.Tap(Scattered()[0]);
            play.Host.Wait(12f);
            // 12 s after the first find, past the 8 s hint delay, a package sprite must have
            // sorting order 200.
            Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), s => s.sortingOrder == 200 && s.name.StartsWith("circus_package_"));
            play.Host.Wait(52f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}

namespace Tests
{
    public class CircusFeedingTests
    {
        /// <summary>
        /// Returns the last underscore-separated part of the first active child's name under
        /// FoodOrdered/kind; a child named "a_b_3" gives "3".
        /// </summary>
        static string Wished(string kind) => GameHost.Find("FoodOrdered/" + kind).transform.Cast<Transform>()
            .First(t => t.gameObject.activeSelf).name.Split('_').Last();

        [Fact]
        public void TheBarCustomerGetsTheWishedPopcornAndCottonCandyAndPaysForEach()
        {
            var play = new Play("CircusFeeding");
            // Waits 12 s for the customer to reach the bar; the popcorn package and sugar chosen
            // must match the order shown.
            play.Host.Wait(12f);
            string corn = Wished("corn"), sugar = Wished("candy");
            play.Host.Tap("PopcornPackages/popcorn_package_" + corn);
            play.Host.Wait(4f);
            play.Host.Tap("sugar_" + sugar);
            play.Host.Wait(2.5f);
            play.Host.Tap("CottonCandyDummy");
            play.Host.Wait(3f);
            Assert.Contains("sound: vata (loop)", play.Host.Output);
            play.Host.Tap("Tray");
            play.Host.Wait(3f);
            // One coin for the popcorn and one for the candy.
            Assert.Equal(2, CoinsController.GetCoins());
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AFivePlusPlayerSpinsTheCandyAndTheCustomerAtTheBarWhenTheBellRingsIsServedBeforeThePopUp()
        {
            var play = new Play("CircusFeeding");
            // The age is set here, after CircusFeeding has already opened.
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.Wait(12f);
            play.Host.Tap("PopcornPackages/popcorn_package_" + Wished("corn"));
            play.Host.Wait(4f);
            play.Host.Tap("sugar_" + Wished("candy"));
            play.Host.Wait(2.5f);
            play.Host.Execute("drag CottonCandyDummy 2 -1 3");
            // With almost no time left, the tray is tapped just as time runs out; the customer
            // must be served, with no disappointed voice, before the pop-up.
            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(1f);
            play.Host.Tap("Tray");
            play.Host.Wait(8f);
            Assert.DoesNotContain("speech: hp-27", play.Host.Output);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CIRCUS).IsGameTypeFinished(GameType.GAME_FEEDER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void ACustomerLeavesDisappointedWhenPatienceRunsOutAndTheRoundEndsAtThePopUp()
        {
            var play = new Play("CircusFeeding");
            play.Host.Wait(45f);
            Assert.Contains("speech: hp-27", play.Host.Output);
            int stars = 0;
            // Counts star images once per second, for up to 55 s and while the scene is still
            // CircusFeeding, keeping the highest count seen.
            for (int second = 0; second < 55 && play.Scene == "CircusFeeding"; second++)
            {
                play.Host.Wait(1f);
                stars = System.Math.Max(stars, Object.FindObjectsOfType<UnityEngine.UI.Image>().Count(i => i.sprite != null && i.sprite.name == "MenuLevelStar_2"));
            }
            Assert.Equal(1, stars); // nobody served: the least there is
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CIRCUS).IsGameTypeFinished(GameType.GAME_FEEDER));
        }
    }
}

namespace Tests
{
    public class CircusSorterTests
    {
        /// <summary>
        /// Reads the private _order property of the scene's cooking controller; a missing property
        /// or controller makes this throw.
        /// </summary>
        static CircusSorterOrder Order() =>
            (CircusSorterOrder)typeof(CircusSorterCookingController)
                .GetProperty("_order", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Object.FindObjectOfType<CircusSorterCookingController>());

        /// <summary>
        /// Returns the enum name after its first underscore, in lower case: a value named X_WHITE
        /// gives "white", and a name with no underscore is returned whole, since IndexOf gives −1
        /// and +1 makes 0.
        /// </summary>
        static string Suffix(System.Enum value) => value.ToString().Substring(value.ToString().IndexOf('_') + 1).ToLower();

        /// <summary>Cooks the ordered food by taps, as a 2+ player does: buns, sauce rubbed on, ingredients, top bun.</summary>
        static void Cook(Play play)
        {
            var order = Order();
            string food = Suffix(order.foodType), colour = Suffix(order.bunsColor);
            play.Host.Tap($"bun_{food}_{colour}_bottom");
            play.Host.Wait(2f);
            play.Host.Tap("sauce_" + Suffix(order.sauce));
            // This drag from (1.5, 0.49) to (3.1, 0.49) rubs the sauce on.
            play.Host.Execute("drag 1.5 0.49 3.1 0.49");
            play.Host.Wait(1.5f);
            foreach (var ingridient in order.ingridients)
            {
                var name = Suffix(ingridient);
                // A sausage is named after the food (sausage_hotdog or sausage_burger), while
                // every other ingredient shares the name part _hotdog_burger.
                play.Host.Tap(name == "sausage" ? "sausage_" + food : name + "_hotdog_burger");
                play.Host.Wait(0.7f);
            }
            play.Host.Tap($"bun_{food}_{colour}_top");
        }

        /// <summary>The shown parts of an order display: three ingredients, one bun and one sauce.</summary>
        static void AssertShowsOneOrder(string display) =>
            Assert.Equal(new[] { "buns", "ingridients", "ingridients", "ingridients", "sauce" },
                GameHost.Find(display).GetComponentsInChildren<SpriteRenderer>().Where(s => s.transform.parent.name != display)
                    .Select(s => s.transform.parent.parent.name == "buns" ? "buns" : s.transform.parent.name).OrderBy(n => n));

        [Fact]
        public void ACustomerOrdersTheKitchenCooksItAndTheCustomerPaysForThePackedFood()
        {
            var play = new Play("CircusSorter");
            // The order shows after 4 s, and after 4 s more the game has moved on to the kitchen
            // scene.
            play.Host.Wait(4f);
            AssertShowsOneOrder("FoodOrdered");
            play.Host.Wait(4f);
            Assert.Equal("CircusCooking", play.Scene);
            Cook(play);
            play.Host.Wait(3f);
            Assert.Equal("CircusSorter", play.Scene);
            play.Host.Wait(1f);
            // The first tap on Food shows the packed order; the second tap hands it over, paying
            // 4–5 coins, and a new order then appears.
            play.Host.Tap("Food");
            play.Host.Wait(1.5f);
            AssertShowsOneOrder("Food");
            play.Host.Tap("Food");
            play.Host.Wait(4f);
            Assert.InRange(CoinsController.GetCoins(), 4, 5);
            AssertShowsOneOrder("FoodOrdered");

            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(6f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CIRCUS).IsGameTypeFinished(GameType.GAME_SORTER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void TheKitchenRefusesWrongBunsAndAnIngredientOutOfTurn()
        {
            var play = new Play("CircusCooking");
            var order = Order();
            string food = Suffix(order.foodType), colour = Suffix(order.bunsColor);
            // Flips the colour between white and black, so the tapped bun is never the ordered
            // one.
            string wrongColour = colour == "white" ? "black" : "white";
            play.NewLines();
            play.Host.Tap($"bun_{food}_{wrongColour}_bottom");
            Assert.Contains("speech: hp-47", play.NewLines());
            // A refused bun stays on BunsShelf.
            Assert.Equal("BunsShelf", GameHost.Find($"buns_{food}_{wrongColour}").transform.parent.name);

            play.Host.Tap($"bun_{food}_{colour}_bottom");
            play.Host.Wait(2f);
            play.Host.Tap("sauce_" + Suffix(order.sauce));
            play.Host.Execute("drag 1.5 0.49 3.1 0.49");
            play.Host.Wait(1.5f);
            // The last ingredient is tapped first; being out of turn, it must be refused with the
            // same speech.
            var outOfTurn = Suffix(order.ingridients.Last());
            play.Host.Wait(2f);
            play.NewLines();
            play.Host.Tap(outOfTurn == "sausage" ? "sausage_" + food : outOfTurn + "_hotdog_burger");
            Assert.Contains("speech: hp-47", play.NewLines());

            play.Host.Wait(2f);
            foreach (var ingridient in order.ingridients.Take(order.ingridients.Count - 1))
            {
                play.Host.Tap(Suffix(ingridient) + "_hotdog_burger");
                play.Host.Wait(0.7f);
            }
            Assert.Equal("sausage", outOfTurn);
            play.NewLines();
            // Taps the sausage of the other food, which must be refused; afterwards FoodParts must
            // hold exactly two children named sausage_.
            play.Host.Tap(food == "hotdog" ? "sausage_burger" : "sausage_hotdog");
            Assert.Contains("speech: hp-47", play.NewLines());
            Assert.Equal(2, GameHost.Find("FoodParts").transform.Cast<Transform>().Count(t => t.name.StartsWith("sausage_")));
        }
    }
}
