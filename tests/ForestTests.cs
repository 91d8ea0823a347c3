using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ForestFeedingTests
    {
        static readonly string[] FoodTaps = { "MeatBurger", "GreenBurger", "Panini", "SausageBurger" };

        /// <summary>The seated customer's wish: the icons shown in its cloud (a food and a juice).</summary>
        static string[] Wish() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.name.EndsWith("_icon") == false && s.transform.parent != null && (s.transform.parent.name == "food_container" || s.transform.parent.name == "drink_container"))
            .Select(s => s.name).ToArray();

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
            play.Host.Wait(12f);
            var wish = Wish();
            Assert.Equal(2, wish.Length);
            Fill(play, wish.First(w => !w.Contains("juice")), wish.First(w => w.Contains("juice")));
            play.Host.Tap("tray_pool");
            play.Host.Wait(12f);
            Assert.Equal(2, CoinsController.GetCoins());
            Assert.Equal(0, play.Exceptions);
        }
    
        [Fact]
        public void AWrongJuicePaysOneCoinAndTheRoundEndsAtThePopUpOnceTheCoinsAreTaken()
        {
            var play = new Play("ForestFeeding");
            play.Host.Wait(12f);
            var wish = Wish();
            var juice = wish.First(w => w.Contains("juice"));
            var wrongJuice = new[] { "apple_juice", "kiwi_juice", "orange_juice" }.First(j => j != juice);
            Fill(play, wish.First(w => !w.Contains("juice")), wrongJuice);
            play.Host.Tap("tray_pool");
            play.Host.Wait(12f);
            Assert.Equal(1, CoinsController.GetCoins());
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

        [Fact]
        public void TheCustomerGetsTheSkewerWithTheOrderedPiecesRoastedAndSaucedAndTheRoundEndsWithStars()
        {
            var play = new Play("ForestSorter");
            play.Host.Wait(6f);
            var order = Order();
            Assert.True(order.Length >= 3);
            play.Host.Tap("skewerpool");
            play.Host.Wait(4f);
            play.NewLines();
            play.Host.Tap(order[1] == "1meat" ? "pepper" : "meat");
            foreach (var piece in order.Skip(1))
            {
                play.Host.Tap("ingredients/" + piece.Substring(1));
                play.Host.Wait(2f);
            }
            play.Host.Wait(3f);
            play.Host.Tap("skewer_1");
            play.Host.Wait(14f);
            play.Host.Tap("sauces/" + order[0]);
            play.Host.Wait(2.5f);
            play.Host.Execute("drag -2.7 -2.15 0 -2.15");
            play.Host.Wait(2.5f);
            play.Host.Tap("skewer_1");
            play.Host.Wait(2f);
            Assert.Equal(1, ForestSorterController.Instance.GetSuccessfulBarbecueCount());
            Assert.Equal(0, play.Exceptions);

            TimeController.Instance.LeftTime = 0.05f;
            play.Host.Wait(12f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(2, CoinsController.GetCoins());
        }
    }
}
