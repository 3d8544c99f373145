using MoreMountains.Tools;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Holds the currently active Level 3 inflation profile and listens to the shared
    /// MoreMountains day/night events, so game systems can ask one singleton for
    /// currency-aware prices and exchange rates without talking to the clock directly.
    /// </summary>
    public class Level3InflationController : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        [SerializeField] private InflationProfileSO inflationProfile;

        /// <summary>
        /// Stays 0 until the first Night event (a new day) arrives.
        /// </summary>
        private int _currentDay;

        public static Level3InflationController Instance { get; private set; }

        public int CurrentDay => _currentDay;

        public InflationProfileSO InflationProfile => inflationProfile;

        private void Awake()
        {
            // The first controller keeps the slot, and any later duplicate removes its whole
            // GameObject.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void OnEnable()
        {
            EventRegister.MMEventStartListening<TimeOfDayEvent>(this);
        }

        /// <summary>
        /// While disabled, day changes are missed and the current day stays frozen.
        /// </summary>
        private void OnDisable()
        {
            EventRegister.MMEventStopListening<TimeOfDayEvent>(this);
        }

        private void OnDestroy()
        {
            // Only the owning instance clears the slot, so destroying a duplicate never unsets the
            // live one.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Price for the current day. Without a profile the base price is returned, never below zero.
        /// </summary>
        public int GetPrice(int basePrice, MoneyType currency, bool applyInflation = true)
        {
            if (inflationProfile == null)
            {
                // A negative base price is clamped, e.g. -5 becomes 0.
                return Mathf.Max(0, basePrice);
            }

            return inflationProfile.GetPrice(basePrice, _currentDay, currency, applyInflation);
        }

        /// <summary>
        /// Exchange rate for the current day. Without a profile the rate is 1.
        /// </summary>
        public float GetExchangeRate(MoneyType currency, bool applyInflation = true)
        {
            if (inflationProfile == null)
            {
                return 1f;
            }

            return inflationProfile.GetExchangeRate(_currentDay, currency, applyInflation);
        }

        /// <summary>
        /// Safe lookup helper for any system that may run before or without the controller.
        /// </summary>
        public static bool TryGetPrice(
            int basePrice,
            MoneyType currency,
            bool applyInflation,
            InflationProfileSO profileOverride,
            int currentDayFallback,
            out int price)
        {
            // An override profile wins over the instance's profile. An instance with no profile
            // assigned fails the same way as having no instance.
            var profile = profileOverride != null ? profileOverride : Instance != null ? Instance.inflationProfile : null;

            if (profile == null)
            {
                price = 0;
                return false;
            }

            // With an override the caller's day is always used, even when an instance exists; the
            // instance's day is used only when no override is given.
            var day = profileOverride != null
                ? currentDayFallback
                : Instance != null
                    ? Instance._currentDay
                    : currentDayFallback;

            price = profile.GetPrice(basePrice, day, currency, applyInflation);
            return true;
        }

        public static bool TryGetExchangeRate(
            MoneyType currency,
            bool applyInflation,
            InflationProfileSO profileOverride,
            int currentDayFallback,
            out float exchangeRate)
        {
            var profile = profileOverride != null ? profileOverride : Instance != null ? Instance.inflationProfile : null;

            if (profile == null)
            {
                // A failed lookup still leaves a neutral rate of 1, while TryGetPrice leaves 0, so
                // callers must check the return value.
                exchangeRate = 1f;
                return false;
            }

            var day = profileOverride != null
                ? currentDayFallback
                : Instance != null
                    ? Instance._currentDay
                    : currentDayFallback;

            exchangeRate = profile.GetExchangeRate(day, currency, applyInflation);
            return true;
        }

        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            if (eventType.EventType != TimeOfDay.Night)
            {
                return;
            }

            _currentDay = eventType.CurrentDay;
        }
    }
}
