using System.Linq;
using Host;
using UnityEngine;
using VelbeLia.Spawners;
using Xunit;

namespace Tests
{
    public class CafeFindTests
    {
        /// <summary>The things the client at the table asks for: the items in its cloud.</summary>
        static string[] Wished() => Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.transform.parent != null && s.transform.parent.name == "lost_things").Select(s => s.name).ToArray();

        static void Give(Play play, string thing)
        {
            play.Host.Tap("available_things/things_set_0/" + thing);
            play.Host.Wait(2f);
        }

        [Fact]
        public void ThreeClientsEachGivenTheirTwoThingsPayAndTheRoundEndsWithThreeStars()
        {
            var play = new Play("CafeFind");
            for (int client = 0; client < 3; client++)
            {
                play.Host.Wait(client == 0 ? 6f : 4f);
                var wished = Wished();
                Assert.Equal(2, wished.Length);
                foreach (var thing in wished)
                    Give(play, thing);
                play.Host.Wait(4f);
            }
            Assert.Equal(3, GameHost.Find("clients_pool").GetComponent<CafeFindClientsSpawner>().countServedClients);
            play.Host.Wait(8f);
            Assert.Equal(6, CoinsController.GetCoins());
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CAFE).IsGameTypeFinished(GameType.GAME_FINDER));
            Assert.Equal(0, play.Exceptions);
        }
    
        [Fact]
        public void AFivePlusPlayerDragsThingsAWrongOneIsRefusedAndTheRoundEndsWhenTimeRunsOut()
        {
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            play.Host.OpenScene("CafeFind");
            play.Host.Wait(6f);
            var wished = Wished();
            var wrong = Enumerable.Range(1, 18).Select(k => "thing_" + k).First(t => !wished.Contains(t));
            var client = Camera.main.WorldToScreenPoint(GameHost.Find("clients_pool").GetComponent<CafeFindClientsSpawner>().ClientCurrPos());
            var wrongThing = GameHost.Find("things_set_0/" + wrong);
            var wrongPlace = wrongThing.transform.position;
            play.NewLines();
            play.Host.Drag(GameHost.ScreenPointOf("things_set_0/" + wrong), client);
            Assert.Contains(play.NewLines(), l => l == "sound: hp-47" || l == "sound: hp-48" || l == "sound: hp-49");
            play.Host.Wait(1f);
            Assert.Equal(wrongPlace, wrongThing.transform.position);
            Assert.True(wrongThing.activeSelf);

            var rightThing = GameHost.Find("things_set_0/" + wished[0]);
            play.Host.Drag(GameHost.ScreenPointOf("things_set_0/" + wished[0]), client);
            play.Host.Wait(4f);
            Assert.False(rightThing.activeSelf);
            Assert.Single(MoneyController.Instance.CoinsOnTable);

            play.Host.Wait(200f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }
    }
}
