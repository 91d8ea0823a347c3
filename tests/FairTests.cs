using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FairFindTests
    {
        static readonly string[] Items = { "hippycake", "lollipop", "hipposurprise", "hippobar", "hippochocolate", "lemonsoda", "mojitosoda" };

        static string Shown(string item) => Object.FindObjectsOfType<CircleCollider2D>()
            .First(c => c.enabled && c.name.StartsWith("fair_" + item + "_")).name;

        [Fact]
        public void FairFindAllSevenSweetsAndDrinksEndsAtThePopUpWithCoins()
        {
            var play = new Play("FairFind");
            play.Host.Wait(6f);
            foreach (var item in Items)
            {
                play.Host.Tap(Shown(item));
                play.Host.Wait(0.2f);
            }
            play.Host.Wait(3f);
            Assert.All(Items, item => Assert.True(GameHost.Find($"fair_{item}_logo/check").activeSelf));
            play.Host.Wait(10f);
            Assert.Equal(7, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FAIR).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void FairFindHintsAWantedItemAfter8SecondsAndEndsWhenTimeRunsOut()
        {
            var play = new Play("FairFind");
            play.Host.Wait(6f);
            play.Host.Tap(Shown("lollipop"));
            play.Host.Wait(9f);
            Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), s => s.sortingOrder == 200 && s.name.StartsWith("fair_mojitosoda_"));
            play.Host.Wait(60f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}
