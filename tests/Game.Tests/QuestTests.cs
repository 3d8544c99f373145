using System.Collections.Generic;
using GallaTix.FuryCash.Gameplay.SideQuests;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuestTests : GameTest
    {
        private static Item Quest(string name, QuestState state)
        {
            return new Item { Name = name, State = state };
        }

        private static DialogueEntry Line(string script, string sequence = null)
        {
            return new DialogueEntry { userScript = script, Sequence = sequence };
        }

        [Fact]
        public void QuestStateChangesInADialogueDriveThePromptTheWealthBarTheAutosaveAndTheMissionTime()
        {
            var database = Engine.CreateAsset<DialogueDatabase>(db =>
            {
                db.items.Add(Quest("Farm", QuestState.Unassigned));
                db.items.Add(Quest("Bank", QuestState.Unassigned));
                var talk = new Conversation { Title = "Talk" };
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'active')", "WaitForMessage(Back)"));
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'returnToNPC')", "WaitForMessage(Paid)"));
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'success')"));
                db.conversations.Add(talk);
            });
            var environment = Engine.CreateAsset<EnviromentSO>(so => so.CurrentServerUrl = "http://127.0.0.1:9");
            int autosaves = 0;
            System.Action autosave = () => autosaves++;
            BedController.SetAutoSave += autosave;

            Image wealthBar = null;
            ButtonPrompt prompt = null;
            ApiManager api = null;
            Engine.Build(() =>
            {
                new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>().initialDatabase = database;
                api = new GameObject("Api").AddComponent<ApiManager>();
                api.enviroment = environment;
                wealthBar = new GameObject("WealthBar").AddComponent<Image>();
                new GameObject("HUD").AddComponent<GUIManagerExtended>().WealthBars = new[] { wealthBar };
                new GameObject("Quests").AddComponent<QuestManagerWithDialogueSystem>();
                prompt = new GameObject("Prompt").AddComponent<ButtonPrompt>();
                var prompter = new GameObject("Farmer").AddComponent<QuestPromptManager>();
                Engine.SetField(prompter, "questName", "Farm");
                Engine.SetField(prompter, "questStateToActive", QuestState.ReturnToNPC);
                Engine.SetField(prompter, "promptObject", prompt);
            });
            Engine.RunFrames(2);
            Assert.Equal(0f, wealthBar.fillAmount);

            DialogueManager.StartConversation("Talk");
            Engine.RunSeconds(90);
            Assert.False(prompt.Shown);
            Sequencer.Message("Back");
            Engine.RunFrames(3);
            Assert.True(prompt.Shown);
            Sequencer.Message("Paid");
            Engine.RunFrames(3);
            BedController.SetAutoSave -= autosave;

            Assert.False(prompt.Shown);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Farm"));
            Assert.Equal(0.5f, wealthBar.fillAmount);
            Assert.Equal(3, autosaves);
            var queue = Engine.GetField<List<RequestData>>(api, "_queue");
            var time = JsonUtility.FromJson<TimeData>(Assert.Single(queue, r => r.Endpoint == "time").JsonData);
            Assert.Equal("Mission", time.type);
            Assert.EndsWith("_Farm", time.scene);
            Assert.InRange(time.minutes, 1.45f, 1.6f);

            MMEventManager.TriggerEvent(new QuestEvent(QuestState.Success, "Bank"));
            Engine.RunFrames(2);
            Assert.Equal(1f, wealthBar.fillAmount);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SideQuestProgressMovesBindingsAndIsSavedAndLoadedPerUser()
        {
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
            PlayerPrefs.Save();
            SideQuestManager manager = null;
            GameObject dog = null;
            int entered = 0;

            void BuildScene()
            {
                var quest = Engine.CreateAsset<SideQuestData>(so =>
                {
                    so.id = "lostDog";
                    so.stages.Add(new SideQuestStage { id = "find" });
                    so.stages.Add(new SideQuestStage { id = "return" });
                });
                Engine.Build(() =>
                {
                    manager = new GameObject("SideQuests").AddComponent<SideQuestManager>();
                    Engine.SetField(manager, "quests", new List<SideQuestData> { quest });
                    new GameObject("PlayerStats").AddComponent<SideQuestSaveBridge>();
                    dog = new GameObject("Dog");
                    var rule = new SideQuestStateBinding.Rule { onEnter = new UnityEngine.Events.UnityEvent() };
                    rule.when.requireSpecificStage = true;
                    rule.when.stage = 1;
                    rule.objectsToEnable.Add(dog);
                    rule.onEnter.AddListener(() => entered++);
                    var binding = new GameObject("DogBinding").AddComponent<SideQuestStateBinding>();
                    Engine.SetField(binding, "quest", quest);
                    Engine.SetField(binding, "rules", new List<SideQuestStateBinding.Rule> { rule });
                });
            }

            BuildScene();
            Assert.False(dog.activeSelf);
            manager.StartQuest("lostDog");
            manager.AdvanceStage("lostDog");
            Assert.True(dog.activeSelf);
            Assert.Equal(1, entered);
            MMGameEvent.Trigger("Save");

            Restart();
            entered = 0;
            BuildScene();
            Assert.False(dog.activeSelf);
            MMGameEvent.Trigger("Load");
            Assert.Equal(SideQuestState.Active, manager.GetState("lostDog"));
            Assert.True(dog.activeSelf);
            Assert.Equal(0, entered);

            manager.AdvanceStage("lostDog");
            Assert.Equal(SideQuestState.Completed, manager.GetState("lostDog"));
            Assert.False(dog.activeSelf);

            Restart();
            PlayerPrefs.SetString("UserEmail", "bob@example.com");
            BuildScene();
            MMGameEvent.Trigger("Load");
            Assert.Equal(SideQuestState.NotStarted, manager.GetState("lostDog"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
