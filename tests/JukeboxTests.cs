/*
 * Checks the jukebox scene and the music player through the log lines Play collects, the
 * AudioManager's active clips and the covers' colours and sprites. Songs and covers are numbered
 * from 1 here and mapped to 0-based list and element indices.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class JukeboxTests
    {
        static AudioClip Song(int number) => AudioManager.Instance.GetMusicList()[number - 1];
        /// <summary>
        /// Cover n is found under "Element index [n-1]".
        /// </summary>
        static SpriteRenderer Cover(int number) => Play.Find<SpriteRenderer>($"Element index [{number - 1}]/Cover");

        [Fact]
        public void ZoomInScrollToASongTakeItOutAndBackPaidSongsStayLockedThenZoomOut()
        {
            var play = new Play("Jukebox");
            play.Host.Tap("Jukebox");
            play.Host.Wait(2.5f);
            // Tapping the jukebox zooms the camera to size 3, compared to two decimal places.
            Assert.Equal(3f, Camera.main.orthographicSize, 2);

            play.NewLines();
            // A drag from y = 1.5 to 2.75 scrolls to song 2, which starts looping at volume 0.15.
            play.Host.Execute("drag 0 1.5 0 2.75");
            play.Host.Wait(1f);
            Assert.Contains("music: Loop 2 song (loop) (volume 0.15)", play.NewLines());
            // Each tap on Scroll toggles the shown song: the first deactivates its clip and greys
            // its cover, the second restores both.
            play.Host.Tap("Scroll");
            Assert.False(AudioManager.Instance.IsActiveClip(Song(2)));
            Assert.Equal(Color.gray, Cover(2).color);
            play.Host.Tap("Scroll");
            Assert.True(AudioManager.Instance.IsActiveClip(Song(2)));
            Assert.Equal(Color.white, Cover(2).color);

            // A longer drag reaches song 8. Tapping it keeps the song_locked cover, and the second
            // tap asks billing for SKU_ADMOB, which is refused, so the clip stays inactive.
            play.Host.Execute("drag 0 1.5 0 9");
            play.Host.Wait(1f);
            Assert.Contains("music: Loop 8 song (loop) (volume 0.15)", play.NewLines());
            play.Host.Tap("Scroll");
            Assert.Equal("song_locked", Cover(8).sprite.name);
            play.Host.Tap("Scroll");
            Assert.Contains("billing: purchase of SKU_ADMOB refused", play.NewLines());
            Assert.False(AudioManager.Instance.IsActiveClip(Song(8)));
            Assert.Equal("song_locked", Cover(8).sprite.name);

            // Tapping at (0, -4) zooms out to size 7.84. After that, Scroll taps change no clip
            // and send no billing request.
            play.Host.Execute("tap 0 -4");
            play.Host.Wait(2.5f);
            Assert.Equal(7.84f, Camera.main.orthographicSize, 2);
            play.Host.Tap("Scroll");
            Assert.False(AudioManager.Instance.IsActiveClip(Song(8)));
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("billing:"));
        }

        [Fact]
        public void DecorationsBounceWithAClickButNotTwiceAtOnce()
        {
            var play = new Play("Jukebox");
            play.NewLines();
            play.Host.Tap("Picture");
            Assert.Equal("bounce", Play.Find<Animator>("Picture").CurrentStateName);
            // A second tap during the bounce plays no second knopka sound.
            play.Host.Tap("Picture");
            Assert.Single(play.NewLines(), "sound: knopka");

            play.Host.Tap("LeftFlower");
            Assert.Equal("bounce", Play.Find<Animator>("LeftFlower").CurrentStateName);
            // The flower's tap also plays its Petals particles.
            Assert.True(Play.Find<ParticleSystem>("LeftFlower/Image_Tree/Petals").isPlaying);
            Assert.Contains("sound: knopka", play.NewLines());
        }

        [Fact]
        public void MusicGoesOnAcrossScenesAndMovesOnEveryMinuteToTheNextActiveUnpaidSong()
        {
            var play = new Play("MainMenu");
            Assert.Contains("music: Loop 1 song (loop) (volume 0.15)", play.NewLines());
            play.Host.Tap("ButtonJukebox");
            play.Host.Wait(1f);
            // The music started in MainMenu goes on in the jukebox scene without a new music line.
            Assert.DoesNotContain(play.NewLines(), l => l.StartsWith("music:"));
            Assert.True(AudioPlayer.Instance.IsMusicPlaying());

            // With song 2 deactivated, the change after 59.5 s skips to song 3.
            AudioManager.Instance.DeactivateClip(Song(2));
            play.Host.Wait(59.5f);
            Assert.Contains("music: Loop 3 song (loop) (volume 0.15)", play.NewLines());

            // After song 6 is chosen, the test expects Loop 1 to follow a minute later.
            AudioManager.Instance.PlayChosenSong(6);
            play.NewLines();
            play.Host.Wait(60.5f);
            Assert.Contains("music: Loop 1 song (loop) (volume 0.15)", play.NewLines());
        }
    }
}
