/*
 * Checks the level-selection wheel and the scenes reached from it. Star state is read through two
 * helpers: a running DOTween tween on a star means it bounces, and an enabled collider means it
 * can be tapped. Progress is changed through DataController's location infos, and MoneyController
 * and CoinsController handle coins. A restart is a second Play on the same prefs file. Host.Wait
 * advances game time so that tweens, timers and scene loads can finish before the asserts.
 */
using System.IO;
using System.Linq;
using DG.Tweening;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class WheelTests
    {
        /// <summary>
        /// True while any DOTween tween targets the star's transform. Opened but unfinished stars
        /// bounce, and finished ones stand still.
        /// </summary>
        static bool Bounces(string star) => DOTween.IsTweening(GameHost.Find(star).transform);
        /// <summary>
        /// A star whose collider is disabled cannot be tapped. A tap on the closed FinderStar
        /// leaves the scene unchanged.
        /// </summary>
        static bool Open(string star) => Play.Find<Collider2D>(star).enabled;

        /// <summary>
        /// Gives a unique temp path with no file behind it, so Play starts from default prefs and
        /// saves there. Each caller deletes the file at the end.
        /// </summary>
        static string NewPrefsFile()
        {
            var file = Path.GetTempFileName();
            File.Delete(file);
            return file;
        }

        [Fact]
        public void NewPlayerSeesOnlyTheCafeFeedingStarOpenAndItOpensCafeFeeding()
        {
            var play = new Play("LevelSelection");
            Assert.True(Open("Cafe/Stars/FeedingStar"));
            Assert.True(Bounces("Cafe/Stars/FeedingStar"));
            Assert.False(Open("Cafe/Stars/FinderStar"));
            Assert.False(Open("Beach/Stars/SorterStar"));
            // The Forest logo shows its Logo_wb variant while nothing in that location is open.
            Assert.True(GameHost.Find("Forest/Logo/Logo_wb").activeSelf);

            play.Host.Tap("Cafe/Stars/FinderStar");
            play.Host.Wait(1f);
            Assert.Equal("LevelSelection", play.Scene);

            // Over two seconds the cafe cabin changes position while its z rotation stays 0 to
            // three decimals.
            var cabin = GameHost.Find("Cabins/Cafe").transform;
            var before = cabin.position;
            play.Host.Wait(2f);
            Assert.NotEqual(before, cabin.position);
            Assert.Equal(0f, cabin.eulerAngles.z, 3);

            play.Host.Tap("Cafe/Stars/FeedingStar");
            play.Host.Wait(1f);
            Assert.Equal("CafeFeeding", play.Scene);
        }

        [Fact]
        public void BallJumpsAndJukeboxOpensTheJukebox()
        {
            var play = new Play("LevelSelection");
            play.Host.Tap("Ball");
            Assert.Equal("Beach_Ball_Jump", Play.Find<Animator>("Ball").CurrentStateName);
            play.Host.Tap("Jukebox");
            play.Host.Wait(1f);
            Assert.Equal("Jukebox", play.Scene);
        }

        [Fact]
        public void SavedProgressShowsFinishedStarsStillAndOpenedOnesBouncing()
        {
            var prefs = NewPrefsFile();
            // The first run writes a finished cafe feeder and an opened beach sorter into the
            // prefs file. The second run rereads it, so the asserts check saved progress.
            new Play("LevelSelection", prefs);
            var cafe = DataController.GetLocationInfo(LocationType.LOCATION_CAFE);
            cafe.FinishGameType(GameType.GAME_FEEDER);
            DataController.GetLocationInfo(LocationType.LOCATION_BEACH).OpenGameType(GameType.GAME_SORTER);

            new Play("LevelSelection", prefs);
            Assert.True(Open("Cafe/Stars/FeedingStar"));
            Assert.False(Bounces("Cafe/Stars/FeedingStar"));
            Assert.True(Open("Beach/Stars/SorterStar"));
            Assert.True(Bounces("Beach/Stars/SorterStar"));
            // With a game opened there, the Beach logo shows its Logo_color variant.
            Assert.True(GameHost.Find("Beach/Logo/Logo_color").activeSelf);
            File.Delete(prefs);
        }

        [Fact]
        public void FinishingAGameWhileOnTheWheelStopsItsStarBouncing()
        {
            var play = new Play("LevelSelection");
            Assert.True(Bounces("Cafe/Stars/FeedingStar"));
            // Finishing a game on the open wheel stops its star after a second, without reopening
            // the scene.
            DataController.GetLocationInfo(LocationType.LOCATION_CAFE).FinishGameType(GameType.GAME_FEEDER);
            play.Host.Wait(1f);
            Assert.False(Bounces("Cafe/Stars/FeedingStar"));
            DataController.GetLocationInfo(LocationType.LOCATION_CAFE).OpenGameType(GameType.GAME_FINDER);
            // An opened game's star bounces at once, with no wait needed.
            Assert.True(Bounces("Cafe/Stars/FinderStar"));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void BackButtonLeadsFromAMiniGameToTheWheelAndFromTheWheelToTheMenu()
        {
            var play = new Play("LevelSelection");
            play.Host.Tap("Cafe/Stars/FeedingStar");
            play.Host.Wait(1f);
            play.Host.Tap("BackButton");
            play.Host.Wait(1f);
            Assert.Equal("LevelSelection", play.Scene);
            // On the wheel the back button shows the home sprite. Tapped from the wheel, it leads
            // to MainMenu, where the button is hidden.
            Assert.Equal("home", Play.Find<Image>("BackButton").sprite.name);
            play.Host.Tap("BackButton");
            play.Host.Wait(1f);
            Assert.Equal("MainMenu", play.Scene);
            Assert.False(BackButtonController.Instance.transform.Find("BackButton").gameObject.activeSelf);
        }

        [Fact]
        public void GamesLeftByTheBackButtonLeaveNothingRunningThatTheNextGameMeets()
        {
            var play = new Play("LevelSelection");
            // Each game runs for three seconds and is then left by the back button, before
            // CafeFind is played to its end.
            foreach (var game in new[] { "CafeFeeding", "FairFeeding", "FairFind" })
            {
                play.Host.OpenScene(game);
                play.Host.Wait(3f);
                play.Host.Tap("BackButton");
                play.Host.Wait(1f);
            }
            play.Host.OpenScene("CafeFind");
            play.Host.Wait(10f);
            TimeController.Instance.LeftTime = 0.05f; // the feedings answered the timer's end, the fair went on calling customers
            play.Host.Wait(15f);
            Assert.Equal("LevelSelection", play.Scene);
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void CoinsOnTheTableFlyToTheWalletWhenTappedAndTheBalanceSurvivesARestart()
        {
            var prefs = NewPrefsFile();
            var play = new Play("LevelSelection", prefs);
            var wallet = MoneyController.Instance;
            wallet.SetActiveState(true);
            // Two coins are sent from (0,0) toward (-4,-2). After 1.5 seconds both lie on the
            // table and none has been counted yet.
            wallet.PutCoinOnTable(new Vector3(0, 0), new Vector3(-4, -2), 2);
            play.Host.Wait(1.5f);
            Assert.Equal(2, wallet.CoinsOnTable.Count);
            Assert.Equal(0, CoinsController.GetCoins());

            // The coin's world position is turned into a screen point for the tap. One collected
            // coin makes the balance 1 and plays the coin sound.
            play.Host.Tap(Camera.main.WorldToScreenPoint(wallet.CoinsOnTable[0].transform.position));
            play.Host.Wait(1f);
            Assert.Equal(1, CoinsController.GetCoins());
            Assert.Equal("1", Play.Find<Text>("CoinsCount").text);
            Assert.Contains("sound: moneta", play.NewLines());

            // After a restart on the same prefs file, the wallet shows the saved balance of 1.
            new Play("LevelSelection", prefs);
            MoneyController.Instance.SetActiveState(true);
            Assert.Equal("1", Play.Find<Text>("CoinsCount").text);
            File.Delete(prefs);
        }

        [Fact]
        public void CoinsLeftOnTheTableAreCollectedByThemselvesAndAt2PlusTheyFlyStraightToTheWallet()
        {
            var play = new Play("ForestFeeding"); // its timer has not started in these seconds: coins on the table are taken by themselves only when no time is left
            var wallet = MoneyController.Instance;
            wallet.SetActiveState(true);
            // At AGE_FIVE_PLUS the coin stays on the table for 1.5 seconds and is collected within
            // the next five.
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            wallet.PutCoinOnTable(new Vector3(0, 0), new Vector3(-4, -2), 1);
            play.Host.Wait(1.5f);
            Assert.Single(wallet.CoinsOnTable);
            play.Host.Wait(5f);
            Assert.Equal(1, CoinsController.GetCoins());

            // At AGE_TWO_PLUS the coin never stays on the table. It is counted within 1.5 seconds,
            // making the total 2.
            AgeController.SetAge(Age.AGE_TWO_PLUS);
            wallet.PutCoinOnTable(new Vector3(0, 0), new Vector3(-4, -2), 1);
            play.Host.Wait(1.5f);
            Assert.Empty(wallet.CoinsOnTable);
            Assert.Equal(2, CoinsController.GetCoins());
        }

        [Fact]
        public void SoundsTurnedOffInTheMenuStaySilentAfterARestart()
        {
            var prefs = NewPrefsFile();
            var play = new Play("MainMenu", prefs);
            // The menu has no MusicToggle, and Find throws ArgumentException for a missing object.
            Assert.Throws<System.ArgumentException>(() => GameHost.Find("MusicToggle"));
            play.Host.Tap("SoundsToggle");
            play.NewLines();
            play.Host.Tap("Tab");
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("sound:"));

            play = new Play("MainMenu", prefs);
            // After the restart the toggle is still on and Tab makes no sound, but music lines are
            // still printed.
            Assert.True(Play.Find<Toggle>("SoundsToggle").isOn);
            play.NewLines();
            play.Host.Tap("Tab");
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("sound:"));
            Assert.Contains(play.Host.Output, l => l.StartsWith("music:"));
            File.Delete(prefs);
        }
    }
}
