/*
 * Drives the main menu scene through Play and checks its printed output lines, the active scene,
 * button and animator state, and PlayerPrefs after start, taps and age changes. Each test builds a
 * new Play, which resets the game's static state and opens the scene. NewLines is called before
 * the step under test so that its assertions see only what that step printed. Tests that save
 * settings pass Play a temp path whose file has been deleted, so the run starts with no saved
 * prefs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void StartPlaysTheFirstSongAndTheHelperSpeaksEvery15To25Seconds()
        {
            var play = new Play("MainMenu");
            Assert.Contains("music: Loop 1 song (loop) (volume 0.15)", play.NewLines());

            // The waits add up to 25.5 seconds: no speech by 14.5 and exactly one line by 25.5.
            // With Play's fixed random seed, the next 25 seconds also hold exactly one line.
            play.Host.Wait(14.5f);
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("speech:"));
            play.Host.Wait(11f);
            var first = play.NewLines().Where(l => l.StartsWith("speech:")).ToList();
            Assert.Single(first);
            // The spoken line must be one of the three clip names hp-1, hp-2 or hp-3.
            Assert.Matches("^speech: hp-[123]$", first[0]);
            play.Host.Wait(25f);
            Assert.Single(play.NewLines(), l => l.StartsWith("speech:"));
            Assert.Equal(0, play.Exceptions);
        }

        [Fact]
        public void AgeButtonSavesTheAgeDisablesBothButtonsAndOpensTheWheel()
        {
            // The temp file is deleted right away, so only the unused path is kept and the first
            // Play starts from default prefs.
            var prefs = Path.GetTempFileName();
            File.Delete(prefs);
            var play = new Play("MainMenu", prefs);
            play.NewLines();

            play.Host.Tap("Button2Plus");
            Assert.Contains("sound: knopka", play.NewLines());
            Assert.False(Play.Find<Button>("Button2Plus").interactable);
            Assert.False(Play.Find<Button>("Button5Plus").interactable);
            // The scene change is asserted only after a second has passed.
            play.Host.Wait(1f);
            Assert.Equal("LevelSelection", play.Scene);

            // A second Play reads the prefs file again, so the saved age is read back from disk,
            // not from memory.
            new Play("MainMenu", prefs);
            Assert.Equal((int)Age.AGE_TWO_PLUS, PlayerPrefs.GetInt(AgeController.AGE_PREFERENCES));
            File.Delete(prefs);
        }

        [Fact]
        public void JukeboxButtonOpensTheJukebox()
        {
            var play = new Play("MainMenu");
            play.Host.Tap("ButtonJukebox");
            play.Host.Wait(1f);
            Assert.Equal("Jukebox", play.Scene);
        }

        [Fact]
        public void TappingTheTabAnimalPlaysItsAnimationAndSound()
        {
            var play = new Play("MainMenu");
            play.NewLines();
            play.Host.Tap("Tab");
            Assert.Equal("tap", Play.Find<Animator>("Tab").CurrentStateName);
            Assert.Contains("sound: vubor nyjnux predmetov", play.NewLines());
        }

        [Fact]
        public void TapOnNothingDoesNothing()
        {
            var play = new Play("MainMenu");
            play.NewLines();
            // A raw host tap at a point with nothing under it: nothing may be printed, the scene
            // must not change and Tab must stay idle.
            play.Host.Execute("tap -6 -4");
            play.Host.Wait(1f);
            Assert.Empty(play.NewLines());
            Assert.Equal("MainMenu", play.Scene);
            Assert.Equal("idle", Play.Find<Animator>("Tab").CurrentStateName);
        }

        [Fact]
        public void AgeIsOverriddenInMenuScenesAndAnUndefinedAgeIsRejected()
        {
            var play = new Play("MainMenu");
            AgeController.SetAge(Age.AGE_FIVE_PLUS);
            // In the menu scene, reads report AGE_NO_RATING whatever was set.
            Assert.True(AgeController.IsAge(Age.AGE_NO_RATING));
            Assert.Equal(Age.AGE_NO_RATING, AgeController.GetAge());

            AgeController.SetAge((Age)42);
            Assert.Contains(play.NewLines(), l => l.StartsWith("error: Chosen age [value equals = 42]"));
            // The stored value is still the one set before: the undefined age 42 was logged as an
            // error and not saved.
            Assert.Equal((int)Age.AGE_FIVE_PLUS, PlayerPrefs.GetInt(AgeController.AGE_PREFERENCES));
        }
    }
}
