/*
 * Tests the onboarding hints and the tutorial panel. BuildOnboarding builds an OnBoardingView with
 * one indication object per id under a shared background, a minimap button, and an
 * OnBoardingController that is given the weapon item. Shown reports the ids of the indications
 * that are currently active. The first test moves the ordered steps forward through inventory
 * picks, a minimap click and a missions-panel event, then runs a dialogue step from Lua. The
 * second test pages through a TutorialPanelController's steps and checks that seen flags are
 * stored per user e-mail across a restart.
 */
using MoreMountains.InventoryEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OnboardingTests : GameTest
    {
        private OnBoardingController _controller;
        private OnBoardingView _view;
        private BaseElementInteractable _mapButton;
        private InventoryItem _weapon;
        /// <summary>
        /// Kept in the order of the ids passed in, so index 4 in the first test is id 11.
        /// </summary>
        private GameObject[] _indications;

        private void BuildOnboarding(params int[] ids)
        {
            _weapon = Engine.CreateAsset<InventoryItem>(i => i.ItemID = "Sword");
            _indications = new GameObject[ids.Length];
            Engine.Build(() =>
            {
                var go = new GameObject("Onboarding");
                var bg = new GameObject("IndicationBg", typeof(RectTransform));
                bg.transform.SetParent(go.transform);
                var items = new OnBoardingIndication[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    _indications[i] = new GameObject("Indication" + ids[i]);
                    _indications[i].transform.SetParent(bg.transform);
                    items[i] = _indications[i].AddComponent<OnBoardingIndication>();
                    // indicationID is private and is set by name; the view receives the whole item
                    // array in id order.
                    Engine.SetField(items[i], "indicationID", ids[i]);
                }
                _view = go.AddComponent<OnBoardingView>();
                Engine.SetField(_view, "indicationTime", 0.2f);
                Engine.SetField(_view, "indicationBg", bg.GetComponent<RectTransform>());
                Engine.SetField(_view, "canvasGroup", go.AddComponent<CanvasGroup>());
                Engine.SetField(_view, "indicationItems", items);

                _mapButton = new GameObject("MapButton").AddComponent<BaseElementInteractable>();
                _mapButton.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = UIEventTypes.OpenMinimap));
                _mapButton.SetActive(true);

                _controller = go.AddComponent<OnBoardingController>();
                // The weapon asset set here is the one whose pick ends the inventory step.
                Engine.SetField(_controller, "weaponReference", _weapon);
            });
            Engine.Step();
        }

        /// <summary>
        /// Reads only each indication's own active flag and not the background's, so an active
        /// indication under a hidden background still counts as shown.
        /// </summary>
        private int[] Shown()
        {
            var shown = new System.Collections.Generic.List<int>();
            foreach (var indication in _indications)
            {
                if (indication.activeSelf)
                {
                    shown.Add(indication.GetComponent<OnBoardingIndication>().IndicationID);
                }
            }
            return shown.ToArray();
        }

        [Fact]
        public void OrderedStepsAdvanceOnThePlayersActionsAndDialogueStepsRunOnce()
        {
            BuildOnboarding(1, 5, 6, 7, 11);

            // Starts the ordered sequence at its first step, id 1.
            _controller.ActivateDependentStep();
            Engine.RunFrames(2);
            Assert.Equal(new[] { 1 }, Shown());

            // A picked item that is not the weapon does not end the inventory step; the weapon does.
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "Main", Engine.CreateAsset<InventoryItem>(i => i.ItemID = "Apple"), 1, 0, "Player1");
            Engine.RunFrames(2);
            Assert.Equal(new[] { 1 }, Shown());
            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, "Main", _weapon, 1, 0, "Player1");
            Engine.RunFrames(2);
            Assert.Equal(new[] { 5 }, Shown());

            // Opening the minimap moves step 5 to 6, and the missions-panel event then moves 6 to
            // 7.
            Assert.True(Engine.Click(_mapButton.gameObject));
            Engine.RunFrames(2);
            Assert.Equal(new[] { 6 }, Shown());

            UIEvent.Trigger(UIEventTypes.OpenMissionsPanel, null);
            Engine.RunFrames(2);
            Assert.Equal(new[] { 7 }, Shown());

            // Dialogue opens the interaction hint (id 11), which closes itself after 4 s and is not shown twice.
            Lua.Run("ActivateStepFromDialogue(11)");
            Engine.RunFrames(2);
            Assert.Equal(new[] { 11 }, Shown());
            // Four and a half seconds cover the 4 s self-close with some margin, after which the
            // background object is inactive.
            Engine.RunSeconds(4.5f);
            Assert.False(_view.transform.Find("IndicationBg").gameObject.activeSelf);
            // The id 11 indication is switched off by hand so that Shown, which ignores the
            // background, can tell whether the repeated call turns it on again.
            _indications[4].SetActive(false);
            Lua.Run("ActivateStepFromDialogue(11)");
            Engine.RunFrames(2);
            Assert.Empty(Shown());

            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TutorialPanelPagesItsStepsAndSeenFlagsAreKeptPerPlayer()
        {
            Button next = null, back = null, close = null;
            GameObject[] steps = new GameObject[3];
            TutorialPanelController panel = null;
            Engine.Build(() =>
            {
                var root = new GameObject("TutorialPanel");
                root.AddComponent<CanvasGroup>();
                new GameObject("Tutorials").transform.SetParent(root.transform);
                var container = new GameObject("ExplanationContainer");
                container.transform.SetParent(root.transform);
                var invest = new GameObject("Investments");
                invest.transform.SetParent(container.transform);
                for (int i = 0; i < 3; i++)
                {
                    // Created in reverse: steps[0] is Explanation_2 and steps[2] is Explanation_0,
                    // so ordering by the name number differs from the hierarchy order.
                    steps[i] = new GameObject("Explanation_" + (2 - i));
                    steps[i].transform.SetParent(invest.transform);
                }
                next = MakeButton("NextButton", root);
                back = MakeButton("BackButton", root);
                close = MakeButton("CloseButton", root);
                panel = root.AddComponent<TutorialPanelController>();
            });
            Engine.Step();

            TutorialPanelEvent.Show("Investments");
            Assert.Equal("Investments", panel.CurrentTutorialId);
            // Steps are ordered by the number in their names, whatever their order in the hierarchy.
            Assert.True(steps[2].activeSelf && !steps[1].activeSelf && !steps[0].activeSelf);
            // On the first step the back button is hidden.
            Assert.False(back.gameObject.activeSelf);
            // Two clicks go from Explanation_0 to Explanation_2 (steps[0]); on that last step the
            // next button is hidden, and back returns to steps[1].
            Engine.Click(next.gameObject);
            Engine.Click(next.gameObject);
            Assert.True(steps[0].activeSelf && !steps[2].activeSelf);
            Assert.False(next.gameObject.activeSelf);
            Engine.Click(back.gameObject);
            Assert.True(steps[1].activeSelf);

            // Opening another panel hides the tutorial.
            UIEvent.Trigger(UIEventTypes.OpenMinimap, null);
            Engine.RunFrames(10);
            Assert.False(panel.IsShowing);
            Assert.Equal(0f, panel.GetComponent<CanvasGroup>().alpha);

            // Seen flags follow the UserEmail preference: marked for one user, still seen after
            // Restart, and not seen once a different user is set.
            PlayerPrefs.SetString("UserEmail", "ana@x.com");
            Assert.False(TutorialPanelSeenState.HasSeen("Investments"));
            TutorialPanelSeenState.MarkSeen("Investments");
            Restart();
            Assert.True(TutorialPanelSeenState.HasSeen("Investments"));
            PlayerPrefs.SetString("UserEmail", "bob@x.com");
            Assert.False(TutorialPanelSeenState.HasSeen("Investments"));
            Assert.Empty(Engine.Exceptions);
        }

        private static Button MakeButton(string name, GameObject parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform);
            return go.AddComponent<Button>();
        }
    }
}
