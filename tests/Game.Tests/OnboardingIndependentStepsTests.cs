using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OnboardingIndependentStepsTests : GameTest
    {
        private static readonly int[] Ids = { 0, 5, 8, 10, 12 };

        private OnBoardingController _controller;
        private GameObject _bg;
        private GameObject[] _indications;
        private Button _closeTeleport;
        private Button _openInvestments;
        private InputManager _input;

        /// <summary>
        /// The onboarding view with one indication per id, a player, the teleporter menu (its close
        /// button found by name) and the investments button wired to InvestmentOpen as in the scene.
        /// </summary>
        private void BuildScene()
        {
            _indications = new GameObject[Ids.Length];
            Engine.Build(() =>
            {
                _input = new GameObject("InputManager").AddComponent<InputManager>();
                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<TopDownController2D>();
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                player.AddComponent<CharacterMovement>();

                var teleportUi = new GameObject("TeleporterUI").AddComponent<TeleporterUIView>();
                _closeTeleport = new GameObject("CloseButton", typeof(RectTransform)).AddComponent<Button>();
                _closeTeleport.transform.SetParent(teleportUi.transform);
                Engine.SetField(teleportUi, "closeTeleportFrame", _closeTeleport);

                var go = new GameObject("Onboarding");
                _bg = new GameObject("IndicationBg", typeof(RectTransform));
                _bg.transform.SetParent(go.transform);
                var items = new OnBoardingIndication[Ids.Length];
                for (int i = 0; i < Ids.Length; i++)
                {
                    _indications[i] = new GameObject("Indication" + Ids[i]);
                    _indications[i].transform.SetParent(_bg.transform);
                    items[i] = _indications[i].AddComponent<OnBoardingIndication>();
                    Engine.SetField(items[i], "indicationID", Ids[i]);
                }
                var view = go.AddComponent<OnBoardingView>();
                Engine.SetField(view, "indicationTime", 0.2f);
                Engine.SetField(view, "indicationBg", _bg.GetComponent<RectTransform>());
                Engine.SetField(view, "canvasGroup", go.AddComponent<CanvasGroup>());
                Engine.SetField(view, "indicationItems", items);
                _controller = go.AddComponent<OnBoardingController>();

                _openInvestments = new GameObject("InvestmentsButton", typeof(RectTransform)).AddComponent<Button>();
                _openInvestments.onClick.AddListener(_controller.InvestmentOpen);
            });
            Engine.Step();
        }

        private int[] Shown()
        {
            var shown = new System.Collections.Generic.List<int>();
            foreach (var indication in _indications)
            {
                if (indication.activeSelf && _bg.activeSelf)
                {
                    shown.Add(indication.GetComponent<OnBoardingIndication>().IndicationID);
                }
            }
            return shown.ToArray();
        }

        /// <summary>Dialogue starts the step; it shows its hint until its trigger, then shows the given hints.</summary>
        private void ShowsUntil(int id, System.Action trigger, params int[] after)
        {
            Lua.Run($"ActivateStepFromDialogue({id})");
            Engine.RunFrames(3);
            Assert.Equal(new[] { id }, Shown());
            Engine.RunFrames(3);
            Assert.Equal(new[] { id }, Shown());
            trigger();
            Engine.RunFrames(6);
            Assert.Equal(after, Shown());
        }

        [Fact]
        public void EachIndependentStepShowsItsHintUntilThePlayerDoesItsAction()
        {
            BuildScene();

            // Teleport (8): the teleporter menu's close button ends it.
            ShowsUntil(8, () => Assert.True(Engine.Click(_closeTeleport.gameObject)));

            // Attack (10): the shoot button ends it.
            ShowsUntil(10, () => _input.ShootButton.TriggerButtonDown());

            // Investments (12): opening the investment panel ends it; a second open does nothing.
            ShowsUntil(12, () => Assert.True(Engine.Click(_openInvestments.gameObject)));
            Engine.Click(_openInvestments.gameObject);

            // A step already run is not shown again from dialogue.
            Lua.Run("ActivateStepFromDialogue(8)");
            Engine.RunFrames(6);
            Assert.Empty(Shown());

            // Movement (0): walking ends it, and the ordered tutorial stays where it was.
            ShowsUntil(0, () => _input.SetMovement(Vector2.right));
            Assert.Equal(0, _controller.CurrentTutorialStep);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
