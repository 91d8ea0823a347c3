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

namespace Tests
{
    public class FairFeedingTests
    {
        static FairFeedingClient Client() => FairFeedingController.Instance.servicedClient.GetComponent<FairFeedingClient>();
        static string Wish(GameObject icon) => icon.name.Split('_').Last();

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
                var client = Client();
                Serve(play, Wish(client.candy), Wish(client.lollipop));
                play.Host.Wait(i < 2 ? 8f : 6f);
            }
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
            var wrong = new[] { "red", "green", "yellow" }.First(l => l != Wish(client.lollipop));
            Serve(play, Wish(client.candy), wrong);
            play.Host.Wait(8f);
            Assert.Equal(1, CoinsController.GetCoins());

            var next = Client();
            Assert.NotSame(client, next);
            play.Host.Wait(40f);
            Assert.Equal(1, FairFeedingController.Instance.servicedFailed);
        }
    }
}
