/*
 * Offers the player, in a Level 3 scene where Orc is the current earning currency, a prompt to
 * convert their common coins into Orc at the current exchange rate. One instance is kept through
 * the static Instance. Callers set the day with SetCurrentDay, which feeds the rate lookup, then
 * call PromptAfterInvestmentIncome or PromptForCurrentWallet. The prompt appears on an NPC
 * decision panel. That panel comes from the serialized field, the panel's own Instance, or a scene
 * lookup by name. Its confirm, decline and completion callbacks clear _promptOpen, the flag that
 * stops a second prompt opening over the first.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.Gameplay.Level3
{
    public class Level3CurrencyConversionPromptController : MonoBehaviour
    {
        /// <summary>
        /// GameObject name searched by ResolveDecisionPanel as its last fallback.
        /// </summary>
        private const string DecisionPanelObjectName = "DecisionPanel-NPC";

        [Header("Scene Guard")]
        [SerializeField] private bool restrictToLevel3Scene = true;
        /// <summary>
        /// Tested as a substring of the active scene name, so any scene name containing it passes;
        /// an empty token blocks prompting while the restriction is on.
        /// </summary>
        [SerializeField] private string level3SceneNameToken = "Level3";

        [Header("Exchange Rate")]
        [SerializeField] private bool applyInflation = true;
        [SerializeField] private InflationProfileSO inflationProfile;

        [Header("Prompt")]
        [SerializeField] private NPCOfferDecisionPanel decisionPanel;
        [SerializeField] private string title = "Convertir dinero?";
        [SerializeField] private string conversionLineFormat = "{0} oro comun = {1} Orc";
        [SerializeField] private string successMessage = "Convertiste tu dinero a Orc.";
        [SerializeField] private string successItemName = "Orc";
        [SerializeField, Min(0f)] private float successCompleteDelay = 0.75f;

        /// <summary>
        /// Day handed to the inflation rate lookup; it stays 0 until SetCurrentDay is called.
        /// </summary>
        private int _currentDay;
        /// <summary>
        /// Set just before the panel is shown and cleared by decline, completion or a failed
        /// confirm.
        /// </summary>
        private bool _promptOpen = false;

        public static Level3CurrencyConversionPromptController Instance { get; private set; }

        private void Awake()
        {
            // The first instance wins; any later duplicate destroys its whole GameObject before
            // registering.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so a destroyed duplicate leaves the
            // live one in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void SetCurrentDay(int currentDay)
        {
            _currentDay = currentDay;
        }

        public void PromptAfterInvestmentIncome(int commonIncome)
        {
            // Zero or negative income never opens a prompt.
            if (commonIncome <= 0)
            {
                return;
            }

            PromptForCurrentWallet();
        }

        public void PromptForCurrentWallet()
        {
            if (_promptOpen || !CanPrompt())
            {
                return;
            }

            MoneyHandler moneyHandler = MoneyHandler.instance;

            if (moneyHandler == null || moneyHandler.CoinsQuantity <= 0)
            {
                return;
            }

            NPCOfferDecisionPanel panel = ResolveDecisionPanel();

            if (panel == null)
            {
                return;
            }

            float exchangeRate = GetExchangeRate();
            int sourceAmount = moneyHandler.CoinsQuantity;
            // Rounds down, e.g. 7 coins at rate 0.5 gives 3.5, shown as 3 Orc; a product below 1
            // gives 0 and no prompt.
            int orcAmount = Mathf.FloorToInt(sourceAmount * exchangeRate);

            if (orcAmount <= 0)
            {
                return;
            }

            _promptOpen = true;

            // The icon is null when the money handler has no Orc coin reference; the second text
            // argument is left empty.
            panel.Show(
                title,
                string.Empty,
                moneyHandler.OrcCoinReference != null ? moneyHandler.OrcCoinReference.Icon : null,
                string.Format(conversionLineFormat, sourceAmount, orcAmount),
                ConfirmConversion,
                DeclineConversion,
                successMessage,
                successItemName,
                successCompleteDelay,
                CompletePrompt);
        }

        /// <summary>
        /// Returns true to the panel on success; each false path clears _promptOpen itself before
        /// returning.
        /// </summary>
        private bool ConfirmConversion()
        {
            MoneyHandler moneyHandler = MoneyHandler.instance;

            if (moneyHandler == null)
            {
                _promptOpen = false;
                return false;
            }

            // The rate is looked up again here instead of reusing the shown one, so the converted
            // amount can differ from the prompt line if the day changed in between.
            int convertedAmount = moneyHandler.ConvertWalletCommonToOrc(GetExchangeRate(), ItemSourceType.InGame);

            if (convertedAmount <= 0)
            {
                _promptOpen = false;
                return false;
            }

            return true;
        }

        private void DeclineConversion()
        {
            _promptOpen = false;
        }

        private void CompletePrompt()
        {
            _promptOpen = false;
        }

        private float GetExchangeRate()
        {
            if (Level3InflationController.TryGetExchangeRate(MoneyType.Orc, applyInflation, inflationProfile, _currentDay, out float exchangeRate))
            {
                return exchangeRate;
            }

            // Falls back to 1:1 when the lookup fails, e.g. 10 coins become 10 Orc.
            return 1f;
        }

        private bool CanPrompt()
        {
            // Scene, active level context and Orc as the current earning currency must all hold.
            return IsLevel3Scene()
                && EarningCurrencyState.HasActiveLevelContext
                && EarningCurrencyState.Current == MoneyType.Orc;
        }

        private bool IsLevel3Scene()
        {
            if (!restrictToLevel3Scene)
            {
                return true;
            }

            string sceneName = SceneManager.GetActiveScene().name;

            return !string.IsNullOrEmpty(sceneName)
                && !string.IsNullOrEmpty(level3SceneNameToken)
                && sceneName.Contains(level3SceneNameToken);
        }

        private NPCOfferDecisionPanel ResolveDecisionPanel()
        {
            // Caches whatever the later lookups find, so the search runs only until a panel is
            // found.
            if (decisionPanel != null)
            {
                return decisionPanel;
            }

            if (NPCOfferDecisionPanel.Instance != null)
            {
                decisionPanel = NPCOfferDecisionPanel.Instance;
                return decisionPanel;
            }

            GameObject panelObject = GameObject.Find(DecisionPanelObjectName);

            if (panelObject != null && panelObject.TryGetComponent(out NPCOfferDecisionPanel resolvedPanel))
            {
                decisionPanel = resolvedPanel;
            }

            // Null when nothing was found; PromptForCurrentWallet then shows no prompt.
            return decisionPanel;
        }
    }
}
