using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BeachTests
    {
        static readonly string[] Items = { "ball", "bucket", "circle", "hat", "shell", "ship", "shovel" };

        /// <summary>The names of the beach items of one type that lie on the sand, ready to be tapped.</summary>
        static string[] OnSand(string item) => Object.FindObjectsOfType<CircleCollider2D>()
            .Where(c => c.enabled && c.name.StartsWith("beach_" + item + "_")).Select(c => c.name).OrderBy(n => n).ToArray();

        [Fact]
        public void BeachFindAllSevenItemsEndsAtThePopUpWithCoinsAndOpensTheNextGame()
        {
            var play = new Play("BeachFind");
            play.Host.Wait(1.5f);
            foreach (var item in Items)
            {
                play.Host.Tap(OnSand(item)[0]);
                play.Host.Wait(0.3f);
            }
            play.Host.Wait(2.5f);
            Assert.All(Items, item => Assert.True(GameHost.Find($"beach_{item}_logo/check").activeSelf));
            play.Host.Wait(5f);
            Assert.Equal(7, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_BEACH).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_FAIR).IsGameTypeOpen(GameType.GAME_FEEDER));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void BeachFindAnswersAFoundTypeWithAVoiceHintsAfter8SecondsAndEndsWhenTimeRunsOut()
        {
            var play = new Play("BeachFind");
            play.Host.Wait(1.5f);
            var balls = OnSand("ball");
            play.Host.Tap(balls[0]);
            play.Host.Wait(2f);
            play.NewLines();
            play.Host.Tap(balls[1]);
            Assert.Contains(play.NewLines(), l => l == "speech: hp-47" || l == "speech: hp-117");
            Assert.Equal("1", GameHost.Find("beach_bucket_logo/count").GetComponent<Text>().text);

            play.Host.Wait(8.5f);
            var hinted = Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.sortingOrder == 200).ToList();
            Assert.Single(hinted);
            Assert.StartsWith("beach_shovel_", hinted[0].name);

            play.Host.Wait(50f);
            Assert.Contains(play.Host.Output, l => l == "sound: moneta");
            play.Host.Wait(3f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(1, CoinsController.GetCoins());
        }
    }
}
