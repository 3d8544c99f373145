/*
 * Checks quest flows that span several systems. Quest states set inside a Dialogue System
 * conversation must update a button prompt, the wealth bar, an autosave counter and a mission-time
 * report. A side quest's stage toggles bound objects and is saved per user. A chain of NPC
 * missions is completed by talking to the NPCs in order, then saved and reloaded. Helpers build
 * quests, dialogue lines and NPC records in code, and Restart followed by a rebuild stands for a
 * new session.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Entities;
using CharacterBattle = GallaTix.FuryCash.Gameplay.CharacterBattle;
using NPC = GallaTix.FuryCash.Gameplay.NPC;
using PhysicsEventSensor2D = GallaTix.FuryCash.Gameplay.PhysicsEventSensor2D;
using GallaTix.FuryCash.Gameplay.SideQuests;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuestTests : GameTest
    {
        /// <summary>
        /// A dialogue-database quest with only its name and state set.
        /// </summary>
        private static Item Quest(string name, QuestState state)
        {
            return new Item { Name = name, State = state };
        }

        /// <summary>
        /// A dialogue entry whose user script runs Lua. Its optional sequence, such as
        /// WaitForMessage(Back), holds the entry until Sequencer.Message sends that message.
        /// </summary>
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
                // Farm becomes active, waits for Back, moves to returnToNPC, waits for Paid, then
                // succeeds. The test expects three autosaves in total, one for each of these state
                // changes.
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'active')", "WaitForMessage(Back)"));
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'returnToNPC')", "WaitForMessage(Paid)"));
                talk.dialogueEntries.Add(Line("SetQuestState('Farm', 'success')"));
                db.conversations.Add(talk);
            });
            var environment = Engine.CreateAsset<EnviromentSO>(so => so.CurrentServerUrl = "http://127.0.0.1:9");
            int autosaves = 0;
            // Counts autosave requests raised through the static BedController.SetAutoSave event.
            // The handler is unsubscribed once the conversation has finished.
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
                // The HUD owns the wealth bar, whose fill the test checks as the share of the two
                // quests that have succeeded.
                new GameObject("HUD").AddComponent<GUIManagerExtended>().WealthBars = new[] { wealthBar };
                new GameObject("Quests").AddComponent<QuestManagerWithDialogueSystem>();
                prompt = new GameObject("Prompt").AddComponent<ButtonPrompt>();
                var prompter = new GameObject("Farmer").AddComponent<QuestPromptManager>();
                Engine.SetField(prompter, "questName", "Farm");
                // The Farm prompt is expected to be visible only while the quest is in
                // ReturnToNPC.
                Engine.SetField(prompter, "questStateToActive", QuestState.ReturnToNPC);
                Engine.SetField(prompter, "promptObject", prompt);
            });
            Engine.RunFrames(2);
            Assert.Equal(0f, wealthBar.fillAmount);

            DialogueManager.StartConversation("Talk");
            // The 90 s spent waiting on Back becomes the mission time: 90 s is 1.5 minutes, inside
            // the asserted 1.45 to 1.6.
            Engine.RunSeconds(90);
            Assert.False(prompt.Shown);
            Sequencer.Message("Back");
            Engine.RunFrames(3);
            // Back moves Farm to returnToNPC and shows the prompt, and Paid moves it to success
            // and hides the prompt.
            Assert.True(prompt.Shown);
            Sequencer.Message("Paid");
            Engine.RunFrames(3);
            BedController.SetAutoSave -= autosave;

            Assert.False(prompt.Shown);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Farm"));
            Assert.Equal(0.5f, wealthBar.fillAmount);
            Assert.Equal(3, autosaves);
            var queue = Engine.GetField<List<RequestData>>(api, "_queue");
            // Exactly one time report is queued. It is of type Mission, for a scene name ending in
            // _Farm.
            var time = JsonUtility.FromJson<TimeData>(Assert.Single(queue, r => r.Endpoint == "time").JsonData);
            Assert.Equal("Mission", time.type);
            Assert.EndsWith("_Farm", time.scene);
            Assert.InRange(time.minutes, 1.45f, 1.6f);

            // A success event for Bank, raised directly through the event manager, fills the bar
            // to 2 of 2 = 1.
            MMEventManager.TriggerEvent(new QuestEvent(QuestState.Success, "Bank"));
            Engine.RunFrames(2);
            Assert.Equal(1f, wealthBar.fillAmount);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SideQuestProgressMovesBindingsAndIsSavedAndLoadedPerUser()
        {
            // The user key in PlayerPrefs decides whose side-quest save is written and loaded.
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
            PlayerPrefs.Save();
            SideQuestManager manager = null;
            GameObject dog = null;
            int entered = 0;

            // Builds new quest data, the manager, the save bridge and a binding that enables the
            // dog while the quest is at stage 1. Each entry into that rule is counted.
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
                    // After StartQuest, one AdvanceStage reaches stage 1, the second of the two
                    // stages, which enables the dog and runs onEnter once.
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
            // The rebuilt dog starts inactive until Load restores the stage. The restore enables
            // the dog without running onEnter, so entered stays 0.
            Assert.False(dog.activeSelf);
            MMGameEvent.Trigger("Load");
            Assert.Equal(SideQuestState.Active, manager.GetState("lostDog"));
            Assert.True(dog.activeSelf);
            Assert.Equal(0, entered);

            // Advancing past the last of the two stages completes the quest. The rule no longer
            // matches, so the dog is disabled.
            manager.AdvanceStage("lostDog");
            Assert.Equal(SideQuestState.Completed, manager.GetState("lostDog"));
            Assert.False(dog.activeSelf);

            Restart();
            // A different user key finds no saved progress, so the quest is NotStarted.
            PlayerPrefs.SetString("UserEmail", "bob@example.com");
            BuildScene();
            MMGameEvent.Trigger("Load");
            Assert.Equal(SideQuestState.NotStarted, manager.GetState("lostDog"));
            Assert.Empty(Engine.Exceptions);
        }
    
        /// <summary>
        /// Creates an inactive NPC under the parent, with its DialogueZone injected into a private
        /// field. It returns a record with one line in each dialogue list and empty item and object
        /// lists for the tests to fill in.
        /// </summary>
        private static NPCData Npc(string id, Transform parent, string title, List<string> next)
        {
            var go = new GameObject(id);
            go.transform.SetParent(parent);
            var zone = go.AddComponent<DialogueZone>();
            var npc = go.AddComponent<NPC>();
            Engine.SetField(npc, "dialogueZone", zone);
            go.SetActive(false);
            return new NPCData
            {
                id = id, npc = npc, missionTitle = title, idNextNPCs = next,
                mainDialogues = new List<string> { "Hola" }, permanentDialog = new List<string> { "Adios" },
                endDialog = new List<string> { "Gracias" }, givenItems = new List<InventoryItem>(),
                itemsToComplete = new List<ItemToComplete>(), givenItemsAfterCompleteMission = new List<InventoryItem>(),
                objectsToEnable = new List<GameObject>(), objectsToDisable = new List<GameObject>()
            };
        }

        /// <summary>
        /// One talk consists of two button actions on the NPC's zone followed by 1.2 s of simulated
        /// time.
        /// </summary>
        private static void Talk(NPCData data)
        {
            var zone = data.npc.GetComponent<DialogueZone>();
            zone.TriggerButtonAction();
            zone.TriggerButtonAction();
            Engine.RunSeconds(1.2f);
        }

        [Fact]
        public void TalkingToTheNpcsInOrderCompletesAMissionAndStartsTheNext()
        {
            var map = Engine.CreateAsset<InventoryItem>(so => { so.ItemID = "Map"; so.ItemName = "Mapa"; so.MaximumStack = 5; });
            MissionsManager missions = null;
            LocalStorageHandler storage = null;
            Inventory inventory = null;
            TMP_Text log = null;
            Text message = null;
            Image bar = null;
            NPCData ana = null, luis = null, eva = null;
            int completed = 0;
            // Used twice. After Restart it rebuilds the same objects and reassigns every captured
            // variable.
            void BuildLevel() => Engine.Build(() =>
            {
                var level = WalletLevel.Build();
                level.Player.gameObject.AddComponent<Health>();
                var battle = level.Player.gameObject.AddComponent<CharacterBattle>();
                Engine.SetField(battle, "damageCollider", new GameObject("Hit").AddComponent<PhysicsEventSensor2D>());
                Engine.SetField(battle, "objectInteractableCollider", new GameObject("Reach").AddComponent<PhysicsEventSensor2D>());
                inventory = new GameObject("MainInventory").AddComponent<Inventory>();
                inventory.Persistent = false;
                inventory.Content = new InventoryItem[4];
                var npcs = new GameObject("NPCs").transform;
                // The first NPC gives a Map and points to the second NPC, which needs one Map to
                // finish. The third NPC belongs to the second mission.
                ana = Npc("Ana", npcs, "Busca a Luis", new List<string> { "Luis" });
                ana.givenItems.Add(map);
                luis = Npc("Luis", npcs, null, new List<string>());
                luis.itemsToComplete.Add(new ItemToComplete { item = map, quantity = 1 });
                eva = Npc("Eva", npcs, "Ve al banco", new List<string>());
                // The first mission holds the first two NPCs and the second mission only the
                // third, so finishing one mission of two fills the status bar to 0.5.
                var first = new Mission { missionId = "m1", npcs = new List<NPCData> { ana, luis }, onMissionCompleted = new UnityEngine.Events.UnityEvent() };
                first.onMissionCompleted.AddListener(() => completed++);
                var second = new Mission { missionId = "m2", npcs = new List<NPCData> { eva }, onMissionCompleted = new UnityEngine.Events.UnityEvent() };

                var ui = new GameObject("QuestUI").AddComponent<UI_Quests>();
                Engine.SetField(ui, "questText", message = new GameObject("Text").AddComponent<Text>());
                Engine.SetField(ui, "questsPanel", new GameObject("Panel").AddComponent<RectTransform>());
                var quests = new GameObject("Quests").AddComponent<QuestsManager>();
                Engine.SetField(quests, "uiQuests", ui);
                var missionLog = new GameObject("MissionLog").AddComponent<MissionLog>();
                Engine.SetField(missionLog, "missionsLog", log = new GameObject("Log").AddComponent<TextMeshProUGUI>());
                missions = new GameObject("Missions").AddComponent<MissionsManager>();
                Engine.SetField(missions, "mainMissions", new List<Mission> { first, second });
                Engine.SetField(missions, "quests", quests);
                Engine.SetField(missions, "itemPicker", new GameObject("Picker").AddComponent<ItemPicker>());
                Engine.SetField(missions, "gameInventory", inventory);
                Engine.SetField(missions, "missionLog", missionLog);
                Engine.SetField(missions, "controlStatusMission", bar = new GameObject("Bar").AddComponent<Image>());
                storage = new GameObject("LocalStorage").AddComponent<LocalStorageHandler>();
                Engine.SetField(storage, "availableItems", new List<InventoryItem> { map });
                Engine.SetField(storage, "timeOfDayHandler", new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>());
                Engine.SetField(storage, "moneyHandler", level.Money);
                Engine.SetField(storage, "inventory", inventory);
                Engine.SetField(storage, "uiQuests", ui);
                Engine.SetField(storage, "missionsManager", missions);
                Engine.SetField(storage, "npcsParent", npcs);
            });
            BuildLevel();
            Engine.RunFrames(2);
            Assert.Equal(0f, bar.fillAmount);
            // At the start only the first mission's first NPC is active.
            Assert.True(ana.npc.gameObject.activeSelf);
            Assert.False(luis.npc.gameObject.activeSelf);

            // Talking to the first NPC gives the Map, shows its mission title and activates the
            // next NPC.
            Talk(ana);
            Assert.Equal(1, inventory.GetQuantity("Map"));
            Assert.Equal("Busca a Luis", message.text);
            Assert.True(luis.npc.gameObject.activeSelf);
            // The first talk with the second NPC does not complete the mission. The second talk
            // does, and it uses up the Map.
            Talk(luis);
            Assert.Equal(0, completed);
            Talk(luis);

            Assert.Equal(1, completed);
            Assert.Equal(0, inventory.GetQuantity("Map"));
            Assert.True(eva.npc.gameObject.activeSelf);
            var saved = missions.GetMissionsData().missions;
            // The saved mission records list the first mission as Completed and the second as
            // InProgress.
            Assert.Equal(new[] { (int)MissionStatus.Completed, (int)MissionStatus.InProgress }, saved.ConvertAll(m => m.missionStatus));
            // The log holds the title of the completed mission's first NPC, followed by a newline.
            Assert.Equal("Busca a Luis\n", log.text);
            Assert.Equal(0.5f, bar.fillAmount);
            storage.SaveAllGame();

            // The rebuild after Restart restores the saved game, and the third NPC is active
            // again. Talking to it finishes the second mission, so the bar reads 2 of 2 = 1 and
            // the log holds only that NPC's title.
            Restart();
            BuildLevel();
            Engine.RunFrames(2);
            Assert.True(eva.npc.gameObject.activeSelf);
            Talk(eva);
            Assert.Equal("Ve al banco\n", log.text);
            Assert.Equal(1f, bar.fillAmount);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
