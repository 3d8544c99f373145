/*
 * Turns a chest into a one-time weighted gamble between coins, an inventory item and an enemy
 * spawn. Coins and items complete at once. The enemy outcome completes at the end of a coroutine
 * that plays audio, particles and a shake before spawning. Completion marks the chest used, posts
 * an action record, saves the inventory and the chest, and raises a chest event. A reward panel is
 * shown and then hidden when this chest's own timer, ticked in Update, ends.
 */
using System;
using System.Collections;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Gameplay
{
    public class TrickChest : Chest, IInteractor, IMinimapInsides, MMEventListener<TimeCounterEvent>
    {
        /// <summary>
        /// The name of the rolled value is also sent as the action in the completion record.
        /// </summary>
        private enum TrickChestOutcome
        {
            Coins,
            Item,
            Enemy
        }

        [Header("Coins")]
        [SerializeField] private InventoryItem coinReference;

        [Header("Trick Chest Outcome Weights")]
        [SerializeField, Min(0)] private int coinsWeight = 45;
        [SerializeField, Min(0)] private int itemWeight = 35;
        [SerializeField, Min(0)] private int enemyWeight = 20;

        /// <summary>
        /// Inclusive coin range; GiveCoins orders the two ends if they are swapped.
        /// </summary>
        [FormerlySerializedAs("minCoins")]
        [SerializeField] private int trickMinCoins = 10;
        [FormerlySerializedAs("maxCoins")]
        [SerializeField] private int trickMaxCoins = 40;

        [Header("Items")]
        [SerializeField] private TrickChestItemReward[] itemRewards;

        [Header("Enemies")]
        [SerializeField] private TrickChestEnemyReward[] enemyRewards;
        [SerializeField] private Transform[] enemySpawnPoints;
        [SerializeField] private Vector3 fallbackEnemySpawnOffset = new Vector3(1f, 0f, 0f);

        [Header("Enemy Spawn Sequence")]
        [SerializeField] private Transform shakeTarget;
        [SerializeField, Min(0f)] private float enemyShakeDuration = 0.25f;
        [SerializeField, Min(0f)] private float enemyShakeMagnitude = 0.04f;
        [SerializeField, Min(0f)] private float enemySpawnDelay = 0.1f;
        [SerializeField] private ParticleSystem enemySpawnParticlePrefab;
        [SerializeField] private AudioClip enemyPreSpawnAudioClip;

        [Header("Optional Reward UI")]
        [FormerlySerializedAs("obtainedCanvas")]
        [SerializeField] private GameObject trickObtainedCanvas;
        [FormerlySerializedAs("obtainedItem")]
        [SerializeField] private Image trickObtainedItem;
        [FormerlySerializedAs("quantityText")]
        [SerializeField] private Text trickQuantityText;
        [SerializeField, Min(0.1f)] private float obtainedCanvasDuration = 4f;
        [SerializeField] private Sprite enemyOutcomeSprite;

        [Header("Audio Effects")]
        [FormerlySerializedAs("audioSource")]
        [SerializeField] private AudioSource trickAudioSource;
        [SerializeField] private AudioClip openAudioClip;
        [SerializeField] private AudioClip enemyAudioClip;

        [Header("Debug")]
        [FormerlySerializedAs("isUsed")]
        [MMReadOnly]
        [SerializeField] private bool trickIsUsed;
        [NonSerialized] private TimerCounter _rewardTimerCounter;
        /// <summary>
        /// Starts as the main inventory found in Start and is replaced by the item reward's target
        /// inventory. PersistProgress saves whichever one it holds last.
        /// </summary>
        private Inventory _trickInventory;
        private bool _showingReward;
        /// <summary>
        /// True only during this chest's own UpdateTimer call. This lets OnMMEvent tell its own
        /// timer's end apart from TimerEnded events that arrive at other times.
        /// </summary>
        private bool _updatingRewardTimer;
        /// <summary>
        /// Non-null while the enemy sequence runs, so repeated interactions do not start a second
        /// one.
        /// </summary>
        private Coroutine _enemySpawnSequence;

        bool IInteractor.IsUsed => trickIsUsed;

        private void Awake()
        {
            _rewardTimerCounter = new TimerCounter();
        }

        private void Start()
        {
            _trickInventory = Inventory.FindInventory("KoalaMainInventory", "Player1");
            if (trickObtainedCanvas != null) trickObtainedCanvas.SetActive(false);
        }

        private void Update()
        {
            _updatingRewardTimer = true;
            if (_showingReward)
                _rewardTimerCounter.UpdateTimer();
            _updatingRewardTimer = false;
        }

        /// <summary>
        /// Ignored once the chest is used. If TryGiveItem fails, it returns before completion,
        /// leaving the chest unused so it can be tried again. The enemy outcome hands completion to
        /// the coroutine.
        /// </summary>
        public void Interact()
        {
            if (trickIsUsed) return;

            var outcome = RollOutcome();
            switch (outcome)
            {
                case TrickChestOutcome.Coins:
                    GiveCoins();
                    break;

                case TrickChestOutcome.Item:
                    if (!TryGiveItem())
                        return;
                    break;

                case TrickChestOutcome.Enemy:
                    if (_enemySpawnSequence == null)
                        _enemySpawnSequence = StartCoroutine(EnemySpawnSequence(outcome));
                    return;
            }

            CompleteInteraction(outcome);
        }

        void IInteractor.Interact() => Interact();

        public void Restart()
        {
            trickIsUsed = false;
            base.Restart();
        }

        void IInteractor.Restart() => Restart();

        /// <summary>
        /// With weights 45, 35 and 20 the total is 100: a roll of 0 to 44 gives coins, 45 to 79 an
        /// item and 80 to 99 an enemy. When every weight is zero, the result falls back to coins.
        /// </summary>
        private TrickChestOutcome RollOutcome()
        {
            var positiveCoinsWeight = coinsWeight > 0 ? coinsWeight : 0;
            var positiveItemWeight = HasValidItemReward() ? Mathf.Max(0, itemWeight) : 0;
            var positiveEnemyWeight = HasValidEnemyReward() ? Mathf.Max(0, enemyWeight) : 0;
            var totalWeight = positiveCoinsWeight + positiveItemWeight + positiveEnemyWeight;

            if (totalWeight <= 0)
                return TrickChestOutcome.Coins;

            var roll = UnityEngine.Random.Range(0, totalWeight);
            if (roll < positiveCoinsWeight) return TrickChestOutcome.Coins;

            roll -= positiveCoinsWeight;
            if (roll < positiveItemWeight) return TrickChestOutcome.Item;

            return TrickChestOutcome.Enemy;
        }

        private void GiveCoins()
        {
            var low = Mathf.Min(trickMinCoins, trickMaxCoins);
            var high = Mathf.Max(trickMinCoins, trickMaxCoins);
            // Integer Random.Range excludes its upper bound, hence high + 1. With 10 and 40, the
            // player gets 10 to 40 coins inclusive.
            var coins = UnityEngine.Random.Range(low, high + 1);

            MoneyHandler.AddMoneyToPlayer(coins, ItemSourceType.Chest);
            ShowReward(coinReference != null ? coinReference.Icon : null, coins);
        }

        /// <summary>
        /// Returns false only when the target inventory is missing or full. If no reward is rolled,
        /// it returns true and the chest completes without giving anything.
        /// </summary>
        private bool TryGiveItem()
        {
            var reward = RollItemReward();
            if (reward == null || reward.item == null)
                return true;

            // Looks up the inventory named by the item itself, for the first player in the level.
            var playerId = LevelManager.Instance.Players[0].PlayerID;
            var targetInventoryName = reward.item.TargetInventoryName;
            _trickInventory = Inventory.FindInventory(targetInventoryName, playerId);

            if (_trickInventory == null)
            {
                Debug.LogWarning($"TrickChest '{name}' could not find inventory '{targetInventoryName}' for player '{playerId}'.");
                return false;
            }

            if (_trickInventory.IsFull)
            {
                ChestEvent.Trigger(this, ChestActionType.InventoryFilled);
                return false;
            }

            // Quantities below 1 are raised to 1.
            var quantity = Mathf.Max(1, reward.quantity);
            MMInventoryEvent.Trigger(
                MMInventoryEventType.Pick,
                null,
                _trickInventory.name,
                reward.item,
                quantity,
                0,
                playerId,
                ItemSourceType.Chest);
            ShowReward(reward.item.Icon, quantity);
            return true;
        }

        /// <summary>
        /// Marks the chest used at the start, so Interact returns early during the waits before the
        /// spawn and completion.
        /// </summary>
        private IEnumerator EnemySpawnSequence(TrickChestOutcome outcome)
        {
            trickIsUsed = true;

            if (trickAudioSource != null && enemyPreSpawnAudioClip != null)
                trickAudioSource.PlayOneShot(enemyPreSpawnAudioClip);

            PlayEnemySpawnParticles();

            yield return ShakeBeforeEnemySpawn();

            if (enemySpawnDelay > 0f)
                yield return new WaitForSeconds(enemySpawnDelay);

            SpawnEnemy();
            CompleteInteraction(outcome);
            _enemySpawnSequence = null;
        }

        private IEnumerator ShakeBeforeEnemySpawn()
        {
            // Uses the chest's own transform when no target is set. A zero duration or magnitude
            // skips the shake.
            var target = shakeTarget != null ? shakeTarget : transform;
            if (enemyShakeDuration <= 0f || enemyShakeMagnitude <= 0f)
                yield break;

            var originalLocalPosition = target.localPosition;
            var elapsed = 0f;

            while (elapsed < enemyShakeDuration)
            {
                // The damper falls linearly from 1 to 0. With 0.25 s and 0.04, the offset at 0.125
                // s is at most 0.02 in local X and Y.
                var damper = 1f - (elapsed / enemyShakeDuration);
                var offset = UnityEngine.Random.insideUnitCircle * enemyShakeMagnitude * damper;
                target.localPosition = originalLocalPosition + new Vector3(offset.x, offset.y, 0f);

                elapsed += Time.deltaTime;
                yield return null;
            }

            // Restores the starting position so the offsets leave no drift.
            target.localPosition = originalLocalPosition;
        }

        private void PlayEnemySpawnParticles()
        {
            if (enemySpawnParticlePrefab == null) return;

            // Makes its own GetEnemySpawnPosition call, so with several spawn points the particles
            // can appear somewhere other than the enemy.
            var particleInstance = Instantiate(enemySpawnParticlePrefab, GetEnemySpawnPosition(), Quaternion.identity);
            particleInstance.Play();

            var main = particleInstance.main;
            // Destroyed after its duration plus the longest start lifetime, with a floor of one
            // second: 0.5 and 0.3 give 1 s.
            var lifetime = Mathf.Max(main.duration + main.startLifetime.constantMax, 1f);
            Destroy(particleInstance.gameObject, lifetime);
        }

        private void SpawnEnemy()
        {
            var reward = RollEnemyReward();
            if (reward == null || reward.enemyPrefab == null)
                return;

            var spawnPosition = GetEnemySpawnPosition();
            Instantiate(reward.enemyPrefab, spawnPosition, Quaternion.identity);
            ShowReward(enemyOutcomeSprite, 1);

            if (trickAudioSource != null && enemyAudioClip != null)
                trickAudioSource.PlayOneShot(enemyAudioClip);
        }

        /// <summary>
        /// Cumulative weighted pick that skips null entries, entries without an item and
        /// non-positive weights in both passes. With weights 3, 0 and 5 the total is 8; rolls 0 to
        /// 2 pick the first entry and 3 to 7 the third.
        /// </summary>
        private TrickChestItemReward RollItemReward()
        {
            if (itemRewards == null) return null;

            var totalWeight = 0;
            foreach (var r in itemRewards)
            {
                if (r != null && r.item != null && r.weight > 0) totalWeight += r.weight;
            }

            if (totalWeight <= 0) return null;

            var roll = UnityEngine.Random.Range(0, totalWeight);
            foreach (var r in itemRewards)
            {
                if (r == null || r.item == null || r.weight <= 0) continue;
                if (roll < r.weight) return r;
                roll -= r.weight;
            }

            return null;
        }

        /// <summary>
        /// The same weighted pick as RollItemReward, over entries that have a prefab.
        /// </summary>
        private TrickChestEnemyReward RollEnemyReward()
        {
            if (enemyRewards == null) return null;

            var totalWeight = 0;
            foreach (var r in enemyRewards)
            {
                if (r != null && r.enemyPrefab != null && r.weight > 0) totalWeight += r.weight;
            }

            if (totalWeight <= 0) return null;

            var roll = UnityEngine.Random.Range(0, totalWeight);
            foreach (var r in enemyRewards)
            {
                if (r == null || r.enemyPrefab == null || r.weight <= 0) continue;
                if (roll < r.weight) return r;
                roll -= r.weight;
            }

            return null;
        }

        /// <summary>
        /// Picks a random spawn point. An empty list or an empty slot falls back to the chest
        /// position plus the offset.
        /// </summary>
        private Vector3 GetEnemySpawnPosition()
        {
            if (enemySpawnPoints != null && enemySpawnPoints.Length > 0)
            {
                var spawn = enemySpawnPoints[UnityEngine.Random.Range(0, enemySpawnPoints.Length)];
                if (spawn != null) return spawn.position;
            }

            return transform.position + fallbackEnemySpawnOffset;
        }

        /// <summary>
        /// Uses the same validity checks as the roll methods, so RollOutcome gives an outcome
        /// weight only when a pick can succeed.
        /// </summary>
        private bool HasValidItemReward()
        {
            if (itemRewards == null) return false;

            foreach (var r in itemRewards)
            {
                if (r != null && r.item != null && r.weight > 0) return true;
            }

            return false;
        }

        private bool HasValidEnemyReward()
        {
            if (enemyRewards == null) return false;

            foreach (var r in enemyRewards)
            {
                if (r != null && r.enemyPrefab != null && r.weight > 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Shared completion for every outcome. When an ApiManager exists, it posts the outcome
        /// name, scene and save id and ignores the response. It saves before raising OpenSave.
        /// </summary>
        private void CompleteInteraction(TrickChestOutcome outcome)
        {
            trickIsUsed = true;
            SetOpened();
            var actionData = JsonUtility.ToJson(new ActionData
            {
                type = "TrickChest",
                action = outcome.ToString(),
                scene = SceneManager.GetActiveScene().name,
                save_id =  GameDataSaveLoaderController.SaveId
            });
            
            if (ApiManager.Instance != null)
            {
                ApiManager.Instance.PostRequest("actions", actionData, response => { }, true);
            }

            
            if (trickAudioSource != null && openAudioClip != null)
                trickAudioSource.PlayOneShot(openAudioClip);

            PersistProgress();
            ChestEvent.Trigger(this, ChestActionType.OpenSave);
        }

        /// <summary>
        /// Saves the last inventory used and, if the persistence manager is the extended type, this
        /// chest.
        /// </summary>
        private void PersistProgress()
        {
            if (_trickInventory != null) _trickInventory.SaveInventory();

            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null) persistenceManager.SavePersistentObject(this);
        }

        /// <summary>
        /// A null icon disables the image, and a quantity of 1 or less clears the text. The panel
        /// stays for obtainedCanvasDuration seconds, counted by the timer.
        /// </summary>
        private void ShowReward(Sprite icon, int quantity)
        {
            if (trickObtainedCanvas == null) return;

            trickObtainedCanvas.SetActive(true);

            if (trickObtainedItem != null)
            {
                trickObtainedItem.sprite = icon;
                trickObtainedItem.enabled = icon != null;
            }

            if (trickQuantityText != null)
                trickQuantityText.text = quantity > 1 ? quantity.ToString() : string.Empty;

            EventRegister.MMEventStartListening<TimeCounterEvent>(this);
            _rewardTimerCounter.StartCounting(obtainedCanvasDuration);
            _showingReward = true;
        }

        /// <summary>
        /// Stops listening, so TimerEnded events no longer reach this chest until the next reward.
        /// </summary>
        private void HideReward()
        {
            _showingReward = false;
            EventRegister.MMEventStopListening<TimeCounterEvent>(this);

            if (trickObtainedCanvas != null && trickObtainedCanvas.activeInHierarchy)
                trickObtainedCanvas.SetActive(false);
        }

        public override string OnSave()
        {
            var chestData = new TrickChestData { isUsedSaved = trickIsUsed };
            return JsonUtility.ToJson(chestData);
        }

        /// <summary>
        /// Null data leaves the current state unchanged. A loaded used flag restores the opened
        /// look.
        /// </summary>
        public override void OnLoad(string data)
        {
            if (data == null) return;

            var chestData = JsonUtility.FromJson<TrickChestData>(data);
            trickIsUsed = chestData.isUsedSaved;
            if (trickIsUsed) SetOpened();
        }

        /// <summary>
        /// Hides the panel only when the timer ended inside this chest's Update.
        /// </summary>
        public override void OnMMEvent(TimeCounterEvent eventType)
        {
            if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingRewardTimer)
                HideReward();
        }
    }
}
