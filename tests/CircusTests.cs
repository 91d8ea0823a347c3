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
