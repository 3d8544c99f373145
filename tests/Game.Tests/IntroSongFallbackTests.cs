/*
 * Checks the fallback that plays the intro song when the intro feedback was missed. Playing the
 * intro feedback switches the playlist to song 3. In the first run nothing plays the feedback
 * directly: the playlist is still on song 0 at 0.5 s, and by 1.2 s the fallback has played the
 * feedback once, moved to song 3 and turned the muted master back on. In the second run autoplay
 * is off and the feedback is played by hand, so the fallback must leave it alone.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class IntroSongFallbackTests : GameTest
    {
        private MMSMPlaylistManagerExtended _playlist;
        private MMF_Player _introFeedback;

        /// <summary>
        /// The first level: player, level manager (raises LevelStart), sound manager with master muted as the player
        /// left it, the music playlist (song 0 on start when playOnStart), and the intro feedback (plays song 3) with its fallback.
        /// </summary>
        private void BuildLevel(bool playOnStart)
        {
            // Four songs are built so that index 3 exists. Each clip is 44100 × 60 samples on one
            // channel at 44100 Hz, which is 60 seconds, so no song ends during the test.
            var playlist = Engine.CreateAsset<MMSMPlaylist>(p =>
            {
                for (int i = 0; i < 4; i++)
                {
                    p.Songs.Add(new MMSMSong { Name = "Song" + i, Clip = AudioClip.Create("Song" + i, 44100 * 60, 1, 44100, false) });
                }
            });
            // Master starts off, so a true value at the end shows the fallback turned it on.
            var soundSettings = Engine.CreateAsset<MMSoundManagerSettingsSO>(s => s.Settings.MasterOn = false);
            Engine.Build(() =>
            {
                new GameObject("SoundManager").AddComponent<MMSoundManager>().settingsSo = soundSettings;
                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<Character>().CharacterType = Character.CharacterTypes.Player;
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _playlist = new GameObject("Music").AddComponent<MMSMPlaylistManagerExtended>();
                _playlist.Playlist = playlist;
                _playlist.PlayOnStart = playOnStart;
                _introFeedback = new GameObject("MMFeedbackPlayIntro").AddComponent<MMF_Player>();
                // This listener is the only code that selects song 3, so a current index of 3
                // means the feedback ran.
                _introFeedback.Events.OnPlay.AddListener(() => _playlist.PlaySongAt(3));
                var fallback = new GameObject("IntroSongFallback").AddComponent<IntroSongFallback>();
                Engine.SetField(fallback, "introMusicFeedback", _introFeedback);
                Engine.SetField(fallback, "playlistManager", _playlist);
            });
        }

        [Fact]
        public void AfterLevelStartTheMissedIntroSongIsPlayedAndMasterUnmutedButAPlayingIntroIsLeftAlone()
        {
            BuildLevel(playOnStart: true);
            Engine.RunSeconds(0.5f);
            Assert.Equal(0, _playlist.CurrentSongIndex);
            Assert.Equal(0, _introFeedback.PlayCount);
            // At 0.5 + 0.7 = 1.2 s the check is expected to have run; together with the earlier
            // asserts, this puts the fallback's check between those two times.
            Engine.RunSeconds(0.7f);
            Assert.Equal(3, _playlist.CurrentSongIndex);
            Assert.Equal(1, _introFeedback.PlayCount);
            Assert.True(MMSoundManager.Instance.settingsSo.Settings.MasterOn);

            // The intro feedback did its work on time: the check finds song 3 and plays nothing again.
            Restart();
            BuildLevel(playOnStart: false);
            _introFeedback.PlayFeedbacks();
            Engine.RunSeconds(1.5f);
            Assert.Equal(3, _playlist.CurrentSongIndex);
            // A play count still at 1 shows the fallback found song 3 already playing and did not
            // play the feedback again.
            Assert.Equal(1, _introFeedback.PlayCount);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
