/*
 * Drives the intro-video and cutscene flow of a fresh game through the test Engine. Each test
 * builds a scene in code, wires the controllers' serialized fields by name with Engine.SetField,
 * picks a gender on a shared CharacterGenderSelectedSO, and then advances time with RunUntil,
 * RunSeconds or Step. It then checks what played and what was recorded in the IntroVideosDataSO.
 * NewRunAssets creates the video references, the watched list and the gender object, and it runs
 * again after Restart so the second run sees only what was saved. LevelVideoManager builds the
 * level's VideoManager with one male clip and three female clips.
 */
using System.Collections.Generic;
using _16BitRemnants.Scripts.Timeline;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class IntroVideoTests : GameTest
    {
        /// <summary>
        /// Scene registered with Engine.RegisterScene; the intro controller must end up with this
        /// as the active scene.
        /// </summary>
        private const string Level = "FuryCash_Dev_Level1";
        /// <summary>
        /// The two references are the keys of the watched list, so the watched flags are checked
        /// per reference.
        /// </summary>
        private VideoReferenceSO _maleIntro, _femaleIntro;
        /// <summary>
        /// The watched list has one entry per reference and records which intros were seen; a new
        /// instance replaces it on each run.
        /// </summary>
        private IntroVideosDataSO _watched;
        private CharacterGenderSelectedSO _gender;

        public IntroVideoTests()
        {
            // A saved user email exists before any scene is built, as the game expects after a
            // login.
            PlayerPrefs.SetString("UserEmail", "ana@mail.com");
            PlayerPrefs.Save();
            // Created here so that each test starts with nothing marked watched and with no gender
            // chosen.
            NewRunAssets();
        }

        [Fact]
        public void FemaleIntroPlaysUntilSkippedIsSavedAsWatchedAndTheFirstLevelLoads()
        {
            // When the intro controller loads the level, this builder supplies a player with a
            // Character and a CharacterMovement.
            Engine.RegisterScene(Level, () =>
            {
                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<Character>().CharacterType = Character.CharacterTypes.Player;
                player.AddComponent<CharacterMovement>();
            });
            GameObject root = null;
            VideoPlayer player = null;
            Button skip = null;
            CanvasGroup videoGroup = null, loadingGroup = null;
            int loadedEvents = 0;
            Engine.Build(() =>
            {
                root = new GameObject("IntroVideo");
                var video = new GameObject("Video");
                video.transform.SetParent(root.transform);
                player = video.AddComponent<VideoPlayer>();
                video.AddComponent<AudioSource>();
                videoGroup = video.AddComponent<CanvasGroup>();
                var skipGo = new GameObject("SkipBtn");
                skipGo.transform.SetParent(video.transform);
                skipGo.AddComponent<Image>();
                skip = skipGo.AddComponent<Button>();
                var loading = new GameObject("Loading");
                loading.transform.SetParent(root.transform);
                loadingGroup = loading.AddComponent<CanvasGroup>();
                var intro = root.AddComponent<IntroVideoSceneController>();
                // Wires the intro controller's private fields by name, so these strings must match
                // the controller's field names.
                Engine.SetField(intro, "characterGenderSelected", _gender);
                Engine.SetField(intro, "introVideosData", _watched);
                Engine.SetField(intro, "videoConfig", Configs("Video1Male.webm", "video1Female.webm"));
                Engine.SetField(intro, "videoCanvasGroup", videoGroup);
                Engine.SetField(intro, "loadingCanvasGroup", loadingGroup);
                // With this off, the controller fires OnTargetSceneLoaded without waiting for
                // onboarding; the test counts that event below.
                Engine.SetField(intro, "waitForOnboardingBeforeTargetSceneEvents", false);
                intro.OnTargetSceneLoaded = new UnityEvent();
                intro.OnTargetSceneLoaded.AddListener(() => loadedEvents++);
            });
            // The gender is set only after the build, and value 1 selects the female entries, as
            // the FEM urls asserted below show.
            _gender.genderSelection = 1;

            Assert.True(Engine.RunUntil(() => player.isPlaying, 60));
            // The controller does not play the configured webm name; it resolves this path, and
            // backslashes are normalised so the check works on any OS.
            Assert.EndsWith("h264/210624_CINE_1_FEM[h264]_1.mp4", player.url.Replace('\\', '/'));
            Assert.Equal(0f, loadingGroup.alpha);
            // Skip must stop the player at once, before any further frame runs.
            Assert.True(Engine.Click(skip.gameObject));
            Assert.False(player.isPlaying);

            // The intro root is destroyed once the level has loaded, so root == null marks the end
            // of the hand-off.
            Assert.True(Engine.RunUntil(() => root == null, 300));
            Assert.Equal(Level, SceneManager.GetActiveScene().name);
            Assert.Equal(1, loadedEvents);
            // Only the reference of the chosen gender is flagged; the male flag stays false.
            Assert.True(_watched.GetVideoWatched(_femaleIntro));
            Assert.False(_watched.GetVideoWatched(_maleIntro));
            Assert.Empty(Engine.Exceptions);

            // Next run: the level's video manager (same save object name) reads the flag back and
            // does not play the watched intro again, but still reports it complete.
            Restart();
            // Fresh assets after Restart, so a true flag below can come only from the saved data
            // that the "Load" event reads back.
            NewRunAssets();
            _gender.genderSelection = 1;
            int completed = 0;
            var manager = LevelVideoManager(out var levelPlayer, () => completed++);
            MMGameEvent.Trigger("Load");
            Assert.True(_watched.GetVideoWatched(_femaleIntro));
            // Index 0 is the watched female intro, so it is not played: the url stays empty, yet
            // the completion event still fires once within 2 seconds.
            manager.PlayVideoByIndex(0);
            Engine.RunSeconds(2f);
            Assert.Equal(1, completed);
            Assert.Equal(string.Empty, levelPlayer.url);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void NextAndPreviousStepThroughTheChosenGendersVideos()
        {
            var manager = LevelVideoManager(out var player, null);
            _gender.genderSelection = 1;
            // Female urls are video1Female, Cine2Fem and Cine3Fem. Next from index 1 goes to index
            // 2, the third clip, whose resolved url contains CINE_3_FEM.
            manager.PlayVideoByIndex(1);
            manager.PlayNextVideo();
            Assert.True(Engine.RunUntil(() => player.isPlaying, 120));
            Assert.EndsWith("h264/210627_CINE_3_FEM[h264]_1.mp4", player.url.Replace('\\', '/'));
            manager.PlayNextVideo();   // past the last one: back to the first
            Assert.True(Engine.RunUntil(() => player.isPlaying && player.url.Contains("CINE_1_FEM"), 120));
            manager.PlayPreviousVideo();   // before the first one: the last
            Assert.True(Engine.RunUntil(() => player.isPlaying && player.url.Contains("CINE_3_FEM"), 120));
            // It ends; a second video in the same enable cycle ends too, unmutes and reports completion.
            Assert.True(Engine.RunUntil(() => !VideoManager.IsStartupVideoBusy, 600));
            int second = 0;
            // Completion events are indexed like the videos, so a second event added at index 1 is
            // the one fired when video 1 ends.
            manager.OnVideoComplete.Add(new UnityEvent());
            manager.OnVideoComplete[1].AddListener(() => second++);
            manager.PlayVideoByIndex(1);
            Assert.True(Engine.RunUntil(() => second == 1, 600));
            // After the second video ends, the master sound is back on.
            Assert.True(MMSoundManager.Instance.settingsSo.Settings.MasterOn);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AVideoThatFailsToPrepareLiftsTheOverlayAndReportsCompletion()
        {
            int completed = 0;
            var manager = LevelVideoManager(out var player, () => completed++);
            _gender.genderSelection = 1;
            manager.PlayVideoByIndex(0);
            Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(player.url), 120));
            // Calls the player's errorReceived handler directly, which simulates a failed prepare
            // once the url has been set.
            Engine.GetField<VideoPlayer.ErrorEventHandler>(player, "errorReceived")(player, "cannot decode");
            Assert.True(Engine.RunUntil(() => completed == 1, 600));
            // After the error, the loading overlay is hidden and the video canvas no longer blocks
            // input.
            Assert.Equal(0f, Engine.GetField<CanvasGroup>(manager, "loading").alpha);
            Assert.False(Engine.GetField<CanvasGroup>(manager, "canvasGroup").blocksRaycasts);
        }

        [Fact]
        public void CutsceneOfTheChosenGenderPlaysOnceAndIsSkippedOnceWatched()
        {
            TimelineManager manager = null;
            PlayableDirector male = null, female = null;
            Engine.Build(() =>
            {
                // Controller order matters: index 0 holds the male cutscene and index 1 the female
                // one, matching genderSelection.
                male = Cutscene(0, _maleIntro);
                female = Cutscene(1, _femaleIntro);
                manager = new GameObject("Timelines").AddComponent<TimelineManager>();
                Engine.SetField(manager, "mGenderSelectedSO", _gender);
                Engine.SetField(manager, "timelineControllers", new[] { male.GetComponent<TimelineController>(), female.GetComponent<TimelineController>() });
            });
            int finished = 0;
            manager.OnFinished += () => finished++;
            _gender.genderSelection = 1;

            manager.PlayTimelineAccordingGenre();
            Assert.Equal(PlayState.Playing, female.state);
            Assert.NotEqual(PlayState.Playing, male.state);
            // Each timeline lasts 3 seconds. After 2 seconds the cutscene is neither finished nor
            // marked watched; at 3.5 seconds both have happened.
            Engine.RunSeconds(2f);
            Assert.Equal(0, finished);
            Assert.False(_watched.GetVideoWatched(_femaleIntro));
            Engine.RunSeconds(1.5f);
            Assert.Equal(1, finished);
            Assert.True(_watched.GetVideoWatched(_femaleIntro));
            Assert.False(_watched.GetVideoWatched(_maleIntro));

            manager.PlayTimelineAccordingGenre();   // played once already: reported finished at once
            Assert.Equal(2, finished);
            Assert.NotEqual(PlayState.Playing, female.state);

            // Clears the once-per-run gate, so the next call starts the director; the watched flag
            // then stops it and still raises OnFinished.
            manager.ResetPlaybackGate();
            manager.PlayTimelineAccordingGenre();   // watched: stopped as soon as it starts
            Assert.Equal(3, finished);
            Assert.NotEqual(PlayState.Playing, female.state);
            Assert.Empty(Engine.Exceptions);
        }

        private PlayableDirector Cutscene(int gender, VideoReferenceSO video)
        {
            var go = new GameObject("Cutscene" + gender);
            var director = go.AddComponent<PlayableDirector>();
            var asset = Engine.CreateAsset<PlayableAsset>();
            // A 3-second asset, which the timing checks in the cutscene test rely on.
            asset.SetDuration(3.0);
            director.playableAsset = asset;
            var controller = go.AddComponent<TimelineController>();
            Engine.SetField(controller, "introVideosData", _watched);
            Engine.SetField(controller, "videoReferenceSO", video);
            Engine.SetField(controller, "director", director);
            Engine.SetField(controller, "gender", gender);
            return director;
        }

        private void NewRunAssets()
        {
            _maleIntro = Engine.CreateAsset<VideoReferenceSO>(so => so.videoName = "IntroMale");
            _femaleIntro = Engine.CreateAsset<VideoReferenceSO>(so => so.videoName = "IntroFemale");
            _watched = Engine.CreateAsset<IntroVideosDataSO>(so => so.videoReferences = new List<IntroVideoStoraged>
            {
                new IntroVideoStoraged { videoReference = _maleIntro },
                new IntroVideoStoraged { videoReference = _femaleIntro },
            });
            _gender = Engine.CreateAsset<CharacterGenderSelectedSO>();
        }

        /// <summary>
        /// Male gets one url and female gets the given one plus any extras, in order; each entry
        /// carries the reference used as its watched-flag key.
        /// </summary>
        private List<VideoConfiguration> Configs(string male, string female, params string[] moreFemale)
        {
            var femaleUrls = new List<string> { female };
            femaleUrls.AddRange(moreFemale);
            return new List<VideoConfiguration>
            {
                new VideoConfiguration { genderVideo = GenderVideo.Male, videoURLs = new List<string> { male }, videoReferenceSO = _maleIntro },
                new VideoConfiguration { genderVideo = GenderVideo.Female, videoURLs = femaleUrls, videoReferenceSO = _femaleIntro },
            };
        }

        private VideoManager LevelVideoManager(out VideoPlayer player, UnityAction onFirstComplete)
        {
            VideoManager manager = null;
            VideoPlayer videoPlayer = null;
            Engine.Build(() =>
            {
                var go = new GameObject("VideoPlayController");
                videoPlayer = go.AddComponent<VideoPlayer>();
                manager = go.AddComponent<VideoManager>();
                var sound = new GameObject("SoundManager").AddComponent<MMSoundManager>();
                Engine.SetField(manager, "videoPlayer", videoPlayer);
                Engine.SetField(manager, "soundManager", sound);
                Engine.SetField(manager, "canvasGroup", new GameObject("VideoCanvas").AddComponent<CanvasGroup>());
                Engine.SetField(manager, "loading", new GameObject("Loading").AddComponent<CanvasGroup>());
                Engine.SetField(manager, "characterGenderSelected", _gender);
                Engine.SetField(manager, "introVideosData", _watched);
                // Marked persistent, so this manager takes part in the save and load of watched
                // flags that the restart check relies on.
                Engine.SetField(manager, "persistent", true);
                Engine.SetField(manager, "videoConfig", Configs("Video1Male.webm", "video1Female.webm", "Cine2Fem.webm", "Cine3Fem.webm"));
                var first = new UnityEvent();
                if (onFirstComplete != null)
                {
                    first.AddListener(onFirstComplete);
                }
                // Index 0 is always present; with a null callback it is an event with no listener.
                manager.OnVideoComplete = new List<UnityEvent> { first };
            });
            // One step lets the new components run their first frame before the caller starts a
            // video.
            Engine.Step();
            player = videoPlayer;
            return manager;
        }
    }
}
