/*
 * Holds serializable bloom parameters as one set for day and one for night, each with threshold,
 * intensity, scatter and tint. The Min and Range attributes limit inspector input only; the
 * constructors store whatever values they receive.
 */
using System;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    [Serializable]
    public struct BloomTargetSettings
    {
        [Min(0f)] public float Threshold;
        [Min(0f)] public float Intensity;
        [Range(0f, 1f)] public float Scatter;
        public Color Tint;

        public BloomTargetSettings(float threshold, float intensity, float scatter, Color tint)
        {
            Threshold = threshold;
            Intensity = intensity;
            Scatter = scatter;
            Tint = tint;
        }
    }

    [Serializable]
    public struct TimeOfDayBloomSettings
    {
        public BloomTargetSettings Day;
        public BloomTargetSettings Night;

        public TimeOfDayBloomSettings(BloomTargetSettings day, BloomTargetSettings night)
        {
            Day = day;
            Night = night;
        }
    }
}
