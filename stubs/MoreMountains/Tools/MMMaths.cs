// Stand-in for MoreMountains.Tools.MMMaths (MoreMountains Tools): small maths helpers.
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMMaths
    {
        /// <summary>Maps x from the range [a, b] to the range [c, d] (not clamped).</summary>
        public static float Remap(float x, float a, float b, float c, float d)
        {
            if (Mathf.Approximately(a, b))
            {
                return c;
            }
            return c + (x - a) * (d - c) / (b - a);
        }

        /// <summary>Rounds the value to the given number of decimals (halves away from zero).</summary>
        public static float RoundToDecimal(float value, int numberOfDecimals)
        {
            if (numberOfDecimals <= 0)
            {
                return (float)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
            }
            return (float)System.Math.Round(value, numberOfDecimals, System.MidpointRounding.AwayFromZero);
        }
    }
}
