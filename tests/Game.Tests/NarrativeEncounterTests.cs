/*
 * Runs the scripted antagonist encounter end to end. Entering the trigger freezes the player,
 * shows the antagonist, autosaves, and leaves the player at ten percent of its health with a gate
 * object switched on. BuildLevel builds a level manager, a persistence manager, a player with 100
 * health and the trigger, whose private fields are set by name. The test counts autosaves through
 * BedController.SetAutoSave, checks that a second entry in the same session does nothing, and
 * after a restart and a Load checks that the encounter stays finished.
 */
using System;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The scripted antagonist encounter that beats the player down to a share of its health.</summary>
    public class NarrativeEncounterTests : GameTest
    {
        private Character _player;
        private GameObject _antagonist;
        private GameObject _gate;

        private NarrativeSequenceTrigger BuildLevel()
        {
            NarrativeSequenceTrigger trigger = null;
            // The persistence manager gets a login asset that carries a user e-mail.
            var login = Engine.CreateAsset<LoginDataSO>(so => so.userEmail = "ana@mail.com");
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                new GameObject("Persistence").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;
                var player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<BoxCollider2D>();
                _player = player.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                var health = player.AddComponent<Health>();
                // Initial and maximum health are both 100, so ten percent is 10.
                health.InitialHealth = health.MaximumHealth = 100f;

                var zone = new GameObject("TaidaEncounter");
                zone.AddComponent<BoxCollider2D>().isTrigger = true;
                _antagonist = new GameObject("Taida");
                // This starting position is checked again after the encounter, so the antagonist
                // must end where it started.
                _antagonist.transform.position = new Vector3(0f, 3f, 0f);
                _gate = new GameObject("GateOpened");
                trigger = zone.AddComponent<NarrativeSequenceTrigger>();
                // Every build uses the same guid; the check after the restart relies on it to find
                // the finished encounter.
                Engine.SetField(trigger, "_guid", "taida-1");
                Engine.SetField(trigger, "antagonistObject", _antagonist);
                Engine.SetField(trigger, "antagonistSprite", _antagonist.AddComponent<SpriteRenderer>());
                Engine.SetField(trigger, "objectToActivateAfter", _gate);
                Engine.SetField(trigger, "dialogues", new[]
                {
                    new DialogueEntry { text = "Nunca pagarás tu deuda.", placement = DialoguePlacement.BeforeDamage, displayTime = 1f },
                });
            });
            Engine.Step();
            return trigger;
        }

        [Fact]
        public void EncounterBeatsThePlayerDownToTenPercentOnceAndIsRememberedAfterARestart()
        {
            // Each autosave is counted and then raised as a Save game event, so the encounter's
            // result reaches the save data.
            int autosaves = 0;
            Action autosave = () => { autosaves++; MMGameEvent.Trigger("Save"); };
            BedController.SetAutoSave += autosave;
            // The handler is removed in finally, so a failing assert does not leave it attached to
            // the static event for later tests.
            try
            {
                var trigger = BuildLevel();
                var health = _player.GetComponent<Health>();
                Assert.False(_antagonist.activeSelf);
                Assert.False(_gate.activeSelf);

                Engine.Send(trigger.gameObject, "OnTriggerEnter2D", _player.GetComponent<Collider2D>());
                // Two seconds in, the player is frozen and the antagonist is visible.
                Engine.RunSeconds(2f);
                Assert.Equal(CharacterStates.CharacterConditions.Frozen, _player.ConditionState.CurrentState);
                Assert.True(_antagonist.activeSelf);
                // Waits up to 600 frames for the first autosave, then three more seconds for the
                // encounter to finish.
                Assert.True(Engine.RunUntil(() => autosaves > 0, 600));
                Engine.RunSeconds(3f);

                // 100 health down to 10, to three decimals; afterwards the player is no longer
                // frozen, the antagonist is hidden with alpha 0 and the gate is on.
                Assert.Equal(10f, health.CurrentHealth, 3);
                Assert.NotEqual(CharacterStates.CharacterConditions.Frozen, _player.ConditionState.CurrentState);
                Assert.False(_antagonist.activeSelf);
                Assert.True(_gate.activeSelf);
                Assert.Equal(new Vector3(0f, 3f, 0f), _antagonist.transform.position);
                Assert.Equal(0f, _antagonist.GetComponent<SpriteRenderer>().color.a);

                // Walking in again does nothing.
                health.ResetHealthToMaxHealth();
                // Health is reset to 100 first so that damage from a second run would show; it
                // stays at 100 and the autosave count stays at 1.
                Engine.Send(trigger.gameObject, "OnTriggerEnter2D", _player.GetComponent<Collider2D>());
                Engine.RunSeconds(10f);
                Assert.Equal(100f, health.CurrentHealth);
                Assert.Equal(1, autosaves);

                Restart();
                // Cached save data is cleared before the rebuilt level loads.
                MMSaveLoadManagerMethodJson.InvalidateCache();
                trigger = BuildLevel();
                // Load restores the finished state: the gate is on again, and entering the trigger
                // neither damages the player nor shows the antagonist.
                MMGameEvent.Trigger("Load");
                Assert.True(_gate.activeSelf);
                Engine.Send(trigger.gameObject, "OnTriggerEnter2D", _player.GetComponent<Collider2D>());
                Engine.RunSeconds(10f);
                Assert.Equal(100f, _player.GetComponent<Health>().CurrentHealth);
                Assert.False(_antagonist.activeSelf);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                BedController.SetAutoSave -= autosave;
            }
        }
    }
}
