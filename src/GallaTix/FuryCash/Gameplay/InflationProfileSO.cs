/*
 * Turns a base price into a price for a given day. A multiplier is read from an editable
 * day-to-factor curve, optionally capped and kept at zero or above, applied to the base price and
 * rounded into a gold price. For the Orc currency, that gold price is divided by one factor,
 * rounded again and scaled by another. The static calculator holds the shared rounding helper and
 * a straight-line formula that takes every setting as an argument.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [CreateAssetMenu(fileName = "Level3InflationProfile", menuName = "Cash RPG/Level 3/Inflation Profile")]
    public class InflationProfileSO : ScriptableObject
    {
        /// <summary>
        /// Maps day to price factor; the default runs from 1 on day 0 to 2 on day 4, so day 2 gives
        /// 1.5.
        /// </summary>
        [SerializeField] private AnimationCurve priceMultiplierCurve = AnimationCurve.Linear(0f, 1f, 4f, 2f);
        /// <summary>
        /// Zero leaves the curve uncapped, since the cap only applies when this is positive.
        /// </summary>
        [SerializeField, Min(0f)] private float maxMultiplier;
        [SerializeField] private InflationRoundingMode priceRoundingMode;

        [Header("Orc Conversion")]
        [SerializeField, Min(1)] private int orcItemPrizeMultiplier = 2;
        [SerializeField, Min(1)] private int itemScalizationMultiplier = 100;
        [SerializeField] private InflationRoundingMode orcConversionRoundingMode = InflationRoundingMode.Ceil;

        public int GetPrice(int basePrice, int currentDay, MoneyType currency, bool applyInflation)
        {
            int currentPrice = Mathf.Max(0, basePrice);
            float multiplier = GetMultiplier(currentDay, applyInflation);
            // Example: base 10 on day 2 with the default curve gives 10 * 1.5 = 15 before any Orc
            // conversion.
            int goldPrice = Level3InflationPriceCalculator.ApplyRounding(currentPrice * multiplier, priceRoundingMode);

            if (currency != MoneyType.Orc)
            {
                return goldPrice;
            }

            return ConvertToOrc(goldPrice);
        }

        public float GetExchangeRate(int currentDay, MoneyType currency, bool applyInflation)
        {
            if (currency != MoneyType.Orc)
            {
                return 1f;
            }

            // Uses the same factors as ConvertToOrc but without rounding: a 1.5 multiplier with
            // the defaults 2 and 100 gives 1.5 / 2 * 100 = 75.
            return GetMultiplier(currentDay, applyInflation) / Mathf.Max(1, orcItemPrizeMultiplier) * Mathf.Max(1, itemScalizationMultiplier);
        }

        public float GetMultiplier(int currentDay, bool applyInflation)
        {
            if (!applyInflation)
            {
                return 1f;
            }

            return EvaluateMultiplier(currentDay);
        }

        private float EvaluateMultiplier(int currentDay)
        {
            // Negative days are read as day 0, and a missing curve means no inflation.
            float multiplier = priceMultiplierCurve != null ? priceMultiplierCurve.Evaluate(Mathf.Max(0, currentDay)) : 1f;

            if (maxMultiplier > 0f)
            {
                multiplier = Mathf.Min(multiplier, maxMultiplier);
            }

            return Mathf.Max(0f, multiplier);
        }

        private int ConvertToOrc(int price)
        {
            // With the defaults, a gold price of 15 becomes ceil(15 / 2) = 8, then 8 * 100 = 800.
            return Level3InflationPriceCalculator.ApplyRounding(
                (float)price / Mathf.Max(1, orcItemPrizeMultiplier),
                orcConversionRoundingMode) * Mathf.Max(1, itemScalizationMultiplier);
        }
    }

    public static class Level3InflationPriceCalculator
    {
        public static int GetLegacyPrice(
            int basePrice,
            int currentDay,
            MoneyType currency,
            bool applyInflation,
            float dailyMultiplier,
            int orcItemPrizeMultiplier = 1,
            int itemScalizationMultiplier = 1,
            InflationRoundingMode priceRoundingMode = InflationRoundingMode.Floor,
            InflationRoundingMode orcConversionRoundingMode = InflationRoundingMode.Ceil)
        {
            int currentPrice = Mathf.Max(0, basePrice);
            // Straight-line growth: a rate of 0.5 on day 3 gives 1 + 3 * 0.5 = 2.5, so base 100
            // becomes 250; negative days and rates count as zero.
            float multiplier = applyInflation
                ? 1f + Mathf.Max(0, currentDay) * Mathf.Max(0f, dailyMultiplier)
                : 1f;

            int goldPrice = ApplyRounding(currentPrice * multiplier, priceRoundingMode);
            if (currency != MoneyType.Orc)
            {
                return goldPrice;
            }

            return ApplyRounding(
                (float)goldPrice / Mathf.Max(1, orcItemPrizeMultiplier),
                orcConversionRoundingMode) * Mathf.Max(1, itemScalizationMultiplier);
        }

        /// <summary>
        /// Round goes through Mathf.RoundToInt, which sends exact halves to the even integer, so
        /// 2.5 gives 2; any unlisted mode falls through to Floor.
        /// </summary>
        public static int ApplyRounding(float value, InflationRoundingMode roundingMode)
        {
            switch (roundingMode)
            {
                case InflationRoundingMode.Round:
                    return Mathf.RoundToInt(value);
                case InflationRoundingMode.Ceil:
                    return Mathf.CeilToInt(value);
                case InflationRoundingMode.Floor:
                default:
                    return Mathf.FloorToInt(value);
            }
        }
    }
}
