/*
 * Drives a built level through pickups, a removed item, an enemy death and pause, inventory and
 * store events, then checks the requests the local server recorded under each kind ("articles",
 * "transactions", "actions", "time"), with their method, body, query and email. Each test gets its
 * own server with two accounts. BuildLevel writes a signed-in session into PlayerPrefs before
 * building the scene, so it has to run before any telemetry is triggered. The two offline tests
 * first build against an address where requests stay pending and check the queue kept in prefs.
 * They then call Restart and rebuild against the server's URL to see that queue drained.
 */
using System.Linq;
using System.Text.Json.Nodes;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Game events (items, coins, deaths, pauses) reach the backend stand-in as telemetry.</summary>
    public class TelemetryTests : GameTest
    {
        private const string Email = "ana@example.com";
        private const string Password = "secret123";
        private const string OtherEmail = "bob@example.com";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts its own server and
        /// Dispose stops it. The extra arguments are email:password pairs, and FindAccount later
        /// looks the accounts up by email.
        /// </summary>
        private readonly RunningServer _server = ServerApp.Start(0, Email + ":" + Password, OtherEmail + ":" + Password);

        private Character _player;
        private Inventory _bag;
        private Health _enemy;
        private InventoryEventListener _levelListener;

        public TelemetryTests()
        {
            // Clears the listener's cached wallet balance so a balance from an earlier test cannot
            // leak in. The CashIn check expects balance 25 after gaining 25, which only holds from
            // a start of zero.
            InventoryEventListener.ClearReportedWalletBalanceCacheForQA();
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        /// <summary>The session a sign-in leaves (tokens, email, save id in prefs), then a level with the telemetry listeners.</summary>
        private void BuildLevel(string serverUrl, string email = Email)
        {
            // Signs in on the server state directly and stores the tokens and email under the
            // prefs keys, as a finished sign-in would.
            var tokens = _server.State.SignIn(_server.State.FindAccount(email));
            PlayerPrefs.SetString("BearerToken", tokens.IdToken);
            PlayerPrefs.SetString("RefreshToken", tokens.RefreshToken);
            PlayerPrefs.SetString("UserEmail", email);
            MainMenuController.SetSaveId("save-1");
            // SetUrls runs after the environment and URL are set, so whatever it derives uses the
            // URL passed in.
            var env = Engine.CreateAsset<EnviromentSO>(e => { e.CurrentEnviroment = EnvironmentType.Local; e.LocalServerUrl = serverUrl; e.SetUrls(); });
            // These event names match the strings the first test triggers; the pause listener
            // receives both assets through its private fields.
            var events = Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "inventoryOpenning");
            var closes = Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "inventoryClosing");

            Engine.Build(() =>
            {
                var api = new GameObject("ApiManager");
                api.AddComponent<ApiManager>().enviroment = env;
                // A second InventoryEventListener is added below on its own object, and the first
                // test expects that one to be disabled once "Save" is triggered.
                api.AddComponent<InventoryEventListener>();
                var telemetry = new GameObject("Telemetry");
                telemetry.AddComponent<HealthEventListener>();
                telemetry.AddComponent<WalletTelemetryHealthCheck>();
                var pause = telemetry.AddComponent<PauseGameEventListener>();
                Engine.SetField(pause, "inventoryOpenEvent", events);
                Engine.SetField(pause, "inventoryClosesEvent", closes);
                var tutorial = new GameObject("Tutorial").AddComponent<TutorialView>();
                Engine.SetField(tutorial, "closeBtn", new GameObject("Close", typeof(RectTransform)).AddComponent<Button>());
                Engine.SetField(new GameObject("PauseMenu").AddComponent<PauseMenuController>(), "tutorialView", tutorial);
                _levelListener = new GameObject("LevelTelemetry").AddComponent<InventoryEventListener>();

                // The pickers are triggered with this player's collider.
                var playerGo = new GameObject("New_Player_Cash") { tag = "Player" };
                playerGo.AddComponent<BoxCollider2D>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                new GameObject("LevelManager").AddComponent<LevelManager>();
                foreach (var name in new[] { "KoalaMainInventory", "KoalaMoneyInventory", "KoalaOrcMoneyInventory" })
                {
                    var inventory = new GameObject(name).AddComponent<Inventory>();
                    inventory.PlayerID = "Player1";
                    // Four slots per inventory; Picker sets MaximumStack to 999, so 25 or 40 coins
                    // fit in one slot.
                    inventory.Content = new InventoryItem[4];
                    inventory.Persistent = false;
                    // Keeps only the first inventory, the main one, which is where the gem picker
                    // puts the gem.
                    _bag = _bag ?? inventory;
                }

                var orc = new GameObject("Orc_Enemy");
                orc.AddComponent<Character>().CharacterType = Character.CharacterTypes.AI;
                _enemy = orc.AddComponent<Health>();
            });
            Engine.Step();
        }

        private GameObject Picker(string itemId, string inventory, int quantity, ItemSourceType source)
        {
            var go = new GameObject(itemId + "Picker");
            var picker = go.AddComponent<ItemPickerExtended>();
            picker.Item = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = itemId; i.ItemName = itemId; i.TargetInventoryName = inventory; i.MaximumStack = 999; });
            picker.Quantity = quantity;
            picker.LootSource = source;
            return go;
        }

        /// <summary>
        /// Returns the JSON body of the index-th recorded request of that kind.
        /// </summary>
        private JsonNode Body(string kind, int index = 0) => _server.State.Received(kind)[index]["body"];

        /// <summary>
        /// True once at least count requests of that kind are recorded, within a limit of 600.
        /// </summary>
        private bool RunUntilReceived(string kind, int count) => Engine.RunUntil(() => _server.State.Received(kind).Count >= count, 600);

        [Fact]
        public void ItemsCoinsDeathsAndPausesArePostedToTheBackend()
        {
            BuildLevel(_server.BaseUrl);
            var playerCollider = _player.GetComponent<BoxCollider2D>();
            MMGameEvent.Trigger("Save");
            // Only the listener on the ApiManager object stays enabled.
            Assert.False(_levelListener.enabled);

            var gem = Picker("Gem", "KoalaMainInventory", 1, ItemSourceType.Pickable);
            var coins = Picker("Coin", "KoalaMoneyInventory", 25, ItemSourceType.Chest);
            Engine.Step();
            Engine.Send(gem, "OnTriggerEnter2D", playerCollider);
            Engine.Send(coins, "OnTriggerEnter2D", playerCollider);
            Engine.Step();
            // Taking the gem back out is expected to produce the second "articles" request: a
            // DELETE with quantity "1" in its query.
            _bag.RemoveItemByID("Gem", 1);
            // The death is expected to post a Fight/Win action.
            _enemy.Kill();
            // The pause lasts five frames, and its UnPause gives the first "time" record.
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.Pause, null);
            Engine.RunFrames(5);
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.UnPause, null);
            // The pause menu re-raises UnPause on inventory and store closes: one break each for pause and inventory.
            MMGameEvent.Trigger("inventoryOpenning");
            Engine.RunFrames(5);
            MMGameEvent.Trigger("inventoryClosing");
            MMGameEvent.Trigger("StoreOpens");
            MMGameEvent.Trigger("StoreCloses");

            Assert.True(RunUntilReceived("articles", 2) && RunUntilReceived("transactions", 1)
                        && RunUntilReceived("actions", 1) && RunUntilReceived("time", 2));
            // Waiting for an empty queue before counting means a late request would still show up
            // in the exact counts below. Two "time" records means the store open and close added
            // none.
            Engine.RunUntil(() => ApiManager.Instance.PendingRequestCount == 0, 300);
            Assert.Equal(2, _server.State.Received("time").Count);
            Assert.Equal("POST", _server.State.Received("articles")[0]["method"].GetValue<string>());
            Assert.Equal("Gem", Body("articles")["id_game"].GetValue<string>());
            Assert.Equal("save-1", Body("articles")["save_id"].GetValue<string>());
            var sold = _server.State.Received("articles")[1];
            Assert.Equal("DELETE", sold["method"].GetValue<string>());
            Assert.Equal("1", sold["query"]["quantity"].GetValue<string>());

            var earned = Body("transactions");
            Assert.Single(_server.State.Received("transactions"));
            // With the cached balance cleared, the balance equals the 25 coins just gained.
            Assert.Equal(("CashIn", 25, 25, "Chest", "Common"), (earned["action"].GetValue<string>(), earned["value"].GetValue<int>(),
                earned["balance"].GetValue<int>(), earned["entity"].GetValue<string>(), earned["currency_type"].GetValue<string>()));
            Assert.Equal(("Fight", "Win"), (Body("actions")["type"].GetValue<string>(), Body("actions")["action"].GetValue<string>()));
            Assert.Equal("Breaks", Body("time")["type"].GetValue<string>());
            Assert.Equal(Email, _server.State.Received("time")[0]["email"].GetValue<string>());
            Assert.Empty(Engine.Exceptions);
        }
        [Fact]
        public void OfflineTelemetryIsKeptInPrefsAndSentAfterRestart()
        {
            // Nothing answers at this address, so after three seconds both the coin request and
            // the death request are still pending.
            BuildLevel("http://127.0.0.1:9");
            var coins = Picker("Coin", "KoalaMoneyInventory", 40, ItemSourceType.Enemy);
            Engine.Step();
            Engine.Send(coins, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            _enemy.Kill();
            Engine.RunSeconds(3f);
            Assert.Equal(2, ApiManager.Instance.PendingRequestCount);
            // The queue is stored as one string with each body embedded as escaped JSON, hence the
            // backslashed quotes.
            Assert.Contains("\\\"balance\\\":40", PlayerPrefs.GetString("RequestQueueOffline_ana_at_example_dot_com"));

            // After the restart the level is rebuilt against the server; the queue loaded from
            // prefs is sent once, as the single transaction shows.
            Restart();
            BuildLevel(_server.BaseUrl);
            Assert.True(RunUntilReceived("actions", 1) && RunUntilReceived("transactions", 1));
            Engine.RunUntil(() => ApiManager.Instance.PendingRequestCount == 0, 300);
            Assert.Equal(("Enemy", 40), (Body("transactions")["entity"].GetValue<string>(), Body("transactions")["balance"].GetValue<int>()));
            Assert.Single(_server.State.Received("transactions"));
            Assert.Equal(0, ApiManager.Instance.PendingRequestCount);
        }

        [Fact]
        public void AQueueKeptForAUserIsSentWithThatUsersTokenWhenTheySignInAgain()
        {
            BuildLevel("http://127.0.0.1:9");
            _enemy.Kill();
            Engine.RunSeconds(3f);
            // Leaves one queued death action in prefs for the first account.
            Restart();

            // Another user's session is on the device when the first one signs in again.
            BuildLevel(_server.BaseUrl, OtherEmail);
            // Signs the first account in again while the other session is active. Setting
            // UserEmail before SaveBearerToken is expected to pick up that account's queue, and
            // the email recorded with the action confirms its token was used.
            var tokens = _server.State.SignIn(_server.State.FindAccount(Email));
            PlayerPrefs.SetString("UserEmail", Email);
            ApiManager.Instance.SaveBearerToken(tokens.IdToken, tokens.RefreshToken);
            Assert.True(RunUntilReceived("actions", 1));
            Assert.Equal(Email, _server.State.Received("actions")[0]["email"].GetValue<string>());
        }
    }
}
