/*
 * Applies the volume profile of the current quality preset to a Volume and to the time-of-day
 * handler. While enabled it reapplies the profile each time the settings manager applies a preset.
 * On disable it unsubscribes and removes its override from the handler.
 */
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.Rendering;

namespace GallaTix.FuryCash.Performance
{
    public sealed class FuryQualityVolumeProfileSelector : MonoBehaviour
    {
        [SerializeField]
        private Volume targetVolume;

        [SerializeField]
        private TimeOfDayHandler timeOfDayHandler;

        [SerializeField]
        private bool applyOnEnable = true;

        private void OnEnable()
        {
            FuryQualitySettingsManager.OnPresetApplied += ApplyPreset;

            if (applyOnEnable)
            {
                ApplyPreset(FuryQualitySettingsManager.CurrentPreset);
            }
        }

        private void OnDisable()
        {
            FuryQualitySettingsManager.OnPresetApplied -= ApplyPreset;

            if (timeOfDayHandler != null)
            {
                timeOfDayHandler.ClearVolumeOverride(this);
            }
        }

        private void ApplyPreset(FuryQualityPreset preset)
        {
            VolumeProfile profile = preset != null ? preset.VolumeProfile : null;
            // A null preset, which is the state before any preset is applied, or a preset without
            // a profile leaves the current profile and override unchanged.
            if (profile == null)
            {
                return;
            }

            if (targetVolume != null)
            {
                targetVolume.profile = profile;
            }

            if (timeOfDayHandler != null)
            {
                timeOfDayHandler.SetVolumeOverride(this, profile);
            }
        }
    }
}
