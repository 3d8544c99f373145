/*
 * Drives the additive level loader and the return to login through a scripted engine, then checks
 * what each leaves behind. The first test raises a level-start event and records the fade targets.
 * It lets the load finish, then pauses the game mid-load and asks the pause menu to go back to
 * login, checking that run state is cleared. The second test feeds progress values to the loading
 * screen and measures how far two parallax layers scroll in thirty frames. Loader and gender-pick
 * state is static, so the constructor resets it.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SceneLoadingTests : GameTest
    {
        public SceneLoadingTests()
        {
            // xUnit creates a new instance for each test, so these resets run before every test
            // and keep a load flag or gender pick from an earlier test out of this one.
            AdditiveSceneManager.ResetRuntimeLoadState();
            SelectionGenderUIController.ResetPendingGenderSelection();
        }

        [Fact]
        public void LevelStartLoadsThePartAdditivelyBehindAFadeAndReturnToLoginResetsTheRun()
        {
            Engine.RegisterScene("Level1_Part2", () => new GameObject("Part2Ground"));
            Engine.RegisterScene("Login", () => new GameObject("LoginCanvas"));
            // The recorder is registered before the build, so every fade event raised during the
            // test lands in Targets in order, including the first one at level start.
            var fades = new FadeRecorder();
            MMEventManager.AddListener(fades);
            AdditiveSceneManager loader = null;
            Character hero = null;
            PauseMenuController pauseMenu = null;
            Engine.Build(() =>
            {
                loader = new GameObject("AdditiveSceneManager").AddComponent<AdditiveSceneManager>();
                loader.LevelName = "Level1_Part2";
                loader.timeToFade = 0.5f;
                var heroGo = new GameObject("Hero");
                hero = heroGo.AddComponent<Character>();
                new GameObject("GameManager").AddComponent<GameManager>();
                pauseMenu = new GameObject("PauseMenu").AddComponent<PauseMenuController>();
                // Sets the serialized scene name that the pause menu loads, which the end of the
                // test checks as the active scene.
                Engine.SetField(pauseMenu, "loginSceneName", "Login");
            });
            // One step lets the built components run their start-up before any event is raised.
            Engine.Step();

            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.LevelStart, null);
            // The load is flagged at once on the event, while only the fade to full alpha (target
            // 1) has been requested.
            Assert.True(AdditiveSceneManager.IsAnySceneLoading);
            Assert.Equal(new[] { 1f }, fades.Targets);
            Assert.Equal("Loading.", loader.GetComponentInChildren<Text>().text);
            Engine.RunSeconds(0.2f);
            // With timeToFade at 0.5 seconds, the screen is still fading 0.2 seconds in, so the
            // part must not be loaded yet.
            Assert.False(SceneManager.GetSceneByName("Level1_Part2").isLoaded);   // not before the fade out ends
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.LevelStart, null);   // a repeat mid-load is dropped

            // Waits up to a limit of 120 for the flag to clear; false here means the load never
            // finished.
            Assert.True(Engine.RunUntil(() => !AdditiveSceneManager.IsAnySceneLoading, 120));
            // Exactly two targets, fade to black and then back to clear, show that the dropped
            // repeat started no second fade.
            Assert.Equal(new[] { 1f, 0f }, fades.Targets);
            Assert.True(SceneManager.GetSceneByName("Level1_Part2").isLoaded);
            // The starting scene plus the one additive part; a second copy from the repeat would
            // make this 3.
            Assert.Equal(2, SceneManager.sceneCount);
            Assert.NotNull(loader);   // the level it was loaded into stays
            Assert.NotNull(GameObject.Find("Part2Ground"));
            // The loading canvas is looked up with inactive objects included, since it is switched
            // off once loading ends.
            Assert.False(loader.GetComponentInChildren<Canvas>(true).gameObject.activeSelf);

            // Paused in the middle of a run, with a pending gender pick and the hero kept across scenes.
            GameManager.Instance.SetPersistentCharacter(hero);
            GameManager.Instance.Pause();
            AudioListener.pause = true;
            SelectionGenderUIController.SetExplicitGenderSelection(1);
            // Starts a second load, so the return to login below has a load in flight to cancel.
            loader.GoToLevel();
            Assert.True(AdditiveSceneManager.IsAnySceneLoading);

            pauseMenu.ReturnToLogin();   // the pause menu's button
            pauseMenu.ReturnToLogin();   // a second request while returning is dropped
            // Pausing had changed the time scale; the return sets it back to 1 and unpauses audio
            // before any scene change.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.False(AdditiveSceneManager.IsAnySceneLoading);
            // Both the gender id and its explicit flag are cleared, so the login screen starts
            // with no pending pick.
            Assert.Null(SelectionGenderUIController.genderId);
            Assert.False(SelectionGenderUIController.HasExplicitGenderSelection);

            // The reset helper lives as its own object until the scene switch is over, so its
            // disappearance marks the end of the return.
            Assert.True(Engine.RunUntil(() => GameObject.Find(nameof(ReturnToLoginRuntimeReset)) == null, 60));
            Assert.Equal("Login", SceneManager.GetActiveScene().name);
            Assert.Equal(1, SceneManager.sceneCount);
            // Only one login request is made despite the two button presses.
            Assert.Single(Engine.SceneLoadRequests, name => name == "Login");
            // Uses == rather than Assert.Null because Unity's overloaded equality reports a
            // destroyed object as null while the C# reference remains; the persistent hero must be
            // destroyed with the old run.
            Assert.True(hero == null);
            Assert.NotNull(GameObject.Find("LoginCanvas"));
            Assert.Null(GameObject.Find("Part2Ground"));
            // The listener is removed before the last check, so the static event manager keeps no
            // listener from this test.
            MMEventManager.RemoveListener(fades);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LoadingScreenShowsRoundedPercentAndScrollsItsLayersAtTheirOwnSpeeds()
        {
            LoadingMMController progress = null;
            TextMeshProUGUI text = null;
            Slider slider = null;
            RectTransform far = null, near = null;
            GameObject nala = null;
            Engine.Build(() =>
            {
                var screen = new GameObject("LoadingScreen");
                text = new GameObject("Percent").AddComponent<TextMeshProUGUI>();
                slider = new GameObject("Bar").AddComponent<Slider>();
                progress = screen.AddComponent<LoadingMMController>();
                Engine.SetField(progress, "progressText", text);
                Engine.SetField(progress, "progressSlider", slider);
                far = new GameObject("Far").AddComponent<RectTransform>();
                near = new GameObject("Near").AddComponent<RectTransform>();
                nala = new GameObject("Nala");
                nala.SetActive(false);
                var parallax = screen.AddComponent<ParallaxBackground>();
                Engine.SetField(parallax, "layer0", far);
                Engine.SetField(parallax, "layer2", near);
                Engine.SetField(parallax, "nala", nala);
                Engine.SetField(parallax, "autoStart", true);
            });
            Engine.Step();

            progress.SetProgress(0.456f);
            // 0.456 becomes 45.6 percent, rounded to "46%" in the text, while the slider keeps the
            // raw fraction.
            Assert.Equal("46%", text.text);
            Assert.Equal(0.456f, slider.value, 3);
            progress.SetProgress(1f);
            Assert.Equal("100%", text.text);

            // With autoStart on, the inactive object handed to the parallax as nala is switched on
            // at start.
            Assert.True(nala.activeSelf);
            float farStart = far.localPosition.x, nearStart = near.localPosition.x;
            Engine.RunFrames(30);   // one second
            // Thirty frames make one second, so the far layer moves 5 units left per second and
            // the near layer 30.
            Assert.Equal(-5f, far.localPosition.x - farStart, 3);
            Assert.Equal(-30f, near.localPosition.x - nearStart, 3);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Collects the target alpha of every fade event in the order raised, so the test can
        /// compare whole fade sequences.
        /// </summary>
        private sealed class FadeRecorder : MMEventListener<MMFadeEvent>
        {
            public List<float> Targets { get; } = new List<float>();

            public void OnMMEvent(MMFadeEvent fade)
            {
                Targets.Add(fade.TargetAlpha);
            }
        }
    }
}
