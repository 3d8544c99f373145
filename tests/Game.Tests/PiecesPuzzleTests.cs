/*
 * Builds a two-by-two pipe puzzle and checks both a win and a timeout. The puzzle runs on a state
 * machine with initialize, moving-pieces and winning states, started from a button zone.
 * BuildPuzzle assembles the settings, states and UI, and Enter presses the zone and steps once.
 * The tests then click pieces and advance time. Outcomes are read from the canvas, the player's
 * condition, the inventory, recorded quest events, the teleporter and the API manager's private
 * request queue.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PiecesPuzzleTests : GameTest
    {
        /// <summary>
        /// Records each quest event as EventType:QuestName, for example ReturnToNPC:Pipes, so that
        /// the whole sequence can be compared at once.
        /// </summary>
        private sealed class QuestEventLog : MMEventListener<QuestEvent>
        {
            public readonly List<string> Events = new List<string>();
            public void OnMMEvent(QuestEvent e) => Events.Add(e.EventType + ":" + e.QuestName);
        }

        /// <summary>
        /// Set by BuildPuzzle and read by the tests. Every call replaces them.
        /// </summary>
        private Inventory _inventory;
        private Character _player;
        private GameObject _zone;
        private GameObject _teleporter;
        private Transform _board;
        private GameObject _canvas;
        private Image _timeBar;
        private ApiManager _api;

        private void BuildPuzzle()
        {
            var gem = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Gem"; i.TargetInventoryName = "MainInventory"; i.MaximumStack = 5; });
            var piecePrefab = Engine.CreatePrefab("BoardPiece");
            piecePrefab.AddComponent<Image>();
            // Random start rotation is turned off on the piece prefab, so the board starts from a
            // known rotation and the clicks below have predictable results.
            Engine.SetField(piecePrefab.AddComponent<BoardPieceHandler>(), "randomStartRotation", false);
            var settings = Engine.CreateAsset<PiecesPuzzleSettingsSO>(s =>
            {
                // The 60 s limit gives the time bar 50 / 60 ≈ 0.83 after 10 s, and the timeout
                // test waits 61 s to go past it.
                s.puzzleTime = 60f;
                s.itemGiven = gem;
                // The reward is one Gem, which stacks up to 5 in MainInventory.
                s.itemGivenQuantity = 1;
                s.questName = "Pipes";
                s.activeFinalPuzzleObject = true;
                s.boardPiece = piecePrefab.transform;
                s.boardPieceSettings = Engine.CreateAsset<BoardPieceSettingsSO>();
                // 2 x 2 board, in from the left of row 0, out on the right of row 0; the straights start upright.
                s.boardConfiguration = new[] { PiecesPuzzleKind.Straight, PiecesPuzzleKind.Straight, PiecesPuzzleKind.Corner, PiecesPuzzleKind.Empty };
            });
            // Three empty state assets serve as state identities. AddState links each state
            // component to its own asset and to the assets it can move on to.
            var init = Engine.CreateAsset<BaseStateSO>();
            var moving = Engine.CreateAsset<BaseStateSO>();
            var winning = Engine.CreateAsset<BaseStateSO>();
            Engine.Build(() =>
            {
                var playerGo = new GameObject("Player");
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _inventory = new GameObject("MainInventory").AddComponent<Inventory>();
                _inventory.Persistent = false;
                _inventory.Content = new InventoryItem[4];
                var apiGo = new GameObject("ApiManager");
                _api = apiGo.AddComponent<ApiManager>();
                _api.isTesting = true;
                // No backend runs here: the reports stay in the queue (port 1 refuses the connection).
                _api.enviroment = Engine.CreateAsset<EnviromentSO>(e => e.CurrentServerUrl = "http://127.0.0.1:1");

                var puzzle = new GameObject("PiecesPuzzle");
                var entity = puzzle.AddComponent<PiecesPuzzleEntity>();
                _teleporter = new GameObject("Teleporter");
                _teleporter.SetActive(false);
                // The entity's private settings, teleporter and boss-element arrays are injected
                // by reflection. The boss list is left empty.
                Engine.SetField(entity, "settings", new[] { settings });
                Engine.SetField(entity, "teleporterActivable", new[] { _teleporter.transform });
                Engine.SetField(entity, "bossElements", new Transform[0]);
                var machine = puzzle.AddComponent<PiecesPuzzleStateMachine>();
                Engine.SetField(machine, "entryState", init);
                AddState<PiecesPuzzleInitializeState>(puzzle, init, moving);
                // The moving state lists the winning state in both of its next-state slots, and
                // the winning state lists only the initialize state.
                AddState<PiecesPuzzleMovingPiecesState>(puzzle, moving, winning, winning);
                AddState<PiecesPuzzleWinningState>(puzzle, winning, init);

                _zone = Child(puzzle, "Zone");
                // Activating the zone's button starts the machine.
                _zone.AddComponent<ButtonActivated>().OnActivation.AddListener(machine.StartMachine);
                var ui = Child(puzzle, "PuzzleUI");
                var controller = ui.AddComponent<PiecesPuzzleUIController>();
                _canvas = Child(ui, "PuzzleCanvas");
                _board = Child(_canvas, "BoardParent").transform;
                _timeBar = Child(_canvas, "TimeBar").AddComponent<Image>();
                Engine.SetField(controller, "timeImageProgress", _timeBar);
            });
            Engine.Step();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// Adds component T on a child of the machine object named after the type, then injects its
        /// private currentState and nextStates by reflection.
        /// </summary>
        private static void AddState<T>(GameObject machine, BaseStateSO state, params BaseStateSO[] next) where T : Component
        {
            var component = Child(machine, typeof(T).Name).AddComponent<T>();
            Engine.SetField(component, "currentState", state);
            Engine.SetField(component, "nextStates", next);
        }

        /// <summary>
        /// Read fresh on every access, so after a new attempt it returns the pieces of the newly
        /// built board.
        /// </summary>
        private BoardPieceHandler[] Pieces => _board.GetComponentsInChildren<BoardPieceHandler>();

        private void Enter()
        {
            // Fires the zone's button action and steps once, so the effects of starting the
            // machine are visible to the next assertions.
            _zone.GetComponent<ButtonActivated>().TriggerButtonAction();
            Engine.Step();
        }

        [Fact]
        public void ConnectingTheBoardGivesTheRewardAndQuestEvent()
        {
            BuildPuzzle();
            var quests = new QuestEventLog();
            // The log is registered before entering the puzzle and unregistered at the end of the
            // test.
            EventRegister.MMEventStartListening<QuestEvent>(quests);
            Enter();
            Assert.True(_canvas.activeSelf);
            Assert.Equal(4, Pieces.Length);
            // The player stays frozen while the puzzle is open.
            Assert.True(_player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen);

            Engine.RunSeconds(10f);
            // The bar shows the share of time left (50 of 60 s).
            Assert.InRange(_timeBar.fillAmount, 0.8f, 0.86f);

            // Clicking the first two pieces is expected to complete the path, but the first click
            // alone must not fire any quest event.
            Engine.Click(Pieces[0].gameObject);
            Assert.Empty(quests.Events);
            Engine.Click(Pieces[1].gameObject);
            // One more step after the second click lets the win play out. The canvas closes, the
            // player is unfrozen, one Gem is added, one ReturnToNPC event for Pipes is sent and
            // the teleporter is enabled.
            Engine.Step();

            Assert.False(_canvas.activeSelf);
            Assert.True(_player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Frozen);
            Assert.Equal(1, _inventory.GetQuantity("Gem"));
            Assert.Equal(new[] { "ReturnToNPC:Pipes" }, quests.Events);
            Assert.True(_teleporter.activeSelf);
            // The private queue is read by reflection. The win must have queued an actions report
            // containing Win and a report to the time endpoint.
            var queue = Engine.GetField<List<RequestData>>(_api, "_queue");
            Assert.Contains(queue, r => r.Endpoint == "actions" && r.JsonData.Contains("Win"));
            Assert.Contains(queue, r => r.Endpoint == "time");
            EventRegister.MMEventStopListening<QuestEvent>(quests);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TimeoutIsADefeatAndTheNextRunStartsAgain()
        {
            BuildPuzzle();
            Enter();
            Engine.Click(Pieces[0].gameObject);
            // With only one piece rotated, 61 s is one second past the 60 s limit, so the run ends
            // in defeat and gives no Gem.
            Engine.RunSeconds(61f);

            Assert.False(_canvas.activeSelf);
            Assert.Equal(0, _inventory.GetQuantity("Gem"));
            Assert.False(_teleporter.activeSelf);
            Assert.Contains(Engine.GetField<List<RequestData>>(_api, "_queue"), r => r.Endpoint == "actions" && r.JsonData.Contains("Lose"));
            // The zone must be active and activable again, so that the next Enter can start a new
            // run.
            Assert.True(_zone.activeSelf && _zone.GetComponent<ButtonActivated>().Activable);

            // The rotated piece went back to its start, and a new attempt builds a fresh board.
            Enter();
            Assert.True(_canvas.activeSelf);
            Assert.All(Pieces, p => Assert.Equal(0, p.QuarterTurns));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
