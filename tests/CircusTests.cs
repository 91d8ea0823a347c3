using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CircusFindTests
    {
        static string[] Scattered() => Object.FindObjectsOfType<CircleCollider2D>()
            .Where(c => c.enabled && c.name.StartsWith("circus_package_")).Select(c => c.name).ToArray();

        [Fact]
        public void TheTornadoScattersFifteenPackagesAndFindingAllEndsAtThePopUpWithCoins()
        {
            var play = new Play("CircusFind");
            play.Host.Wait(2.5f);
            var packages = Scattered();
            Assert.Equal(15, packages.Length);
            foreach (var package in packages)
            {
                play.Host.Tap(package);
                play.Host.Wait(0.2f);
            }
            play.Host.Wait(6f);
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
        static string Wished(string kind) => GameHost.Find("FoodOrdered/" + kind).transform.Cast<Transform>()
            .First(t => t.gameObject.activeSelf).name.Split('_').Last();

        [Fact]
        public void TheBarCustomerGetsTheWishedPopcornAndCottonCandyAndPaysForEach()
        {
            var play = new Play("CircusFeeding");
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
            Assert.Equal(2, CoinsController.GetCoins());
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void ACustomerLeavesDisappointedWhenPatienceRunsOutAndTheRoundEndsAtThePopUp()
        {
            var play = new Play("CircusFeeding");
            play.Host.Wait(45f);
            Assert.Contains("speech: hp-27", play.Host.Output);
            play.Host.Wait(55f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CIRCUS).IsGameTypeFinished(GameType.GAME_FEEDER));
        }
    }
}
