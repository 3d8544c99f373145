/*
 * Groups quality presets for a menu and chooses a starting preset. There are two index spaces.
 * GetPreset and IndexOf use the raw position in the presets array. GetAvailablePreset,
 * GetAvailablePresetCount and AvailableIndexOf use the position among entries that are non-null
 * and available on the current platform. FindByKey searches the raw array without checking
 * availability.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Performance
{
    [CreateAssetMenu(fileName = "Fury Quality Preset Set", menuName = "Fury Cash/Performance/Quality Preset Set")]
    public sealed class FuryQualityPresetSet : ScriptableObject
    {
        [Header("Fallback")]
        [SerializeField] private FuryQualityPreset defaultPreset;

        [Header("Platform Defaults")]
        [SerializeField] private FuryQualityPreset androidDefaultPreset;
        [SerializeField] private FuryQualityPreset webGLDefaultPreset;
        [SerializeField] private FuryQualityPreset standaloneDefaultPreset;
        [SerializeField] private FuryQualityPreset iOSDefaultPreset;

        [Header("Menu Presets")]
        [SerializeField] private FuryQualityPreset[] presets;

        public FuryQualityPreset DefaultPreset => defaultPreset;
        /// <summary>
        /// Counts array slots, including null and unavailable entries.
        /// </summary>
        public int Count => presets == null ? 0 : presets.Length;

        /// <summary>
        /// Tries standaloneDefaultPreset, then defaultPreset, then the first array slot. Returns
        /// the first that is non-null and available, or null when none is.
        /// </summary>
        public FuryQualityPreset GetDefaultPresetForCurrentPlatform()
        {
            FuryQualityPreset platformDefault = GetFirstAvailablePreset(
                standaloneDefaultPreset,
                defaultPreset,
                GetPreset(0));

            return platformDefault;
        }

        public FuryQualityPreset GetPreset(int index)
        {
            if (presets == null || index < 0 || index >= presets.Length)
            {
                return null;
            }

            return presets[index];
        }

        /// <summary>
        /// Example: for presets [A, null, B unavailable, C], available index 0 is A and 1 is C. So
        /// GetAvailablePreset(1) returns C while GetPreset(1) returns null. A negative index, or
        /// one of 2 or more, returns null.
        /// </summary>
        public FuryQualityPreset GetAvailablePreset(int availableIndex)
        {
            int currentAvailableIndex = 0;

            for (int index = 0; index < Count; index++)
            {
                FuryQualityPreset preset = GetPreset(index);
                if (preset == null || !preset.IsAvailableForCurrentPlatform())
                {
                    continue;
                }

                if (currentAvailableIndex == availableIndex)
                {
                    return preset;
                }

                currentAvailableIndex++;
            }

            return null;
        }

        public int GetAvailablePresetCount()
        {
            int count = 0;

            for (int index = 0; index < Count; index++)
            {
                FuryQualityPreset preset = GetPreset(index);
                if (preset != null && preset.IsAvailableForCurrentPlatform())
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Mirrors GetAvailablePreset: with the example above, AvailableIndexOf(C) is 1 while
        /// IndexOf(C) is 3. A preset that is unavailable or absent from the array gives -1.
        /// </summary>
        public int AvailableIndexOf(FuryQualityPreset preset)
        {
            if (preset == null)
            {
                return -1;
            }

            int availableIndex = 0;

            for (int index = 0; index < Count; index++)
            {
                FuryQualityPreset currentPreset = GetPreset(index);
                if (currentPreset == null || !currentPreset.IsAvailableForCurrentPlatform())
                {
                    continue;
                }

                if (currentPreset == preset)
                {
                    return availableIndex;
                }

                availableIndex++;
            }

            return -1;
        }

        public int IndexOf(FuryQualityPreset preset)
        {
            if (preset == null || presets == null)
            {
                return -1;
            }

            for (int index = 0; index < presets.Length; index++)
            {
                if (presets[index] == preset)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Compares PresetKey, which falls back to the asset name, exactly and returns the first
        /// match. A duplicated key therefore resolves to the earlier entry.
        /// </summary>
        public FuryQualityPreset FindByKey(string presetKey)
        {
            if (string.IsNullOrEmpty(presetKey) || presets == null)
            {
                return null;
            }

            for (int index = 0; index < presets.Length; index++)
            {
                FuryQualityPreset preset = presets[index];
                if (preset != null && preset.PresetKey == presetKey)
                {
                    return preset;
                }
            }

            return null;
        }

        /// <summary>
        /// The params array lets callers list candidates in priority order; null candidates are
        /// skipped rather than ending the search.
        /// </summary>
        private static FuryQualityPreset GetFirstAvailablePreset(params FuryQualityPreset[] candidates)
        {
            if (candidates == null)
            {
                return null;
            }

            for (int index = 0; index < candidates.Length; index++)
            {
                FuryQualityPreset candidate = candidates[index];
                if (candidate != null && candidate.IsAvailableForCurrentPlatform())
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
