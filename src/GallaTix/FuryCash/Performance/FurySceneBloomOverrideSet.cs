/*
 * An asset that maps quality presets to bloom settings. TryGetBloomSettings walks the entries in
 * array order and returns the first one that matches the given preset.
 */
using System;
using GallaTix.FuryCash.Handlers;
using UnityEngine;

namespace GallaTix.FuryCash.Performance
{
    [CreateAssetMenu(menuName = "Fury Cash/Performance/Scene Bloom Override Set", fileName = "Fury Scene Bloom Override Set")]
    public sealed class FurySceneBloomOverrideSet : ScriptableObject
    {
        [SerializeField]
        private Entry[] entries;

        public bool TryGetBloomSettings(FuryQualityPreset preset, out TimeOfDayBloomSettings settings)
        {
            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    Entry entry = entries[i];
                    if (entry != null && entry.Matches(preset))
                    {
                        settings = entry.BloomSettings;
                        return true;
                    }
                }
            }

            // A missing array or no matching entry yields default settings and false.
            settings = default;
            return false;
        }

        [Serializable]
        private sealed class Entry
        {
            public FuryQualityPreset Preset;
            public string PresetKey;
            public TimeOfDayBloomSettings BloomSettings;

            /// <summary>
            /// A match on the preset reference wins. Otherwise the keys are compared, so an entry
            /// can target a preset by key alone. An empty key never matches, and neither does a
            /// null preset.
            /// </summary>
            public bool Matches(FuryQualityPreset preset)
            {
                if (preset == null)
                {
                    return false;
                }

                if (Preset != null && Preset == preset)
                {
                    return true;
                }

                return !string.IsNullOrEmpty(PresetKey) && PresetKey == preset.PresetKey;
            }
        }
    }
}
