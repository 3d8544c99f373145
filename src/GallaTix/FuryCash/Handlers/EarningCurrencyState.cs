/*
 * Holds process-wide state for which money type earnings currently go to, and tells listeners
 * through OnChanged when it switches. Entering or leaving a level context resets the currency to
 * Common and always raises the event. The public Set raises it only on a real change.
 * ShouldRedirectEarningsToOrc combines both values to decide for each item source.
 */
using System;
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    public static class EarningCurrencyState
    {
        public static MoneyType Current { get; private set; }
        public static bool HasActiveLevelContext { get; private set; }

        public static event Action<MoneyType> OnChanged;

        /// <summary>
        /// Runs before the first scene loads on each play start, so the values and subscribers left
        /// from an earlier run are cleared.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetForRuntimeLoad()
        {
            Current = MoneyType.Common;
            HasActiveLevelContext = false;
            OnChanged = null;
        }

        public static void ActivateLevelContext()
        {
            HasActiveLevelContext = true;
            Set(MoneyType.Common, forceNotify: true);
        }

        public static void DeactivateLevelContext()
        {
            HasActiveLevelContext = false;
            Set(MoneyType.Common, forceNotify: true);
        }

        public static void Set(MoneyType currency)
        {
            Set(currency, forceNotify: false);
        }

        private static void Set(MoneyType currency, bool forceNotify)
        {
            // Repeated sets are dropped: calling Set(Orc) twice raises OnChanged once, while the
            // level-context methods pass forceNotify to always notify.
            if (!forceNotify && Current == currency)
            {
                return;
            }

            Current = currency;
            OnChanged?.Invoke(currency);
        }

        public static bool ShouldRedirectEarningsToOrc(ItemSourceType source)
        {
            // Redirects only inside a level context with Orc selected, and never for Store,
            // Unknown or Reward sources.
            return HasActiveLevelContext
                   && Current == MoneyType.Orc
                   && source != ItemSourceType.Store
                   && source != ItemSourceType.Unknown
                   && source != ItemSourceType.Reward;
        }
    }
}
