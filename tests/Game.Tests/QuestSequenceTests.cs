/*
 * Drives story-point moves and quest UI through Dialogue System Lua calls, UI events and direct
 * method calls, while advancing simulated time. Moves are synchronised with a fade feedback whose
 * ID matches the settings. The tracker test adds a quest partway through and checks the reveal
 * cycle and its cooldown. The step-quest test counts item steps into progress messages. Private
 * fields are injected by reflection, and results are read from positions, engine logs, active
 * track objects and the quest UI text and panel.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI;
using MoreMountains.Feedbacks;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The quest parts beside QuestTests: story-point moves, the quest tracker and the step quests.</summary>
    public class QuestSequenceTests : GameTest
    {
        /// <summary>
        /// Each story point is a plain teleporter at the given position, and the tests compare
        /// positions after a move.
        /// </summary>
        private static TeleporterExtended Point(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<TeleporterExtended>();
        }

        [Fact]
        public void DialogueMovesTheNpcOnItsFadeAndThePlayerToHisStoryPoint()
        {
            // fadeID 7 matches the ID of the fade in the feedbacks player, so a move waits for
            // that fade and completes on it.
            var settings = Engine.CreateAsset<QuestSequenceSettingsSO>(s => s.fadeID = 7);
            GameObject npc = null, player = null;
            MMF_Fade fade = null;
            Engine.Build(() =>
            {
                player = new GameObject("Player");
                var character = player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                new GameObject("LevelManager").AddComponent<LevelManager>();
                npc = new GameObject("Vendor NPC");
                // The DialogueActor named Vendor is a child of the NPC object, and the Lua calls
                // refer to the NPC by that actor name.
                new GameObject("Actor").AddComponent<DialogueActor>().actor = "Vendor";
                GameObject.Find("Actor").transform.SetParent(npc.transform);
                var feedbacks = new GameObject("FadeFeedbacks").AddComponent<MMF_Player>();
                // A 0.3 s FadeOut with ID 7. Later the test changes its ID to 3, so the fade the
                // move is waiting for never arrives.
                fade = new MMF_Fade { FadeType = MMF_Fade.FadeTypes.FadeOut, ID = 7, Duration = 0.3f };
                feedbacks.FeedbacksList.Add(fade);
                var mover = new GameObject("QuestSequence").AddComponent<QuestSequenceCharacterMovement>();
                // One sequence entry: two NPC points at (1,0,0) and (5,5,0), and one player point
                // at (-8,2,0).
                Engine.SetField(mover, "npcStoryPoints", new List<QuestSequenceData>
                {
                    new QuestSequenceData
                    {
                        npcTransform = npc.transform,
                        npcStoryPoints = new[] { Point("Npc0", new Vector3(1, 0, 0)), Point("Npc1", new Vector3(5, 5, 0)) },
                        playerStoryPoints = new[] { Point("Player0", new Vector3(-8, 2, 0)) },
                    },
                });
                Engine.SetField(mover, "fadeFeedbacks", feedbacks);
                Engine.SetField(mover, "settings", settings);
            });
            // Two frames let the scene start before any Lua runs.
            Engine.RunFrames(2);

            // The fade of the sequence's ID completes the move at once; a point past the list moves nothing.
            Lua.Run("MoveNPCCharacter('Vendor', 1.9)");
            // Index 1.9 lands on the second point, (5,5,0), so the fractional index is truncated.
            // Rounding would give 2, which the next call shows to be out of range.
            Assert.Equal(new Vector3(5, 5, 0), npc.transform.position);
            Lua.Run("MoveNPCCharacter('Vendor', 2)");
            Assert.Equal(new Vector3(5, 5, 0), npc.transform.position);

            // A fade of another ID leaves the NPC waiting; after the timeout a late fade moves nothing.
            fade.ID = 3;
            Lua.Run("MoveNPCCharacter('Vendor', 0)");
            Assert.Equal(new Vector3(5, 5, 0), npc.transform.position);
            // 5.5 s of waiting must produce the timeout log for fade 7. The fade fired afterwards
            // must not move the NPC to index 0 at (1,0,0).
            Engine.RunSeconds(5.5f);
            Assert.Contains(Engine.Logs, l => l.Contains("Timed out waiting for fade event '7'"));
            MoreMountains.Tools.MMFadeOutEvent.Trigger(0f, new MoreMountains.Tools.MMTweenType(MoreMountains.Tools.MMTween.MMTweenCurve.LinearTween), 7);
            Assert.Equal(new Vector3(5, 5, 0), npc.transform.position);

            // The player goes to his story point through the NPC's last point.
            Lua.Run("MovePlayer('Vendor', 0)");
            Assert.Equal(new Vector3(-8, 2, 0), player.transform.position);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TrackerRevealsEachNewQuestOnceAndAgainOnShowQuestsAfterItsCooldown()
        {
            // Two active tracked quests with titles, and one unassigned tracked quest without a
            // title that the test activates later.
            var database = Engine.CreateAsset<DialogueDatabase>(db =>
            {
                db.items.Add(new Item { Name = "Farm", Title = "La granja", State = QuestState.Active, Track = true });
                db.items.Add(new Item { Name = "Bank", Title = "El banco", State = QuestState.Active, Track = true });
                db.items.Add(new Item { Name = "Mine", State = QuestState.Unassigned, Track = true });
            });
            // Each quest is shown for 2 s. A ShowQuests request made right after a cycle is
            // ignored, and one made 10.5 s later starts a new cycle.
            var settings = Engine.CreateAsset<QuestTrackerSettingsSO>(s => { s.timeShowing = 2f; s.timeUntilShowAgain = 10f; });
            Transform container = null;
            Engine.Build(() =>
            {
                new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>().initialDatabase = database;
                var root = new GameObject("QuestTracker");
                container = new GameObject("Container").transform;
                container.SetParent(root.transform);
                var template = new GameObject("Template").AddComponent<StandardUIQuestTrackTemplateExtended>();
                template.transform.SetParent(root.transform);
                var tracker = root.AddComponent<StandardUIQuestTrackerExtended>();
                tracker.container = container;
                tracker.questTrackTemplate = template;
                Engine.SetField(tracker, "settings", settings);
            });
            Engine.Step();

            // Returns only the active track objects. The name checks below show that each object
            // is named after its quest's title, or after the quest name when no title is set.
            GameObject[] Shown() => container.GetComponentsInChildren<StandardUIQuestTrackTemplateExtended>(true)
                .Where(t => t.gameObject.activeSelf).Select(t => t.gameObject).ToArray();
            var tracks = container.GetComponentsInChildren<StandardUIQuestTrackTemplateExtended>(true);
            // The tracks list the Bank title before the Farm title, and the reveal follows that
            // order.
            Assert.Equal(new[] { "El banco", "La granja" }, tracks.Select(t => t.description));
            // Each quest is shown alone for timeShowing, then hidden and marked shown.
            Assert.Equal(new[] { "El banco" }, Shown().Select(g => g.name));
            // 2.1 s is one 2 s showing plus a margin, so the second track is now up. After 2 s
            // more nothing is shown and both tracks are marked as shown.
            Engine.RunSeconds(2.1f);
            Assert.Equal(new[] { "La granja" }, Shown().Select(g => g.name));
            Engine.RunSeconds(2f);
            Assert.Empty(Shown());
            Assert.All(tracks, t => Assert.True(t.QuestShowed));

            // A new quest rebuilds the list: the shown ones keep their slot hidden, only the new one is revealed.
            QuestLog.SetQuestState("Mine", QuestState.Active);
            Engine.Step();
            Assert.Empty(Shown());
            // The new track appears only after 4.1 s, which is two 2 s periods plus a margin.
            Engine.RunSeconds(4.1f);
            Assert.Equal(new[] { "Mine" }, Shown().Select(g => g.name));
            Engine.RunSeconds(2f);
            Assert.Empty(Shown());

            // ShowQuests reveals each in turn; a second request during the cycle or its cooldown starts nothing.
            UIEvent.Trigger(UIEventTypes.ShowQuests, null);
            // The request shows the first track immediately.
            Assert.Equal(new[] { "El banco" }, Shown().Select(g => g.name));
            Engine.RunSeconds(2.1f);
            Assert.Equal(new[] { "La granja" }, Shown().Select(g => g.name));
            // This request arrives mid-cycle and changes nothing, so the cycle carries on to Mine
            // and then ends.
            UIEvent.Trigger(UIEventTypes.ShowQuests, null);
            Engine.RunSeconds(2f);
            Assert.Equal(new[] { "Mine" }, Shown().Select(g => g.name));
            Engine.RunSeconds(2f);
            Assert.Empty(Shown());
            // Right after the cycle the request does nothing. After 10.5 s, past the 10 s
            // cooldown, it starts over with the first track.
            UIEvent.Trigger(UIEventTypes.ShowQuests, null);
            Assert.Empty(Shown());
            Engine.RunSeconds(10.5f);
            UIEvent.Trigger(UIEventTypes.ShowQuests, null);
            Assert.Equal(new[] { "El banco" }, Shown().Select(g => g.name));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void FinishedDialogueStartsTheQuestWhoseStepsCountUpToItsCompletionMessage()
        {
            Text message = null;
            RectTransform panel = null;
            QuestsManager quests = null;
            QuestItem well = null, field = null;
            Engine.Build(() =>
            {
                var ui = new GameObject("QuestUI").AddComponent<UI_Quests>();
                // questText and questsPanel are private fields of the UI, set by reflection. The
                // panel is active while a message is on display.
                Engine.SetField(ui, "questText", message = new GameObject("Text").AddComponent<Text>());
                Engine.SetField(ui, "questsPanel", panel = new GameObject("Panel").AddComponent<RectTransform>());
                well = new GameObject("Well").AddComponent<QuestItem>();
                // The well item starts inactive with enableOnStart set, and starting the quest is
                // expected to activate it.
                Engine.SetField(well, "enableOnStart", true);
                well.gameObject.SetActive(false);
                field = new GameObject("Field").AddComponent<QuestItem>();
                quests = new GameObject("Quests").AddComponent<QuestsManager>();
                Engine.SetField(quests, "uiQuests", ui);
                // One quest with two items, which gives the 1/2 count in the progress message.
                Engine.SetField(quests, "quests", new List<QuestData>
                {
                    new QuestData { questId = "water", description = "Riega el campo", questItems = new List<QuestItem> { well, field } },
                });
            });
            var completed = new List<string>();
            // Records the IDs of completed quests; exactly one completion is expected.
            quests.OnQuestCompleted += q => completed.Add(q.questId);

            // Starting the quest shows its description and opens the panel for about 3 s. The
            // panel is open at the start and closed after 3.1 s.
            quests.OnDialogeDialogueFinished("water");
            Assert.Equal("Riega el campo", message.text);
            Assert.True(panel.gameObject.activeSelf);
            Assert.True(well.gameObject.activeSelf);
            Engine.RunSeconds(3.1f);
            Assert.False(panel.gameObject.activeSelf);

            // One of the two items done gives 1/2 in the progress message.
            well.CompletedStep();
            Assert.Equal("Completado 1/2", message.text);
            well.CompletedStep();   // a step already counted: its item no longer reports
            quests.OnDialogeDialogueFinished("water");   // a running quest does not restart
            Assert.Equal("Completado 1/2", message.text);
            Engine.RunSeconds(2f);
            // The second item's step completes the quest: the message changes to the completion
            // text, and the completion event fires once with water.
            field.CompletedStep();
            Assert.Equal("¡Mision Completada!", message.text);
            Assert.Equal(new[] { "water" }, completed);
            Engine.RunSeconds(2f);
            Assert.True(panel.gameObject.activeSelf);   // the last message keeps its own 3 seconds
            Engine.RunSeconds(1.1f);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
