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
