/*
 * Drives the farm property feature end to end in a test engine. Each test builds its scene by
 * hand, setting serialized fields through Engine.SetField, then plays it with trigger messages,
 * key taps, button clicks and game events. It asserts on the wallet, task states, yield, debts and
 * UI texts. BuildLevel makes a farm for sale with its seller, interact spot and menu, while
 * BuildTown makes a town that only knows an owned property through the store. Restart wipes the
 * engine but keeps the data folder, so rebuilding the same scene checks what was saved.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Gameplay.InventoryInteractions;
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FarmTests : GameTest
    {
        /// <summary>
        /// These fields are reassigned by every BuildLevel call, so after Restart and a rebuild
        /// they point at the new scene's objects, not the old ones.
        /// </summary>
        private WalletLevel _level;
        private FarmUpgradeManager _farm;
        private FarmSettingsSO _settings;
        private FarmTaskSO _fence;
        private FarmTaskSO _barn;
        private GameObject _seller;
        private GameObject _farmSpot;

        /// <summary>
        /// A level with the wallet, the property store, a farm for sale (fence: $100, one night, +10 a night; barn: $200,
        /// two nights), the NPC that sells it with its purchase panel, the farm's interact spot and the farm menu.
        /// </summary>
        private void BuildLevel()
        {
            // The fence's one night and +10 are what the first test's night arithmetic rests on.
            // The barn's $200 is what empties a $200 wallet in the refund check.
            _fence = Engine.CreateAsset<FarmTaskSO>(t =>
            {
                t.taskId = "cerca"; t.taskName = "Cerca"; t.coinsCost = 100; t.daysToComplete = 1;
                t.taskType = FarmTaskType.Productive; t.dailyEarnedIncrease = 10;
            });
            _barn = Engine.CreateAsset<FarmTaskSO>(t =>
            {
                t.taskId = "granero"; t.taskName = "Granero"; t.coinsCost = 200; t.daysToComplete = 2;
                t.taskType = FarmTaskType.Productive; t.dailyEarnedIncrease = 25;
            });
            // The property id matches the guid given to the manager below. The $300 acquisition
            // cost is what leaves $200 of $500 after buying, and what counts toward net worth
            // later.
            _settings = Engine.CreateAsset<FarmSettingsSO>(s =>
            {
                s.propertyId = "granja-sol"; s.farmName = "Granja Sol"; s.acquisitionCost = 300; s.baseDailyEarned = 20;
                s.allTasks = new List<FarmTaskSO> { _fence, _barn };
            });
            // The catalog's list is filled through SetField with one entry, so the store knows
            // exactly one property: this farm.
            var catalog = Engine.CreateAsset<PropertyCatalogSO>(c => Engine.SetField(c, "properties",
                new List<PropertyCatalogEntry> { new PropertyCatalogEntry { settings = _settings } }));
            // Objects are created inside Engine.Build, and the two frames run afterwards let their
            // startup code finish before any test acts on them.
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();
                Engine.SetField(new GameObject("PropertiesStorage").AddComponent<PropertiesStorage>(), "catalog", catalog);

                _farm = new GameObject("GranjaSol").AddComponent<FarmUpgradeManager>();
                Engine.SetField(_farm, "farmSettings", _settings);
                _farm.SetGuid("granja-sol");

                // Tests reach the purchase panel through its static Instance. Its YES and NO
                // buttons carry the same confirm and decline actions that the farm menu's decision
                // panel uses.
                var panel = new GameObject("PropertyDecisionPanel");
                panel.AddComponent<PropertyPurchaseDecisionPanel>();
                var panelRoot = Child("DecisionPanel", panel);
                Button("YESButton", panelRoot, UIEventTypes.ConfirmFarmTask);
                Button("NOButton", panelRoot, UIEventTypes.DeclineFarmTask);

                // The seller needs a 2D collider so the trigger messages sent with the player's
                // collider reach it. Its offer is set to BuyProperty on this farm.
                _seller = new GameObject("Seller");
                _seller.AddComponent<BoxCollider2D>();
                var offer = _seller.AddComponent<NPCOfferInteractable>();
                Engine.SetField(offer, "offerType", NPCOfferType.BuyProperty);
                Engine.SetField(offer, "propertyManager", _farm);

                // Entering this spot's trigger and pressing X is how the first test opens the farm
                // menu for the same manager.
                _farmSpot = new GameObject("FarmSpot");
                _farmSpot.AddComponent<BoxCollider2D>();
                var spot = _farmSpot.AddComponent<FarmInvestInteractable>();
                Engine.SetField(spot, "farmUpgradeManager", _farm);
                spot.SetGuid("farm-spot");

                BuildFarmMenu();
            });
            Engine.RunFrames(2);
        }

        /// <summary>The farm menu: status texts, task list (row prefab), reward panel, decision panel and alert.</summary>
        private void BuildFarmMenu()
        {
            // The view only sees the children passed to it by SetField. Names such as YieldText,
            // FarmDecision and RewardName are also how the tests find objects with
            // GameObject.Find.
            var canvas = new GameObject("FarmCanvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var view = canvas.AddComponent<FarmInvestCanvasView>();
            canvas.AddComponent<FarmInvestCanvasController>();
            var root = Child("FarmRoot", canvas);
            root.AddComponent<CanvasGroup>();
            Engine.SetField(view, "canvasRoot", root);
            Engine.SetField(view, "currentYieldText", Text("YieldText", root));
            Engine.SetField(view, "taskListContainer", Child("TaskList", root).transform);
            Engine.SetField(view, "closeButton", Button("CloseButton", root, UIEventTypes.CloseFarm));
            // The cancel button is not handed to the view. It sits under the root, active, with
            // the CancelFarmTask action, and the second test clicks it after selecting a row.
            Button("CancelTaskButton", root, UIEventTypes.CancelFarmTask).SetActive(true);

            // The reward panel shows the selected task. The first test expects "Cerca" and "+10"
            // here after clicking the fence's row.
            var reward = Child("TaskReward", root).AddComponent<TaskRewardPanelView>();
            Engine.SetField(reward, "taskNameText", Text("RewardName", reward.gameObject));
            Engine.SetField(reward, "dailyIncreaseText", Text("RewardIncrease", reward.gameObject));
            Engine.SetField(view, "taskRewardPanel", reward);

            var decision = Child("FarmDecision", root);
            Engine.SetField(view, "decisionPanel", decision);
            Engine.SetField(view, "decisionTitleText", Text("DecisionTitle", decision));
            Engine.SetField(view, "confirmButton", Button("ConfirmButton", decision, UIEventTypes.ConfirmFarmTask));
            Engine.SetField(view, "decisionCancelButton", Button("DeclineButton", decision, UIEventTypes.DeclineFarmTask));
            var alert = Child("FarmAlert", root);
            Engine.SetField(view, "alertPanel", alert);
            Engine.SetField(view, "alertTitleText", Text("AlertTitle", alert));
            Engine.SetField(view, "alertMessageText", Text("AlertMessage", alert));

            // The view uses this template as taskItemPrefab. Row later finds templates by their
            // Task, and any template whose Task is null is skipped.
            var row = Engine.CreatePrefab("TaskRow");
            row.AddComponent<RectTransform>();
            var template = row.AddComponent<FarmTaskDisplayTemplate>();
            Engine.SetField(template, "taskNameText", Text("TaskName", row));
            Engine.SetField(template, "selectButton", Button("RowButton", row, UIEventTypes.SelectFarmTask));
            var buttons = Child("Buttons", row);
            Engine.SetField(template, "buttonsPanel", buttons);
            Engine.SetField(template, "activarButton", Button("ActivateButton", buttons, UIEventTypes.ActivateFarmTask));
            Engine.SetField(template, "financiarButton", Button("FinanceButton", buttons, UIEventTypes.ActivateFarmTask));
            Engine.SetField(template, "cancelarButton", Button("CancelButton", buttons, UIEventTypes.CancelFarmTask));
            Engine.SetField(view, "taskItemPrefab", template);
        }

        /// <summary>
        /// Each child gets a RectTransform for UI layout. SetParent with false keeps its local
        /// position instead of its world position.
        /// </summary>
        private static GameObject Child(string name, GameObject parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static TextMeshProUGUI Text(string name, GameObject parent) => Child(name, parent).AddComponent<TextMeshProUGUI>();

        /// <summary>
        /// Each button gets its own action asset, so a click raises exactly the UIEventTypes value
        /// given here.
        /// </summary>
        private static BaseElementInteractable Button(string name, GameObject parent, UIEventTypes action)
        {
            var button = Child(name, parent).AddComponent<BaseElementInteractable>();
            button.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = action));
            return button;
        }

        /// <summary>
        /// Searches every task row in the scene for one whose task has this display name. It
        /// returns null when none matches, and Click then fails on the null parent.
        /// </summary>
        private static GameObject Row(string taskName)
        {
            foreach (var row in Object.FindObjectsOfType<FarmTaskDisplayTemplate>())
            {
                if (row.Task != null && row.Task.taskName == taskName)
                {
                    return row.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// The child is a relative path, so "Buttons/ActivateButton" reaches a grandchild. The
        /// assert message names the child that failed to take the click, and the Step lets the
        /// click's effects land before the next assertion.
        /// </summary>
        private static void Click(GameObject parent, string child)
        {
            Assert.True(Engine.Click(parent.transform.Find(child).gameObject), child);
            Engine.Step();
        }

        /// <summary>
        /// The player from WalletLevel carries a BoxCollider2D, which is what the trigger messages
        /// below pass to the seller and the farm spot.
        /// </summary>
        private Collider2D PlayerCollider => _level.Player.GetComponent<BoxCollider2D>();

        [Fact]
        public void BoughtFarmStartsATaskThatANightFinishesAndTheFarmSurvivesARestart()
        {
            BuildLevel();
            // $500 covers the $300 farm and the $100 fence, with $100 left over.
            _level.Money.AddMoney(500);

            // The first X near the seller opens the purchase panel, and after one frame a second X
            // confirms it: 500 − 300 = 200.
            Engine.Send(_seller, "OnTriggerEnter2D", PlayerCollider);
            Engine.TapKey(KeyCode.X);
            Assert.True(PropertyPurchaseDecisionPanel.Instance.IsOpen);
            Engine.Step();
            Engine.TapKey(KeyCode.X);
            Assert.True(_farm.IsOwned);
            Assert.Equal(200, _level.Money.CoinsQuantity);
            Engine.RunSeconds(4f);
            Engine.Send(_seller, "OnTriggerExit2D", PlayerCollider);

            Engine.Send(_farmSpot, "OnTriggerEnter2D", PlayerCollider);
            Engine.TapKey(KeyCode.X);
            Assert.True(FarmInvestCanvasController.IsAnyCanvasOpen);
            // The open menu gets half a second before its yield text is read.
            Engine.RunSeconds(0.5f);
            // "$ 20" is the farm's base daily yield, since no task is done yet.
            Assert.Equal("$ 20", GameObject.Find("YieldText").GetComponent<TextMeshProUGUI>().text);

            Click(Row("Cerca"), "RowButton");
            Assert.Equal("Cerca", GameObject.Find("RewardName").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("+10", GameObject.Find("RewardIncrease").GetComponent<TextMeshProUGUI>().text);
            // Activating then confirming pays the fence's cost: 200 − 100 = 100.
            Click(Row("Cerca"), "Buttons/ActivateButton");
            Click(GameObject.Find("FarmDecision"), "ConfirmButton");
            Assert.Equal(100, _level.Money.CoinsQuantity);
            Assert.Equal(FarmTaskState.InProgress, _farm.GetTaskState(_fence));
            Assert.Equal("¡Tarea iniciada!", GameObject.Find("AlertTitle").GetComponent<TextMeshProUGUI>().text);

            // The night pays the base yield, then the fence finishes and raises the yield for later nights.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            Assert.Equal(120, _level.Money.CoinsQuantity);
            Assert.Equal(FarmTaskState.Completed, _farm.GetTaskState(_fence));
            // 30 = base 20 + the fence's 10.
            Assert.Equal(30, _farm.CurrentYield);

            // Restart keeps the save on disk. After the rebuild, the "Load" event and two frames
            // have to restore ownership, the finished fence and the raised yield.
            Restart();
            BuildLevel();
            MMGameEvent.Trigger("Load");
            Engine.RunFrames(2);
            Assert.True(_farm.IsOwned);
            Assert.Equal(FarmTaskState.Completed, _farm.GetTaskState(_fence));
            Assert.Equal(30, _farm.CurrentYield);
            // Any exception the engine recorded during the run fails the test, even if every
            // assertion above passed.
            Assert.Empty(Engine.Exceptions);
        }
        [Fact]
        public void CancelRefundsAndFinancingOpensAtTheNetWorthGateAndCollectsAtDawn()
        {
            BuildLevel();
            // $300 buys the farm exactly and leaves the wallet at 0.
            _level.Money.AddMoney(300);
            // Buys directly through the manager, bypassing the seller and its panel.
            Assert.True(_farm.PurchaseProperty());
            // Net worth here is at most 300 (the farm), under the $400 gate, so financing is
            // refused with the gate's message.
            Assert.False(_farm.CanFinanceTask(_fence));
            Assert.Equal("Necesitas haber alcanzado un patrimonio neto de $400", _farm.GetTaskFinancingBlockedReason(_fence));

            // A paid task cancelled from the menu gives its coins back.
            _level.Money.AddMoney(200);
            // The FarmEvent opens the menu without the interact spot, and the Step lets its rows
            // be built before they are searched.
            FarmEvent.Trigger(_farm);
            Engine.Step();
            Click(Row("Granero"), "RowButton");
            Click(Row("Granero"), "Buttons/ActivateButton");
            Click(GameObject.Find("FarmDecision"), "ConfirmButton");
            // The barn's $200 takes the wallet from 200 to 0.
            Assert.Equal(0, _level.Money.CoinsQuantity);
            Click(Row("Granero"), "RowButton");
            Click(GameObject.Find("FarmRoot"), "CancelTaskButton");
            Click(GameObject.Find("FarmDecision"), "ConfirmButton");
            // Cancelling the paid barn returns its full $200 and makes it available again.
            Assert.Equal(200, _level.Money.CoinsQuantity);
            Assert.Equal(FarmTaskState.Available, _farm.GetTaskState(_barn));

            // Net worth reached 500 above, so financing stays open with an empty wallet: 100 at 35 % in 4 dawns.
            _level.Money.LessMoney(200);
            Click(Row("Cerca"), "RowButton");
            Click(Row("Cerca"), "Buttons/FinanceButton");
            // 100 × 1.35 = 135 total debt.
            Assert.Contains("Deuda total: $135", GameObject.Find("DecisionTitle").GetComponent<TextMeshProUGUI>().text);
            Click(GameObject.Find("FarmDecision"), "ConfirmButton");
            Assert.Equal(FarmTaskState.InProgress, _farm.GetTaskState(_fence));
            // Financing charges nothing up front, so the wallet stays at 0 while the fence starts.
            Assert.Equal(0, _level.Money.CoinsQuantity);

            // An empty wallet misses the instalment; the next dawn takes 34.
            TimeOfDayEvent.Trigger(TimeOfDay.Dawn, 11);
            // The debt object is kept and read again after the next dawn, so the same instance is
            // expected to change in place.
            var debt = Assert.Single(_farm.ActiveTaskDebts);
            Assert.Equal(135, debt.remainingBalance);
            Assert.Equal(1, debt.missedPayments);
            _level.Money.AddMoney(50);
            TimeOfDayEvent.Trigger(TimeOfDay.Dawn, 12);
            // 135 spread over 4 dawns rounds to 34 an instalment: 135 − 34 = 101, and the wallet
            // goes from 50 to 50 − 34 = 16.
            Assert.Equal(101, debt.remainingBalance);
            Assert.Equal(16, _level.Money.CoinsQuantity);

            // No "Load" event is sent this time, yet after two frames the test expects the
            // remaining debt and the fence's in-progress state to be back.
            Restart();
            BuildLevel();
            Engine.RunFrames(2);
            Assert.Equal(101, Assert.Single(_farm.ActiveTaskDebts).remainingBalance);
            Assert.Equal(FarmTaskState.InProgress, _farm.GetTaskState(_fence));
            Assert.Empty(Engine.Exceptions);
        }
        /// <summary>
        /// A town with no farm in it: the store knows the lake house (owned from the start, $250, $15 a night, a $5 pier task),
        /// whose pier a mirror shows here; the net-worth tracker; and the inventory's real-estate section.
        /// </summary>
        private (GameObject pier, GameObject info, CanvasGroup section) BuildTown()
        {
            // The pier task sets no cost or duration, only its +5 increase.
            var pierTask = Engine.CreateAsset<FarmTaskSO>(t =>
            {
                t.taskId = "muelle"; t.taskName = "Muelle"; t.taskType = FarmTaskType.Productive; t.dailyEarnedIncrease = 5;
            });
            // Being owned by default means no purchase is needed. Its $250 value counts toward net
            // worth, and its $15 base plus the pier's $5 gives the $20 the section shows.
            var house = Engine.CreateAsset<FarmSettingsSO>(s =>
            {
                s.propertyId = "casa-lago"; s.farmName = "Casa del Lago"; s.ownedByDefault = true; s.acquisitionCost = 250;
                s.baseDailyEarned = 15; s.allTasks = new List<FarmTaskSO> { pierTask };
            });
            var catalog = Engine.CreateAsset<PropertyCatalogSO>(c => Engine.SetField(c, "properties",
                new List<PropertyCatalogEntry> { new PropertyCatalogEntry { settings = house } }));
            (GameObject, GameObject, CanvasGroup) town = default;
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();
                Engine.SetField(new GameObject("PropertiesStorage").AddComponent<PropertiesStorage>(), "catalog", catalog);
                // The tracker is the only piece here that can flip the store's net-worth gate
                // flag.
                new GameObject("GateTracker").AddComponent<TaskFinancingGateTracker>();

                // The pier starts inactive, and the mirror is expected to enable it once the store
                // marks the pier task completed.
                var pier = new GameObject("Pier");
                pier.SetActive(false);
                var mirror = new GameObject("LakeHouseMirror").AddComponent<FarmVisualMirror>();
                Engine.SetField(mirror, "farmSettings", house);
                Engine.SetField(mirror, "taskWorldEffects", new List<FarmTaskWorldEffect>
                {
                    new FarmTaskWorldEffect { task = pierTask, objectsToEnable = new List<GameObject> { pier } },
                });

                // The section hides this information object while it shows and brings it back when
                // it is hidden. It starts with alpha 0, so it starts hidden.
                var info = new GameObject("Information");
                var sectionGo = new GameObject("RealEstateSection", typeof(RectTransform));
                var group = sectionGo.AddComponent<CanvasGroup>();
                group.alpha = 0f;
                var section = sectionGo.AddComponent<RealEstateSectionController>();
                Engine.SetField(section, "informationObjectToHide", info);
                Engine.SetField(section, "farmNameText", Text("FarmNameText", sectionGo));
                Engine.SetField(section, "farmLevelText", Text("FarmLevelText", sectionGo));
                Engine.SetField(section, "yieldValueText", Text("YieldValueText", sectionGo));
                town = (pier, info, group);
            });
            Engine.RunFrames(2);
            return town;
        }

        /// <summary>
        /// Reads a TextMeshPro text by object name and throws if no such object exists.
        /// </summary>
        private static string TextOf(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void DialogueFinishesAStoredPropertyTaskThatTheTownAndTheRealEstateSectionShow()
        {
            var (pier, info, section) = BuildTown();

            // The dialogue Lua call addresses the task by property id and task id. The "Load"
            // event that follows is what lets the mirror apply it.
            Lua.Run("CompletePropertyTask(\"casa-lago\", \"muelle\")");
            MMGameEvent.Trigger("Load");
            Assert.True(pier.activeSelf);

            // Coins 150 and the house's 250 reach the 400 gate.
            _level.Money.AddMoney(150);
            // 1.2 seconds of frames pass before the gate flag is read, giving the tracker time to
            // see the new net worth.
            Engine.RunSeconds(1.2f);
            Assert.True(PropertiesStorage.Instance.TaskFinancingNetWorthGateReached);

            // The section reacts to its CanvasGroup's alpha, so raising it and stepping a frame
            // stands for opening it.
            section.alpha = 1f;
            Engine.Step();
            Assert.False(info.activeSelf);
            Assert.Equal("Casa del Lago", TextOf("FarmNameText"));
            // One completed task takes the house from its starting level to level 2.
            Assert.Equal("lvl 2", TextOf("FarmLevelText"));
            // 15 base + 5 for the pier = 20.
            Assert.Equal("$ 20", TextOf("YieldValueText"));
            section.alpha = 0f;
            Engine.Step();
            Assert.True(info.activeSelf);

            // After the restart, the completed pier and the reached gate must both come back from
            // the save, without any Lua call or "Load" event.
            Restart();
            (pier, _, _) = BuildTown();
            Assert.True(pier.activeSelf);
            Assert.True(PropertiesStorage.Instance.TaskFinancingNetWorthGateReached);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
