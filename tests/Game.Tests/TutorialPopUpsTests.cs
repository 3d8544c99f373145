/*
 * Covers four UI pieces: an InstructionsPanel that appears after a delay and pauses the game, a
 * PopUpInstructions zone that shows a hint, a TutorialView shown and hidden through its
 * TutorialController, and a CreditsView animation. The first test wires the first three in one
 * Engine.Build and checks them in turn through time steps, trigger messages and clicks. The second
 * runs the credits twice to show each run restarts from the set positions and completes once.
 * TutorialEventRecorder collects MinigameTutorialEvent types in arrival order while it is
 * registered.
 */
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialPopUpsTests : GameTest
    {
        /// <summary>
        /// Appends each event's type in arrival order, so the test can index them by run.
        /// </summary>
        private sealed class TutorialEventRecorder : MMEventListener<MinigameTutorialEvent>
        {
            public readonly System.Collections.Generic.List<MinigameTutorialType> Events = new System.Collections.Generic.List<MinigameTutorialType>();

            public void OnMMEvent(MinigameTutorialEvent e) => Events.Add(e.EventType);
        }

        private static Button MakeButton(string name)
        {
            // UI objects need a RectTransform, so it is added when the object is created.
            return new GameObject(name, typeof(RectTransform)).AddComponent<Button>();
        }

        [Fact]
        public void InstructionsPauseUntilClosedHintsFollowThePlayerAndTheTutorialViewFollowsItsController()
        {
            Button closeInstructions = null, closeTutorial = null;
            CanvasGroup instructions = null, tutorialBackground = null;
            GameObject hint = null, hintZone = null;
            Collider2D player = null, crate = null;
            TutorialController controller = null;
            Engine.Build(() =>
            {
                closeInstructions = MakeButton("ClosePopUp");
                instructions = new GameObject("InstructionsPopUp").AddComponent<CanvasGroup>();
                // Alpha starts at 0, so the panel counts as hidden until the delay passes.
                instructions.alpha = 0f;
                var panel = new GameObject("Instructions").AddComponent<InstructionsPanel>();
                Engine.SetField(panel, "closePopUp", closeInstructions);
                Engine.SetField(panel, "instructionsPopUp", instructions);

                // Only this object carries the "Player" tag; the crate has none, which is how the
                // hint tells them apart.
                var playerGo = new GameObject("Player") { tag = "Player" };
                player = playerGo.AddComponent<BoxCollider2D>();
                crate = new GameObject("Crate").AddComponent<BoxCollider2D>();
                hint = new GameObject("Hint");
                // The hint starts inactive, so the zone alone decides when it shows.
                hint.SetActive(false);
                hintZone = new GameObject("HintZone");
                hintZone.AddComponent<BoxCollider2D>();
                Engine.SetField(hintZone.AddComponent<PopUpInstructions>(), "popup", hint);

                var view = new GameObject("TutorialView").AddComponent<TutorialView>();
                tutorialBackground = view.gameObject.AddComponent<CanvasGroup>();
                closeTutorial = MakeButton("Close");
                closeTutorial.transform.SetParent(view.transform);
                Engine.SetField(view, "backgroundCanvasGroup", tutorialBackground);
                Engine.SetField(view, "closeBtn", closeTutorial);
                var controllerGo = new GameObject("TutorialController");
                // The controller starts inactive so the tutorial shows only when it is enabled
                // later in the test.
                controllerGo.SetActive(false);
                controller = controllerGo.AddComponent<TutorialController>();
                Engine.SetField(controller, "tutorialView", view);
                Engine.SetField(controller, "showTutorial", true);
            });
            Engine.Step();

            // The instructions pop up after two seconds and freeze the game until closed.
            Engine.RunSeconds(1.5f);
            Assert.Equal(0f, instructions.alpha);
            Assert.Equal(1f, Time.timeScale);
            Engine.RunSeconds(0.7f);
            Assert.Equal(1f, instructions.alpha);
            // A time scale of 0 is the pause; closing the panel is expected to set it back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Engine.Click(closeInstructions.gameObject));
            Assert.Equal(0f, instructions.alpha);
            Assert.Equal(1f, Time.timeScale);

            // The hint shows only for the player, and any collider leaving hides it.
            Engine.Send(hintZone, "OnTriggerEnter2D", crate);
            Assert.False(hint.activeSelf);
            Engine.Send(hintZone, "OnTriggerEnter2D", player);
            Assert.True(hint.activeSelf);
            // The crate never showed the hint, yet its exit still hides it, so exits are not
            // filtered by tag.
            Engine.Send(hintZone, "OnTriggerExit2D", crate);
            Assert.False(hint.activeSelf);

            // Enabling the controller shows the tutorial; its close button hides it.
            Assert.Equal(0f, tutorialBackground.alpha);
            controller.gameObject.SetActive(true);
            Assert.Equal(1f, tutorialBackground.alpha);
            Assert.True(closeTutorial.gameObject.activeSelf);
            Assert.True(Engine.Click(closeTutorial.gameObject));
            Assert.Equal(0f, tutorialBackground.alpha);
            Assert.False(closeTutorial.gameObject.activeSelf);
            // SetEnableTutorial shows the view again without toggling the controller object.
            controller.SetEnableTutorial(true);
            Assert.Equal(1f, tutorialBackground.alpha);
            // Disabling the controller drops the close listener.
            controller.gameObject.SetActive(false);
            // The click result is ignored because the close listener is expected to be gone.
            Engine.Click(closeTutorial.gameObject);
            Assert.Equal(1f, tutorialBackground.alpha);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void CreditsSlideWaitFadeOutAndCompleteOnceEachRunFromTheStartPositions()
        {
            RectTransform cash = null, credits = null;
            CanvasGroup group = null;
            CreditsView view = null;
            // Counts OnComplete calls across both runs.
            int completed = 0;
            Engine.Build(() =>
            {
                var root = new GameObject("Credits", typeof(RectTransform));
                group = root.AddComponent<CanvasGroup>();
                cash = new GameObject("Cash", typeof(RectTransform)).GetComponent<RectTransform>();
                cash.SetParent(root.transform);
                // The start positions 300 and 600 are where each run must begin; both end at -500
                // after the slide.
                cash.anchoredPosition = new Vector2(0f, 300f);
                credits = new GameObject("Text", typeof(RectTransform)).GetComponent<RectTransform>();
                credits.SetParent(root.transform);
                credits.anchoredPosition = new Vector2(0f, 600f);
                view = new GameObject("CreditsView").AddComponent<CreditsView>();
                Engine.SetField(view, "cashIcon", cash);
                Engine.SetField(view, "credits", credits);
                Engine.SetField(view, "canvasGroup", group);
                // OnComplete gets a new UnityEvent before the counting listener is added.
                view.OnComplete = new UnityEvent();
                view.OnComplete.AddListener(() => completed++);
            });
            Engine.Step();
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);

            var recorder = new TutorialEventRecorder();
            // Listening starts before the first StartAnimation so its event is recorded.
            recorder.MMEventStartListening<MinigameTutorialEvent>();
            try
            {
                for (int run = 0; run < 2; run++)
                {
                    view.StartAnimation();
                    // Each StartAnimation is expected to add one event by now, so index run is
                    // this run's event.
                    Assert.Equal(MinigameTutorialType.HidePanel, recorder.Events[run]);
                    Assert.True(group.gameObject.activeSelf);
                    Assert.Equal(1f, group.alpha);
                    Assert.True(group.blocksRaycasts);
                    // On the second run the icon is back at 300 although the first run left it at
                    // -500.
                    Assert.Equal(new Vector2(0f, 300f), cash.anchoredPosition);

                    // Slide (1 s), wait (2 s), fade (0.5 s).
                    Engine.RunSeconds(1.1f);
                    Assert.Equal(new Vector2(0f, -500f), cash.anchoredPosition);
                    Assert.Equal(new Vector2(0f, -500f), credits.anchoredPosition);
                    // 1.1 + 1.8 = 2.9 seconds is still inside the 2-second wait that ends at 3.0,
                    // so alpha is 1 and no new completion has happened.
                    Engine.RunSeconds(1.8f);
                    Assert.Equal(1f, group.alpha);
                    Assert.Equal(run, completed);
                    // 2.9 + 0.7 = 3.6 seconds is past the end of the fade at 3.5, so the group is
                    // hidden and completion has fired once for this run.
                    Engine.RunSeconds(0.7f);
                    Assert.Equal(0f, group.alpha);
                    Assert.False(group.gameObject.activeSelf);
                    Assert.False(group.blocksRaycasts);
                    Assert.Equal(run + 1, completed);
                }
                // Four more seconds with no new call show that completion does not repeat on its
                // own.
                Engine.RunSeconds(4f);
                Assert.Equal(2, completed);
            }
            finally
            {
                // The recorder is unregistered in finally so it does not stay registered when an
                // assertion throws.
                recorder.MMEventStopListening<MinigameTutorialEvent>();
            }
            Assert.Empty(Engine.Exceptions);
        }
    }
}
