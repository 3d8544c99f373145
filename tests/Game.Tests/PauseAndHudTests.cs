/*
 * Scene-level tests that build a player, HUD, pause menu and dialogue system, then drive them with
 * game events, Lua calls, conversations, trigger messages and input to check freezing, pausing and
 * HUD visibility. BuildLevel creates the shared level. The first test builds GameManager,
 * InputManager and GUIManager in an earlier Build call, so they exist before the level. The fields
 * hold the pieces the tests assert on, and each BuildLevel call reassigns them. The second test
 * reuses the dialogue UI from BuildLevel to attach a subtitle panel that an environment sign, an
 * interaction and conversations compete for.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PauseAndHudTests : GameTest
    {
        private Character _player;
        /// <summary>
        /// The HUD's visibility is read from this CanvasGroup: alpha 0 means hidden and 1 means
        /// shown, and blocksRaycasts is checked while a conversation runs.
        /// </summary>
        private CanvasGroup _hud;
        /// <summary>
        /// A child of the HUD whose activeSelf the tests expect to switch together with the HUD
        /// alpha.
        /// </summary>
        private GameObject _pauseButton;
        /// <summary>
        /// Kept so the second test can set a subtitle panel on its conversationUIElements.
        /// </summary>
        private StandardDialogueUI _dialogueUI;

        /// <summary>
        /// Creates a dialogue controller with a one-entry "Hello" conversation, a player character,
        /// the GUI/HUD hierarchy and a pause menu wired to a tutorial view. It then advances one
        /// frame before any test asserts.
        /// </summary>
        private void BuildLevel()
        {
            Engine.Build(() =>
            {
                var dialogue = new GameObject("DialogueManager").AddComponent<DialogueSystemController>();
                var database = Engine.CreateAsset<DialogueDatabase>();
                var talk = new Conversation { Title = "Hello" };
                // This single entry is the whole conversation; the tests only start and stop it by
                // its Title.
                talk.dialogueEntries.Add(new PixelCrushers.DialogueSystem.DialogueEntry { id = 0, DialogueText = "Hola" });
                database.conversations.Add(talk);
                dialogue.initialDatabase = database;
                _dialogueUI = new GameObject("DialogueUI").AddComponent<StandardDialogueUI>();
                _dialogueUI.transform.SetParent(dialogue.transform);

                var playerGo = new GameObject("Player") { tag = "Player" };
                // This collider is what the second test passes to the sign's trigger messages.
                playerGo.AddComponent<BoxCollider2D>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                // The first test reads canPause from this ability through FindAbility.
                playerGo.AddComponent<CharacterPause>();
                new GameObject("LevelManager").AddComponent<LevelManager>();

                var gui = new GameObject("GUI");
                var hud = new GameObject("HUD");
                hud.transform.SetParent(gui.transform);
                _hud = hud.AddComponent<CanvasGroup>();
                _pauseButton = new GameObject("PauseButton");
                _pauseButton.transform.SetParent(hud.transform);
                gui.AddComponent<GUIManagerExtended>();

                var tutorial = new GameObject("Tutorial").AddComponent<TutorialView>();
                // closeBtn and tutorialView are set through Engine.SetField rather than public
                // members; the Close object gets a RectTransform before its Button is added.
                Engine.SetField(tutorial, "closeBtn", new GameObject("Close", typeof(RectTransform)).AddComponent<Button>());
                var pause = new GameObject("PauseMenu").AddComponent<PauseMenuController>();
                Engine.SetField(pause, "tutorialView", tutorial);
            });
            Engine.Step();
        }

        /// <summary>
        /// True only when the player's condition state is exactly Frozen, not any other non-normal
        /// condition.
        /// </summary>
        private bool Frozen => _player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen;

        [Fact]
        public void OverlaysFreezeThePlayerAndDialogueHidesTheHud()
        {
            InputManager input = null;
            GameObject pauseScreen = null;
            Engine.Build(() =>
            {
                new GameObject("GameManager").AddComponent<GameManager>();
                input = new GameObject("InputManager").AddComponent<InputManager>();
                pauseScreen = new GameObject("PauseScreen");
                // The pause screen starts inactive; the pause button is expected to activate it
                // and a second press to deactivate it.
                pauseScreen.SetActive(false);
                new GameObject("GUIManager").AddComponent<GUIManager>().PauseScreen = pauseScreen;
            });
            BuildLevel();
            var canPause = _player.FindAbility<CharacterPause>();

            // Opening the minimap is expected to freeze the player, block pausing, and hide both
            // the HUD (alpha 0) and the pause button; closing it must reverse all four.
            MMGameEvent.Trigger("MinimapOpened");
            Assert.True(Frozen);
            Assert.False(canPause.canPause);
            Assert.Equal(0f, _hud.alpha);
            Assert.False(_pauseButton.activeSelf);

            MMGameEvent.Trigger("MinimapClosed");
            Assert.False(Frozen);
            Assert.True(canPause.canPause);
            Assert.Equal(1f, _hud.alpha);
            Assert.True(_pauseButton.activeSelf);

            // Dialogue Lua drives the cinematic pause through the same path.
            Lua.Run("PlayingCinematic()");
            Assert.True(Frozen);
            Lua.Run("CinematicStopped()");
            Assert.False(Frozen);

            // A conversation hides the HUD, and nothing shows it again until the conversation ends.
            DialogueManager.StartConversation("Hello");
            Assert.Equal(0f, _hud.alpha);
            Assert.False(_hud.blocksRaycasts);
            MinigameTutorialEvent.Trigger(MinigameTutorialType.HideInstructions);
            Assert.Equal(0f, _hud.alpha);
            DialogueManager.StopConversation();
            Assert.Equal(1f, _hud.alpha);

            // The hero's pause button pauses and opens the pause menu; a second press resumes.
            input.PauseButton.TriggerButtonDown();
            // Each button change is followed by a Step so it is handled within a frame. The
            // button-up in between lets the second button-down count as a new press.
            Engine.Step();
            // A timeScale of 0 is the paused state, and the HUD is also expected to be hidden
            // while paused.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(pauseScreen.activeSelf);
            Assert.Equal(0f, _hud.alpha);
            input.PauseButton.TriggerButtonUp();
            Engine.Step();
            input.PauseButton.TriggerButtonDown();
            Engine.Step();
            Assert.Equal(1f, Time.timeScale);
            Assert.False(pauseScreen.activeSelf);
            Assert.Equal(1f, _hud.alpha);
            // An empty Engine.Exceptions is required, so an exception in any step fails the test
            // even if every visible assert passed.
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void EnvironmentDetailShowsAManualSubtitleThatAnInteractionOrAConversationTakesOver()
        {
            BuildLevel();
            EnvironmentDetail detail = null;
            // Counts onActivation invocations; it must end at exactly 1 even though the key is
            // held over several frames.
            int activations = 0;
            // A 4x4 sprite is enough here because the portrait is compared by reference.
            var portrait = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            StandardUISubtitlePanel subtitle = null;
            Engine.Build(() =>
            {
                subtitle = new GameObject("NPCSubtitlePanel").AddComponent<StandardUISubtitlePanel>();
                subtitle.portraitImage = subtitle.gameObject.AddComponent<Image>();
                // Making this the default NPC subtitle panel is what puts the manual subtitle and
                // conversations on the same panel.
                _dialogueUI.conversationUIElements.defaultNPCSubtitlePanel = subtitle;
                var sign = new GameObject("Sign");
                sign.AddComponent<BoxCollider2D>();
                detail = sign.AddComponent<EnvironmentDetail>();
                detail.Configure("Letrero", portrait, "Bienvenido");
                var area = sign.AddComponent<SimpleInteractionArea>();
                // E is the key pressed below to trigger the interaction.
                Engine.SetField(area, "key", KeyCode.E);
                var onActivation = new UnityEvent();
                onActivation.AddListener(() => activations++);
                Engine.SetField(area, "onActivation", onActivation);
            });
            Engine.Step();
            var playerCollider = _player.GetComponent<Collider2D>();
            var panel = _dialogueUI.conversationUIElements;

            // The trigger message is sent directly with the player's collider instead of through
            // physics.
            Engine.Send(detail.gameObject, "OnTriggerEnter2D", playerCollider);
            Assert.True(panel.isVisible);
            Assert.Equal(("Letrero", portrait, "Bienvenido"), (subtitle.portraitName.text, subtitle.portraitImage.sprite, subtitle.subtitleText.text));
            // Another owner cannot hide the subtitle.
            ConversationRuntimeGuard.Instance.HideManualSubtitle(_player);
            Assert.True(panel.isVisible);

            // Interacting closes open details first, then runs the activation once while the key is held.
            Engine.PressKey(KeyCode.E);
            // Three frames with E down would run the activation three times if it fired every
            // frame; the count of 1 checked below rules that out.
            Engine.RunFrames(3);
            Engine.ReleaseKey(KeyCode.E);
            Engine.Step();
            Assert.Equal(1, activations);
            Assert.False(panel.isVisible);
            Assert.Null(subtitle.subtitleText.text);

            // While a conversation runs, no manual subtitle is taken; its end hides the panel.
            Engine.Send(detail.gameObject, "OnTriggerExit2D", playerCollider);
            DialogueManager.StartConversation("Hello");
            // The player has just left the sign's trigger, so this refusal comes from the running
            // conversation and not from the sign already holding the panel.
            Assert.False(ConversationRuntimeGuard.Instance.TryShowManualSubtitle(detail, "Test", "A", null, "Texto"));
            DialogueManager.StopConversation();
            Assert.False(panel.isVisible);
            // Re-entering after the conversation shows the sign again, so the earlier refusal left
            // no lasting lock.
            Engine.Send(detail.gameObject, "OnTriggerEnter2D", playerCollider);
            Assert.True(panel.isVisible);
            DialogueManager.StartConversation("Hello");   // a conversation takes the panel
            Assert.Null(subtitle.subtitleText.text);
            DialogueManager.StopConversation();
            // Leaving the trigger after a conversation has taken over the panel still ends with
            // the panel hidden.
            Engine.Send(detail.gameObject, "OnTriggerExit2D", playerCollider);
            Assert.False(panel.isVisible);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
