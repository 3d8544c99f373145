/*
 * Checks two trigger-driven pieces of level logic on a shared setup: a zone that sends a bird
 * companion when the player enters it, and an interaction area that shows a key hint and raises an
 * event on the interact button. BuildLevel must run first. It creates the dialogue controller with
 * its UI, the tagged player body and the level manager, and stores the player, its collider and
 * the dialogue UI for the tests. Each test then adds its own objects and fills private fields by
 * reflection. It feeds trigger messages by hand, so no physics overlap is needed.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    public class CompanionAndInteractionAreaTests : GameTest
    {
        private Character _player;
        private Collider2D _playerBody;
        /// <summary>
        /// Read to check that touching the bird opens the conversation view.
        /// </summary>
        private StandardDialogueUI _dialogueUI;

        /// <summary>The dialogue manager with its UI, the level manager and the player (as PauseAndHudTests builds them).</summary>
        private void BuildLevel()
        {
            Engine.Build(() =>
            {
                var dialogue = new GameObject("DialogueManager").AddComponent<DialogueSystemController>();
                // An empty database is enough, because the bird's text comes from the zone's
                // message field.
                dialogue.initialDatabase = Engine.CreateAsset<DialogueDatabase>();
                _dialogueUI = new GameObject("DialogueUI").AddComponent<StandardDialogueUI>();
                _dialogueUI.transform.SetParent(dialogue.transform);

                var playerGo = new GameObject("Player") { tag = "Player" };
                _playerBody = playerGo.AddComponent<BoxCollider2D>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                new GameObject("LevelManager").AddComponent<LevelManager>();
            });
            Engine.Step();
        }

        /// <summary>
        /// Distance in x and y only, ignoring z, between the bird and the player.
        /// </summary>
        private float DistanceToPlayer(PomiFollow bird) => Vector2.Distance(bird.transform.position, _player.transform.position);

        [Fact]
        public void PomiZoneSendsOneBirdThatFliesInFollowsThePlayerTalksAndFliesOff()
        {
            // A fixed seed makes any random choice made while spawning the bird repeat on every
            // run, so the distance range below holds.
            Random.InitState(7);
            BuildLevel();
            GameObject zone = null;
            Collider2D stone = null;
            Engine.Build(() =>
            {
                var prefab = Engine.CreatePrefab("Pomi");
                prefab.AddComponent<BoxCollider2D>();
                prefab.AddComponent<EnvironmentDetail>();
                prefab.AddComponent<PomiFollow>();
                var body = new GameObject("Body");
                body.transform.SetParent(prefab.transform);
                // The Animator sits on a child, and the test reads the IsFlying flag from it.
                body.AddComponent<Animator>();
                body.AddComponent<SpriteRenderer>();

                zone = new GameObject("PomiZone");
                zone.AddComponent<BoxCollider2D>();
                var pomiZone = zone.AddComponent<PomiZone>();
                Engine.SetField(pomiZone, "_birdCompanionPrefab", prefab);
                // The text the bird shows when touched, compared later with the dialogue guard's
                // stored text.
                Engine.SetField(pomiZone, "_message", "¡Sígueme!");
                // A collider that is not the player, used to show that only the player triggers
                // the zone.
                stone = new GameObject("Stone").AddComponent<BoxCollider2D>();
            });
            Engine.Step();

            // A stone entering spawns nothing, and the player entering twice must still give a
            // single bird.
            Engine.Send(zone, "OnTriggerEnter2D", stone);
            Assert.Empty(Object.FindObjectsOfType<PomiFollow>());
            Engine.Send(zone, "OnTriggerEnter2D", _playerBody);
            Engine.Send(zone, "OnTriggerEnter2D", _playerBody);
            var bird = Assert.Single(Object.FindObjectsOfType<PomiFollow>());
            var animator = bird.GetComponentInChildren<Animator>();

            // It starts off-screen, flying, and comes to hover by the player.
            Engine.Step();
            // Right after spawning, the bird is 11 to 13 units away and flying.
            Assert.InRange(DistanceToPlayer(bird), 11f, 13f);
            Assert.True(animator.GetBool("IsFlying"));
            Engine.RunSeconds(3f);
            Assert.InRange(DistanceToPlayer(bird), 0.5f, 2.5f);
            Assert.False(animator.GetBool("IsFlying"));

            // When the player walks off (3 units a second for 3 seconds) it follows, staying behind.
            int flyingFrames = 0;
            // At 0.1 units a step for 90 steps the player moves 9 units; the bird must fly for at
            // least 30 of those steps and end within 3 units, behind the player on x.
            for (int frame = 0; frame < 90; frame++)
            {
                _player.transform.position += new Vector3(0.1f, 0f, 0f);
                Engine.Step();
                flyingFrames += animator.GetBool("IsFlying") ? 1 : 0;
            }
            Assert.InRange(flyingFrames, 30, 90);
            Assert.InRange(DistanceToPlayer(bird), 0f, 3f);
            Assert.True(bird.transform.position.x < _player.transform.position.x);
            // A further second with the player standing still lets the bird settle and stop
            // flying.
            Engine.RunSeconds(1f);
            Assert.False(animator.GetBool("IsFlying"));

            // Touching the bird shows its message.
            Engine.Send(bird.gameObject, "OnTriggerEnter2D", _playerBody);
            Assert.True(_dialogueUI.conversationUIElements.isVisible);
            // The shown text is read from the dialogue guard's private field rather than from the
            // UI.
            Assert.Equal("¡Sígueme!", Engine.GetField<string>(ConversationRuntimeGuard.Instance, "_text"));
            // The exit is sent so the bird's contact ends before the player leaves the zone.
            Engine.Send(bird.gameObject, "OnTriggerExit2D", _playerBody);

            // Leaving the zone sends it away upwards; it is gone once off-screen, and coming back brings a new bird.
            float startY = bird.transform.position.y;
            Engine.Send(zone, "OnTriggerExit2D", _playerBody);
            Engine.RunSeconds(0.5f);
            Assert.True(bird.transform.position.y > startY);
            // After 2.5 seconds in all since leaving, the bird is expected to be destroyed; a
            // destroyed object compares equal to null.
            Engine.RunSeconds(2f);
            Assert.True(bird == null);
            // Once the first bird is gone, entering again must spawn exactly one new bird.
            Engine.Send(zone, "OnTriggerEnter2D", _playerBody);
            Assert.Single(Object.FindObjectsOfType<PomiFollow>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void InteractionAreaShowsItsHintUntilEveryPlayerColliderLeavesAndTheInteractButtonActivatesOncePerPress()
        {
            BuildLevel();
            GameObject area = null, hint = null;
            TextMeshProUGUI keyText = null;
            Collider2D feet = null;
            InputManager input = null;
            int activations = 0;
            Engine.Build(() =>
            {
                input = new GameObject("InputManager").AddComponent<InputManager>();
                // A Rigidbody2D on the player makes it the attached body of the child feet
                // collider as well.
                _player.gameObject.AddComponent<Rigidbody2D>();
                var feetGo = new GameObject("Feet");
                feetGo.transform.SetParent(_player.transform);
                feet = feetGo.AddComponent<BoxCollider2D>();

                area = new GameObject("Door");
                area.AddComponent<BoxCollider2D>();
                hint = new GameObject("Hint");
                hint.transform.SetParent(area.transform);
                // The key label is UI text, so it needs a RectTransform; the area writes its key's
                // name into it once it starts.
                keyText = new GameObject("Key", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                var interaction = area.AddComponent<SimpleInteractionArea>();
                // Key F: the label must read "F" after the first step, and tapping F after the
                // player has left must not activate.
                Engine.SetField(interaction, "key", KeyCode.F);
                Engine.SetField(interaction, "hint", hint);
                Engine.SetField(interaction, "text", keyText);
                var onActivation = new UnityEvent();
                // Counts activations so that presses can be checked one by one.
                onActivation.AddListener(() => activations++);
                Engine.SetField(interaction, "onActivation", onActivation);
            });
            Engine.Step();
            Assert.Equal("F", keyText.text);
            Assert.False(hint.activeSelf);

            // Pressing outside the area does nothing.
            input.InteractButton.TriggerButtonDown();
            // Held for two steps while the player is outside the area; the count must stay at
            // zero.
            Engine.RunFrames(2);
            input.InteractButton.TriggerButtonUp();
            Engine.Step();
            Assert.Equal(0, activations);

            // The feet (a child collider of the tagged body) count as the player; the hint stays while either is in.
            Engine.Send(area, "OnTriggerEnter2D", feet);
            // Both colliders enter, and the area must track them apart, so one leaving keeps the
            // hint shown.
            Engine.Send(area, "OnTriggerEnter2D", _playerBody);
            Assert.True(hint.activeSelf);
            Engine.Send(area, "OnTriggerExit2D", _playerBody);
            Assert.True(hint.activeSelf);

            // Holding the interact button activates once; a new press activates again.
            input.InteractButton.TriggerButtonDown();
            // Five held steps must give a single activation, not one per step.
            Engine.RunFrames(5);
            Assert.Equal(1, activations);
            input.InteractButton.TriggerButtonUp();
            Engine.RunFrames(2);
            input.InteractButton.TriggerButtonDown();
            Engine.Step();
            Assert.Equal(2, activations);
            input.InteractButton.TriggerButtonUp();
            Engine.Step();

            // With the last collider out the hint hides, and the F tap that follows leaves the
            // count at 2.
            Engine.Send(area, "OnTriggerExit2D", feet);
            Assert.False(hint.activeSelf);
            Engine.TapKey(KeyCode.F);
            Engine.Step();
            Assert.Equal(2, activations);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
