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

namespace Tests
{
    public class CafeFeedingTests
    {
        /// <summary>The picked client's order, as its cloud shows it: a dessert and a coffee.</summary>
        static string Ordered(string kind) => GameHost.Find(kind + "_container").transform.Cast<Transform>().Single(i => i.gameObject.activeSelf).name;

        /// <summary>Chooses a product from its machine's menu and, once it is out, puts it on the salver.</summary>
        static void Serve(Play play, string product)
        {
            var kind = product.Split('_')[0];
            play.Host.Tap(kind + "_menu_list/" + product);
            play.Host.Wait(kind == "coffee" ? 3f : 2f);
            play.Host.Tap("available_orders/" + product);
            play.Host.Wait(2f);
        }

        static void PickClient(Play play)
        {
            play.Host.Wait(2f);
            play.Host.Tap("clients_pool/" + GameHost.Find("clients_pool").transform.Cast<Transform>().First(c => c.gameObject.activeSelf).name + "/character");
            play.Host.Wait(12f);
        }

        [Fact]
        public void ThreePickedClientsGetTheOrderedDessertAndCoffeeEachPayTwoCoinsForEachAndTheRoundEndsWithStars()
        {
            var play = new Play("CafeFeeding");
            for (int client = 1; client <= 3; client++)
            {
                PickClient(play);
                Serve(play, Ordered("dessert"));
                Serve(play, Ordered("coffee"));
                play.Host.Wait(12f);
                Assert.Equal(4 * client, CoinsController.GetCoins());
            }
            play.Host.Wait(10f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AClientGivenTwoWrongThingsThrowsTheSecondAwayPaysOnlyForTheFirstAndTheRoundEndsAtThePopUp()
        {
            var play = new Play("CafeFeeding");
            PickClient(play);
            string Other(string kind) => kind + "_" + (Ordered(kind) == kind + "_1" ? 2 : 1);
            var dessert = Other("dessert");
            var coffee = Other("coffee");
            Serve(play, dessert);
            Serve(play, coffee);
            play.NewLines();
            play.Host.Wait(15f);
            var lines = play.NewLines();
            Assert.Contains("sound: hp-26", lines);
            Assert.Equal(coffee, Play.Find<SpriteRenderer>("trash/thrown").sprite.name);
            Assert.Equal(1, CoinsController.GetCoins());

            play.Host.Wait(200f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.True(DataController.GetLocationInfo(LocationType.LOCATION_CAFE).IsGameTypeFinished(GameType.GAME_FEEDER));
            Assert.Equal(0, play.Exceptions);
        }
    }
}
