/*
 * Keeps the scene's active currency context in a static Instance and tracks which objects, such as
 * areas and room bindings, currently contribute a currency. The earning currency is Orc while any
 * tracked source is Orc, and Common otherwise. Every change goes to EarningCurrencyState. Enabling
 * or disabling the controller clears all sources and resets to Common, between
 * ActivateLevelContext and DeactivateLevelContext.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.Serialization;

namespace GallaTix.FuryCash.Gameplay.Level3
{
    /// <summary>
    /// Scene-scoped facade that keeps bounded Orc contexts separate from the Common wallet.
    /// </summary>
    [DisallowMultipleComponent]
    public class LevelCurrencyContextController : MonoBehaviour
    {
        [Header("Default wallet conversion")]
        [SerializeField]
        [FormerlySerializedAs("convertCommonWalletOnOrcEntry")]
        private bool convertCommonWalletOnOrcEntryByDefault = true;

        /// <summary>
        /// Keyed by source object, so each source counts once and re-entering only overwrites its
        /// currency.
        /// </summary>
        private readonly Dictionary<UnityEngine.Object, MoneyType> _activeCurrencySources = new();

        public static LevelCurrencyContextController Instance { get; private set; }
        public MoneyType CurrentEarningCurrency { get; private set; }
        public static bool HasActiveInstance => Instance != null && Instance.isActiveAndEnabled;

        private void OnEnable()
        {
            // The most recently enabled controller becomes Instance.
            Instance = this;
            _activeCurrencySources.Clear();
            EarningCurrencyState.ActivateLevelContext();
            SetCurrency(MoneyType.Common);
        }

        private void OnDisable()
        {
            _activeCurrencySources.Clear();
            SetCurrency(MoneyType.Common);
            EarningCurrencyState.DeactivateLevelContext();
            // Instance is cleared only if it still points to this controller, so another enabled
            // controller keeps its place.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void EnterArea(CurrencyAreaVolume area)
        {
            if (area == null)
            {
                return;
            }

            // Areas use this controller's default flag, while room bindings pass their own.
            EnterCurrencySource(area, area.Currency, convertCommonWalletOnOrcEntryByDefault);
        }

        public void ExitArea(CurrencyAreaVolume area)
        {
            if (area == null)
            {
                return;
            }

            ExitCurrencySource(area);
        }

        public void EnterCurrencySource(Object source, MoneyType currency, bool convertCommonWalletOnOrcEntry)
        {
            if (source == null)
            {
                return;
            }

            var sourceWasMissing = !_activeCurrencySources.ContainsKey(source);
            _activeCurrencySources[source] = currency;
            RecalculateCurrency();

            // The prompt appears only on a source's first entry. A room binding that enters twice
            // without exiting prompts once.
            if (sourceWasMissing && currency == MoneyType.Orc && convertCommonWalletOnOrcEntry)
            {
                Level3CurrencyConversionPromptController.Instance?.PromptForCurrentWallet();
            }
        }

        public void ExitCurrencySource(Object source)
        {
            if (source == null)
            {
                return;
            }

            // Removing an unknown source changes nothing, but the currency is still recalculated.
            _activeCurrencySources.Remove(source);
            RecalculateCurrency();
        }

        private void RecalculateCurrency()
        {
            // With sources {A: Common, B: Orc} the result is Orc. After B is removed, or with no
            // sources at all, it is Common.
            foreach (var currency in _activeCurrencySources.Values)
            {
                if (currency == MoneyType.Orc)
                {
                    SetCurrency(MoneyType.Orc);
                    return;
                }
            }

            SetCurrency(MoneyType.Common);
        }

        private void SetCurrency(MoneyType currency)
        {
            CurrentEarningCurrency = currency;
            EarningCurrencyState.Set(currency);
        }
    }
}
