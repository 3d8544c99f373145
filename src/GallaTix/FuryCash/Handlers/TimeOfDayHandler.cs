/*
 * Runs a 24-hour game clock and drives the scene's time-of-day lighting from it. Each frame Update
 * advances runningTime, whose value divided by 60 is the hour; it writes the clock to the timer
 * texts and HUD, sorts the hour into Dawn, Day, Dusk or Night, and raises events when that phase
 * changes. Every frame it also reapplies the volume profile and, outside a room, blends the
 * ambient light colour and bloom values by hour. Other components can push per-source overrides
 * for ambient light, bloom settings and volume profiles; the live request nearest the end of each
 * list wins, and requests whose source was destroyed are pruned as lists are scanned. When
 * persistent, "Save" and "Load" game events store and restore the clock, and a load before Start
 * stops initialTime from replacing the restored time.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace GallaTix.FuryCash.Handlers
{
    /// <summary>
    /// Implements MMEventListener so that OnMMEvent receives the Save and Load game events while
    /// the component is enabled.
    /// </summary>
    public class TimeOfDayHandler : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [Header("Dependencies")]
        [SerializeField] private HUDController hudController;
        /// <summary>
        /// When no entry here is non-null, ResolveTimerTexts refills this array with every scene
        /// Text named "TimeLabel".
        /// </summary>
        [SerializeField] private Text[] timerTexts;
        [SerializeField] private Light2D ambientLight;
        [SerializeField] private Light2D lampLight;

        /// <summary>
        /// Night end of the dawn and dusk blends and the fixed colour for every hour outside 4 to
        /// 19; ColourLerp also fades to and from it.
        /// </summary>
        [SerializeField] Color _NightColour;
        [SerializeField] Color _DawnColour = new Color(1f, 0.75f, 0.4f); // warm orange
        [SerializeField] Color _DuskColour = new Color(1f, 0.55f, 0.35f); // deeper apricot
        [SerializeField] float lightTransitionDuration = 3f;
        /// <summary>
        /// The day and night bloom fields only take effect when no live bloom settings request
        /// exists; GetCurrentBloomSettings rebuilds them on every call, so inspector edits made
        /// during play show at once.
        /// </summary>
        [SerializeField] float dayBloomThreshold = 0.9f;
        [SerializeField] float dayBloomIntensity = 0.5f;
        [SerializeField, Range(0f, 1f)] float dayBloomScatter = 0.7f;
        [SerializeField] Color dayBloomTint = Color.white;
        [SerializeField] float nightBloomThreshold = 0.5f;
        [SerializeField] float nightBloomIntensity = 1.5f;
        [SerializeField, Range(0f, 1f)] float nightBloomScatter = 0.8f;
        [SerializeField] Color nightBloomTint = new Color(0.6f, 0.7f, 1f); // soft blue tint
        [SerializeField] Color _DayColour = new Color(1f, 1f, 1f);

        /// <summary>
        /// Per-source ambient requests; the last live entry wins and outranks the single colour set
        /// by SetAmbientLightOverride(Color).
        /// </summary>
        private readonly List<AmbientLightOverrideRequest> _ambientLightOverrides = new List<AmbientLightOverrideRequest>();
        /// <summary>
        /// General volume profile requests, used in any phase unless a daytime request wins while
        /// the phase is Day.
        /// </summary>
        private readonly List<DaytimeVolumeOverrideRequest> _volumeOverrides = new List<DaytimeVolumeOverrideRequest>();
        /// <summary>
        /// Volume profile requests that are only considered while currentTimeOfDay is Day.
        /// </summary>
        private readonly List<DaytimeVolumeOverrideRequest> _daytimeVolumeOverrides = new List<DaytimeVolumeOverrideRequest>();
        private readonly List<BloomSettingsOverrideRequest> _bloomSettingsOverrides = new List<BloomSettingsOverrideRequest>();

        /// <summary>
        /// Holds one entry per Source; a Source that Unity reports as null because it was destroyed
        /// gets its entry removed on the next scan.
        /// </summary>
        private sealed class DaytimeVolumeOverrideRequest
        {
            public MonoBehaviour Source;
            public VolumeProfile Profile;
        }

        private sealed class AmbientLightOverrideRequest
        {
            public MonoBehaviour Source;
            public Color Color;
            public bool OverrideIntensity;
            public float Intensity;
        }

        private sealed class BloomSettingsOverrideRequest
        {
            public MonoBehaviour Source;
            public TimeOfDayBloomSettings Settings;
        }

        [Header("Bloom Settings")]
        [SerializeField] private Volume bloomVolume;
        [SerializeField] private VolumeProfile defaultBloomProfile;

        /// <summary>
        /// Bloom component taken from the profile currently on bloomVolume; it is looked up again
        /// each time a profile is applied, and while it is null the bloom updates do nothing.
        /// </summary>
        private Bloom _bloom;

        public static string _resourceItemPath = "Items/";

        protected SaveFileAndFolderGetter _saveFileAndFolderGetter;

        /// <summary>
        /// Together with the extension below, passed to the save file and folder getter to build
        /// the save location.
        /// </summary>
        public static string _saveFolderName = "InventoryEngine/";
        public static string _saveFileExtension = ".inventory";

        /// <summary>
        /// Phase seen on the last check; UpdateTimeOfDay fires its change logic only when the phase
        /// for the current hour differs from this.
        /// </summary>
        private TimeOfDay currentTimeOfDay;
        /// <summary>
        /// Set to Day on entering Day and restored from save data; it decides whether entering
        /// Night raises TimeOfDayEvent.
        /// </summary>
        private TimeOfDay lastTimeOfDay;
        /// <summary>
        /// Game clock in which each 60 units make one hour: 750 gives hour 12.5, shown as 12:30. It
        /// returns to 0 once the hour reaches 24.
        /// </summary>
        private float runningTime;
        private int minutes;
        private int seconds;
        private int _daysPassed;
        private bool runRoutine = false;
        /// <summary>
        /// Set by loaded data; when true before Start runs, initialTime is not applied, so the
        /// loaded clock is kept.
        /// </summary>
        private bool _timeSaved = false;
        /// <summary>
        /// Single colour override without a source; it ranks below any per-source request and never
        /// touches intensity.
        /// </summary>
        private bool _ambientLightOverrideActive;
        private Color _ambientLightOverrideColor;
        /// <summary>
        /// Light intensity captured once, before any override can change it, and written back when
        /// the last intensity-overriding request is cleared.
        /// </summary>
        private bool _ambientLightBaseIntensityCached;
        private float _ambientLightBaseIntensity;

        /// <summary>
        /// Same units as runningTime, so 360 starts the clock at 06:00.
        /// </summary>
        [SerializeField] private int initialTime;
        /// <summary>
        /// runningTime units added per second of scaled game time; a value of 0 freezes the clock.
        /// </summary>
        [SerializeField] private int timeCountingMultiplier;
        /// <summary>
        /// Deactivated when Night begins and reactivated when Day begins; Dawn and Dusk leave it as
        /// it is.
        /// </summary>
        [SerializeField] private GameObject ministeryTeleport;
        [SerializeField] protected bool persistent = false;

        /// <summary>
        /// While true, UpdateTimeOfDay stops writing ambient colour and bloom, so the room lighting
        /// set by OnRoomEntered holds.
        /// </summary>
        private bool onRoom = false;
        public float ElapsedTime => runningTime;

        /// <summary>
        /// Builds the save getter from the GameObject name here, before OnEnable starts listening,
        /// so a Save or Load event cannot arrive without it.
        /// </summary>
        void Awake()
        {
            _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
            ResolveHUDController();
            ResolveTimerTexts();
        }

        /// <summary>
        /// Start is the only place that sets runRoutine, so the clock does not tick before Start.
        /// The base intensity is captured before anything can override it.
        /// </summary>
        void Start()
        {
            runRoutine = true;
            currentTimeOfDay = TimeOfDay.Day;
            OnTimeOfDayChanged += TimeOfDayHandler_OnTimeOfDayChanged;
            CacheAmbientLightBaseIntensity();
            CacheDefaultBloomProfile();
            ApplyVolumeProfileForCurrentState();
            if (!_timeSaved)
            {
                SetTime(initialTime);
            }
            // This derives currentTimeOfDay from the hour; resetting it to Day afterwards means
            // that when the start hour is not Day, the first Update sees a change and fires the
            // phase events and teleport toggle.
            SyncLightingToCurrentTime();
            currentTimeOfDay = TimeOfDay.Day;
        }

        /// <summary>
        /// Looks the HUD up again each time, because it may have been created after Awake or
        /// replaced since.
        /// </summary>
        private void TimeOfDayHandler_OnTimeOfDayChanged(TimeOfDay newTime)
        {
            ResolveHUDController();

            if (hudController != null)
            {
                hudController.UpdateIconDayOrNight(newTime);
            }
        }

        /// <summary>
        /// Brings phase, volume profile, ambient colour and bloom in line with runningTime at once.
        /// If there is no ambient light, it refreshes nothing, including the phase. It does not
        /// check onRoom.
        /// </summary>
        private void SyncLightingToCurrentTime()
        {
            if (ambientLight == null)
            {
                return;
            }

            float hour = runningTime / 60f;
            currentTimeOfDay = GetTimeOfDayForHour(hour);
            ApplyVolumeProfileForCurrentState();
            UpdateAmbientColorForHour(hour);
            UpdateBloomForHour(hour);
        }

        /// <summary>
        /// Plain assignment with no wrap and no events; a phase change shows up on the next Update.
        /// </summary>
        public void SetTime(float timeElapsed)
        {
            runningTime = timeElapsed;
        }

        public event System.Action<TimeOfDay> OnTimeOfDayChanged;

        /// <summary>
        /// The order matters: the clock advances, the display may wrap it to 0, and only then is
        /// the phase read from the wrapped value.
        /// </summary>
        void Update()
        {
            if (!runRoutine)
                return;

            runningTime += Time.deltaTime * timeCountingMultiplier;
            UpdateTimerDisplay();
            UpdateTimeOfDay();
        }

        /// <summary>
        /// minutes holds the hour and seconds the minute. Both are read before the wrap: at 1441
        /// the text shows 24:01 for that frame, then runningTime becomes 0 and the overshoot is
        /// dropped.
        /// </summary>
        void UpdateTimerDisplay()
        {
            minutes = Mathf.FloorToInt(runningTime / 60f);
            seconds = Mathf.FloorToInt(runningTime % 60f);
            if (minutes >= 24)
            {
                runningTime = 0;
            }

            ResolveTimerTexts();
            if (timerTexts != null)
            {
                foreach (Text timerText in timerTexts)
                {
                    if (timerText == null)
                    {
                        continue;
                    }

                    timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
                }
            }

            ResolveHUDController();
            if (hudController != null)
            {
                hudController.UpdateTime(string.Format("{0:00}:{1:00}", minutes, seconds));
            }
        }

        /// <summary>
        /// Runs every frame, but it only scans the scene, inactive objects included, when no valid
        /// Text is held. If no "TimeLabel" is found, the old array is kept.
        /// </summary>
        private void ResolveTimerTexts()
        {
            if (HasAnyValidText(timerTexts))
            {
                return;
            }

            Text[] allTexts = FindObjectsOfType<Text>(true);
            List<Text> matchedTexts = new List<Text>();
            foreach (Text text in allTexts)
            {
                if (text != null && text.name == "TimeLabel")
                {
                    matchedTexts.Add(text);
                }
            }

            if (matchedTexts.Count > 0)
            {
                timerTexts = matchedTexts.ToArray();
            }
        }

        private bool HasAnyValidText(Text[] texts)
        {
            if (texts == null)
            {
                return false;
            }

            foreach (Text text in texts)
            {
                if (text != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The Unity null check also treats a destroyed controller as missing, so a replacement HUD
        /// is found on the next call.
        /// </summary>
        private void ResolveHUDController()
        {
            if (hudController != null)
            {
                return;
            }

            hudController = FindObjectOfType<HUDController>();
        }

        /// <summary>
        /// Reacts to phase changes, then refreshes lighting every frame whether the phase changed
        /// or not.
        /// </summary>
        void UpdateTimeOfDay()
        {
            float currentHour = runningTime / 60f;
            TimeOfDay newTimeOfDay = GetTimeOfDayForHour(currentHour);
            if (newTimeOfDay != currentTimeOfDay)
            {
                currentTimeOfDay = newTimeOfDay;

                if (currentTimeOfDay == TimeOfDay.Night)
                {
                    if (ministeryTeleport != null)
                    {
                        ministeryTeleport.SetActive(false);
                    }
                    // Counted only on entering Night, so _daysPassed is the number of nightfalls
                    // seen since this component started or loaded.
                    AddDaysPassed();
                }
                else if (currentTimeOfDay == TimeOfDay.Day)
                {
                    lastTimeOfDay = TimeOfDay.Day;
                    if (ministeryTeleport != null)
                    {
                        ministeryTeleport.SetActive(true);
                    }
                }
                // The C# event fires on every phase change, even when the static event below is
                // skipped.
                OnTimeOfDayChanged?.Invoke(currentTimeOfDay);
                // TimeOfDayEvent is skipped only when the new phase is Night and lastTimeOfDay is
                // also Night. In this class that can only come from loaded data, and it lasts
                // until Day is entered again.
                if (currentTimeOfDay != TimeOfDay.Night || lastTimeOfDay != TimeOfDay.Night)
                {
                    ApiManager.TraceWalletTelemetry(
                        $"TimeOfDayEvent.Trigger handler={name} instance={GetInstanceID()} event={currentTimeOfDay} " +
                        $"day={_daysPassed} runningTime={runningTime:F2} multiplier={timeCountingMultiplier}");
                    TimeOfDayEvent.Trigger(currentTimeOfDay, _daysPassed);
                }

            }

            // The profile is only reassigned when it differs, but the bloom reference is looked up
            // again on every call.
            ApplyVolumeProfileForCurrentState();

            if (!onRoom)
            {
                UpdateAmbientColorForHour(currentHour);
                UpdateBloomForHour(currentHour);
            }
        }

        /// <summary>
        /// Dawn is hour 4 up to 6, Day 6 up to 17 and Dusk 17 up to 19. Everything else is Night,
        /// including negative hours and hours of 24 or more.
        /// </summary>
        TimeOfDay GetTimeOfDayForHour(float hour)
        {
            if (hour >= 4f && hour < 6f)
                return TimeOfDay.Dawn;
            else if (hour >= 6f && hour < 17f)
                return TimeOfDay.Day;
            else if (hour >= 17f && hour < 19f)
                return TimeOfDay.Dusk;
            else
                return TimeOfDay.Night;
        }
        /// <summary>
        /// Picks the colour by precedence: the live per-source request first, then the global
        /// override, then the hourly curve. It does not check onRoom.
        /// </summary>
        void UpdateAmbientColorForHour(float hour)
        {
            if (ambientLight == null)
                return;

            if (TryGetCurrentAmbientLightOverride(out Color overrideColor, out bool overrideIntensity, out float overrideValue))
            {
                ambientLight.color = overrideColor;
                // When the winning request leaves intensity alone, the light keeps whatever
                // intensity it last had.
                if (overrideIntensity)
                {
                    ambientLight.intensity = overrideValue;
                }
                return;
            }

            if (_ambientLightOverrideActive)
            {
                ambientLight.color = _ambientLightOverrideColor;
                return;
            }

            Color ambientColor;

            // Dawn uses two halves. At hour 4.5, t is 0.25, which gives a blend halfway from night
            // to dawn colour. At hour 5.5, t is 0.75, halfway from dawn to day colour.
            if (hour >= 4f && hour < 6f)
            {
                // Dawn
                float t = (hour - 4f) / 2f;

                if (t < 0.5f)
                    ambientColor = Color.Lerp(_NightColour, _DawnColour, t * 2f);
                else
                    ambientColor = Color.Lerp(_DawnColour, _DayColour, (t - 0.5f) * 2f);
            }
            else if (hour >= 6f && hour < 17f)
            {
                // Day – fixed bright colour
                ambientColor = _DayColour;
            }
            else if (hour >= 17f && hour < 19f)
            {
                // Dusk
                float t = (hour - 17f) / 2f;

                // At hour 18, t is exactly 0.5, so the second branch runs with weight 0 and gives
                // the pure dusk colour.
                if (t < 0.5f)
                    ambientColor = Color.Lerp(_DayColour, _DuskColour, t * 2f);
                else
                    ambientColor = Color.Lerp(_DuskColour, _NightColour, (t - 0.5f) * 2f);
            }
            else
            {
                // Night – fixed dark colour
                ambientColor = _NightColour;
            }

            ambientLight.color = ambientColor;
        }

        /// <summary>
        /// Stays in effect until ClearAmbientLightOverride() is called. Per-source requests still
        /// outrank it while any are live.
        /// </summary>
        public void SetAmbientLightOverride(Color overrideColor)
        {
            _ambientLightOverrideActive = true;
            _ambientLightOverrideColor = overrideColor;

            if (ambientLight != null)
            {
                ambientLight.color = overrideColor;
            }
        }

        public void SetAmbientLightOverride(MonoBehaviour source, Color overrideColor)
        {
            SetAmbientLightOverride(source, overrideColor, false, 0f);
        }

        public void SetAmbientLightOverride(MonoBehaviour source, Color overrideColor, float overrideIntensity)
        {
            SetAmbientLightOverride(source, overrideColor, true, overrideIntensity);
        }

        /// <summary>
        /// A null source is ignored. When a source already has an entry, that entry is updated in
        /// place and keeps its list position, so it does not beat requests added after it.
        /// </summary>
        private void SetAmbientLightOverride(MonoBehaviour source, Color overrideColor, bool overrideIntensity, float intensity)
        {
            if (source == null)
            {
                return;
            }

            CacheAmbientLightBaseIntensity();

            int existingIndex = _ambientLightOverrides.FindIndex(request => request.Source == source);
            if (existingIndex >= 0)
            {
                _ambientLightOverrides[existingIndex].Color = overrideColor;
                _ambientLightOverrides[existingIndex].OverrideIntensity = overrideIntensity;
                _ambientLightOverrides[existingIndex].Intensity = intensity;
            }
            else
            {
                _ambientLightOverrides.Add(new AmbientLightOverrideRequest
                {
                    Source = source,
                    Color = overrideColor,
                    OverrideIntensity = overrideIntensity,
                    Intensity = intensity
                });
            }

            // Applied at once, even while onRoom is true.
            UpdateAmbientColorForHour(runningTime / 60f);
        }

        /// <summary>
        /// Clears only the global colour; per-source requests remain in force.
        /// </summary>
        public void ClearAmbientLightOverride()
        {
            _ambientLightOverrideActive = false;
            SyncLightingToCurrentTime();
        }

        /// <summary>
        /// Also drops entries whose source was destroyed. The base intensity is restored only if a
        /// removed entry overrode intensity and no live one still does.
        /// </summary>
        public void ClearAmbientLightOverride(MonoBehaviour source)
        {
            if (source == null)
            {
                return;
            }

            bool removedIntensityOverride = false;
            for (int i = _ambientLightOverrides.Count - 1; i >= 0; i--)
            {
                AmbientLightOverrideRequest request = _ambientLightOverrides[i];
                if (request.Source == null || request.Source == source)
                {
                    removedIntensityOverride |= request.OverrideIntensity;
                    _ambientLightOverrides.RemoveAt(i);
                }
            }

            if (removedIntensityOverride && !HasCurrentAmbientIntensityOverride() && ambientLight != null && _ambientLightBaseIntensityCached)
            {
                ambientLight.intensity = _ambientLightBaseIntensity;
            }

            SyncLightingToCurrentTime();
        }

        /// <summary>
        /// False for a null light, so callers can test any candidate light directly.
        /// </summary>
        public bool ControlsAmbientLight(Light2D light)
        {
            return light != null && ambientLight == light;
        }


        /// <summary>
        /// t is the weight toward the night values: 0 by day, 1 by night, and a linear ramp at dawn
        /// and dusk, so hour 5 and hour 18 both give 0.5. Unlike the colour curve there is no
        /// middle stop.
        /// </summary>
        void UpdateBloomForHour(float hour)
        {
            if (_bloom == null)
                return;

            float t;

            if (hour >= 4f && hour < 6f)
            {
                // Dawn: from night to day
                t = 1f - (hour - 4f) / 2f;
            }
            else if (hour >= 6f && hour < 17f)
            {
                // Day bloom
                t = 0f;
            }
            else if (hour >= 17f && hour < 19f)
            {
                // Dusk: from day to night
                t = (hour - 17f) / 2f;
            }
            else
            {
                // Night bloom
                t = 1f;
            }

            TimeOfDayBloomSettings bloomSettings = GetCurrentBloomSettings();
            _bloom.threshold.value = Mathf.Lerp(bloomSettings.Day.Threshold, bloomSettings.Night.Threshold, t);
            _bloom.intensity.value = Mathf.Lerp(bloomSettings.Day.Intensity, bloomSettings.Night.Intensity, t);
            _bloom.scatter.value = Mathf.Lerp(bloomSettings.Day.Scatter, bloomSettings.Night.Scatter, t);
            _bloom.tint.value = Color.Lerp(bloomSettings.Day.Tint, bloomSettings.Night.Tint, t);
        }

        /// <summary>
        /// Follows the same one-entry-per-source rule as the ambient requests and applies right
        /// away. A null source does nothing.
        /// </summary>
        public void SetBloomSettingsOverride(MonoBehaviour source, TimeOfDayBloomSettings settings)
        {
            if (source == null)
            {
                return;
            }

            int existingIndex = _bloomSettingsOverrides.FindIndex(request => request.Source == source);
            if (existingIndex >= 0)
            {
                _bloomSettingsOverrides[existingIndex].Settings = settings;
            }
            else
            {
                _bloomSettingsOverrides.Add(new BloomSettingsOverrideRequest
                {
                    Source = source,
                    Settings = settings
                });
            }

            UpdateBloomForHour(runningTime / 60f);
        }

        public void ClearBloomSettingsOverride(MonoBehaviour source)
        {
            if (source == null)
            {
                return;
            }

            // Also removes entries whose source was destroyed.
            _bloomSettingsOverrides.RemoveAll(request => request.Source == null || request.Source == source);
            UpdateBloomForHour(runningTime / 60f);
        }

        /// <summary>
        /// Rejects a null source or profile. The profile only takes effect while the phase is Day;
        /// the call then reapplies at once.
        /// </summary>
        public void SetDaytimeVolumeOverride(MonoBehaviour source, VolumeProfile overrideProfile)
        {
            if (source == null || overrideProfile == null)
            {
                return;
            }

            int existingIndex = _daytimeVolumeOverrides.FindIndex(request => request.Source == source);
            if (existingIndex >= 0)
            {
                _daytimeVolumeOverrides[existingIndex].Profile = overrideProfile;
            }
            else
            {
                _daytimeVolumeOverrides.Add(new DaytimeVolumeOverrideRequest
                {
                    Source = source,
                    Profile = overrideProfile
                });
            }

            ApplyVolumeProfileForCurrentState();
            // Bloom is written again because a profile swap can change which Bloom component
            // _bloom refers to.
            UpdateBloomForHour(runningTime / 60f);
        }

        /// <summary>
        /// Null input is ignored by the helper, but the profile and bloom are reapplied anyway.
        /// </summary>
        public void SetVolumeOverride(MonoBehaviour source, VolumeProfile overrideProfile)
        {
            SetVolumeOverrideRequest(_volumeOverrides, source, overrideProfile);
            ApplyVolumeProfileForCurrentState();
            UpdateBloomForHour(runningTime / 60f);
        }

        public void ClearVolumeOverride(MonoBehaviour source)
        {
            if (source == null)
            {
                return;
            }

            _volumeOverrides.RemoveAll(request => request.Source == null || request.Source == source);
            ApplyVolumeProfileForCurrentState();
            UpdateBloomForHour(runningTime / 60f);
        }

        public void ClearDaytimeVolumeOverride(MonoBehaviour source)
        {
            if (source == null)
            {
                return;
            }

            _daytimeVolumeOverrides.RemoveAll(request => request.Source == null || request.Source == source);
            ApplyVolumeProfileForCurrentState();
            UpdateBloomForHour(runningTime / 60f);
        }

        /// <summary>
        /// Shared add-or-replace for a profile request list: an existing source keeps its position
        /// and gets the new profile.
        /// </summary>
        private static void SetVolumeOverrideRequest(List<DaytimeVolumeOverrideRequest> requests, MonoBehaviour source, VolumeProfile overrideProfile)
        {
            if (source == null || overrideProfile == null)
            {
                return;
            }

            int existingIndex = requests.FindIndex(request => request.Source == source);
            if (existingIndex >= 0)
            {
                requests[existingIndex].Profile = overrideProfile;
            }
            else
            {
                requests.Add(new DaytimeVolumeOverrideRequest
                {
                    Source = source,
                    Profile = overrideProfile
                });
            }
        }

        void AddDaysPassed() => _daysPassed++;

        /// <summary>
        /// The fade starts after a one-second delay and is skipped while inside a room. When toNight
        /// is true it fades day to night, and when false, night to day.
        /// </summary>
        public void ColourChange(bool toNight)
        {
            // onRoom is only checked when the fade is scheduled, not when the delayed coroutine
            // starts.
            if (!onRoom)
                LeanTween.delayedCall(1f, () => StartCoroutine(ColourLerp(toNight)));
        }

        /// <summary>
        /// Speed is 1, so the fade lasts about one second of scaled time. The last step pushes t
        /// past 1, and Color.Lerp clamps it so the final colour is the exact target.
        /// </summary>
        IEnumerator ColourLerp(bool toNight)
        {
            float Speed = math.rcp(1f);
            float t = 0f;

            Color from = toNight ? _DayColour : _NightColour;
            Color to = toNight ? _NightColour : _DayColour;
            while (t <= 1f)
            {
                t += Time.deltaTime * Speed;
                SetColour(Color.Lerp(from, to, t));
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Writes the light directly and bypasses every override request.
        /// </summary>
        void SetColour(Color newColor) => ambientLight.color = newColor;

        /// <summary>
        /// These toggle the whole parent object of the ambient light, with all of its other
        /// children.
        /// </summary>
        public void DisableLights() => ambientLight.transform.parent.gameObject.SetActive(false);
        public void EnableLights() => ambientLight.transform.parent.gameObject.SetActive(true);

        /// <summary>
        /// The room event is raised before the lighting changes. Entering forces the day colour and
        /// the hour-12 bloom, where t is 0 and the current settings give their day values. Leaving
        /// recomputes both from the real hour.
        /// </summary>
        public void OnRoomEntered(bool value)
        {
            PlayerOnRoomEvent.Trigger(value);
            if (value)
            {
                SetColour(_DayColour);
                UpdateBloomForHour(12f); // forces day bloom
            }
            else
            {
                float hour = runningTime / 60f;
                UpdateAmbientColorForHour(hour);
                UpdateBloomForHour(hour);
            }

            onRoom = value;
        }

        /// <summary>
        /// Stores the clock, the flag that makes the next Start keep it, and the current phase.
        /// </summary>
        public void SaveHour()
        {
            TimeOfDayData data = new TimeOfDayData();
            data.currentTimeSaved = runningTime;
            data.timeSaved = true;
            data.currentTime = currentTimeOfDay;

            string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
            string saveFolder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);
            MMSaveLoadManager.Save(data, saveFileName, saveFolder);

        }

        /// <summary>
        /// A null result leaves the current state untouched, because ExtractSerializedData returns
        /// early.
        /// </summary>
        public void LoadInvestments()
        {
            string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
            string saveFolder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

            TimeOfDayData data = (TimeOfDayData)MMSaveLoadManager.Load(typeof(TimeOfDayData), saveFileName, saveFolder);
            ExtractSerializedData(data);
        }

        /// <summary>
        /// The saved phase goes to lastTimeOfDay, while the sync recomputes currentTimeOfDay from
        /// the restored hour. The next Update therefore sees no change, and loading fires no phase
        /// events.
        /// </summary>
        protected virtual void ExtractSerializedData(TimeOfDayData serializedData)
        {
            if (serializedData == null)
            {
                return;
            }

            SetTime(serializedData.currentTimeSaved);
            _timeSaved = serializedData.timeSaved;
            lastTimeOfDay = serializedData.currentTime;
            SyncLightingToCurrentTime();
        }

        /// <summary>
        /// The profile on the volume at first use becomes the fallback, unless one was assigned in
        /// the inspector.
        /// </summary>
        private void CacheDefaultBloomProfile()
        {
            if (bloomVolume == null)
            {
                return;
            }

            if (defaultBloomProfile == null)
            {
                defaultBloomProfile = bloomVolume.profile;
            }
        }

        /// <summary>
        /// Runs only once while a light exists; later intensity changes made outside the override
        /// requests are not recorded.
        /// </summary>
        private void CacheAmbientLightBaseIntensity()
        {
            if (_ambientLightBaseIntensityCached || ambientLight == null)
            {
                return;
            }

            _ambientLightBaseIntensity = ambientLight.intensity;
            _ambientLightBaseIntensityCached = true;
        }

        /// <summary>
        /// Walks from the end and removes destroyed sources it meets, so the newest live request
        /// wins. With none, it returns white, no intensity and false.
        /// </summary>
        private bool TryGetCurrentAmbientLightOverride(out Color overrideColor, out bool overrideIntensity, out float intensity)
        {
            for (int i = _ambientLightOverrides.Count - 1; i >= 0; i--)
            {
                AmbientLightOverrideRequest request = _ambientLightOverrides[i];
                if (request.Source == null)
                {
                    _ambientLightOverrides.RemoveAt(i);
                    continue;
                }

                overrideColor = request.Color;
                overrideIntensity = request.OverrideIntensity;
                intensity = request.Intensity;
                return true;
            }

            overrideColor = Color.white;
            overrideIntensity = false;
            intensity = 0f;
            return false;
        }

        /// <summary>
        /// Checks every live request, not only the winning one, and prunes destroyed sources on the
        /// way.
        /// </summary>
        private bool HasCurrentAmbientIntensityOverride()
        {
            for (int i = _ambientLightOverrides.Count - 1; i >= 0; i--)
            {
                AmbientLightOverrideRequest request = _ambientLightOverrides[i];
                if (request.Source == null)
                {
                    _ambientLightOverrides.RemoveAt(i);
                    continue;
                }

                if (request.OverrideIntensity)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Precedence: a daytime request, used only while the phase is Day; otherwise a general
        /// request; otherwise the default profile.
        /// </summary>
        private void ApplyVolumeProfileForCurrentState()
        {
            if (bloomVolume == null)
            {
                return;
            }

            CacheDefaultBloomProfile();
            VolumeProfile profileToApply = defaultBloomProfile;
            VolumeProfile daytimeOverrideProfile = GetCurrentDaytimeOverrideProfile();
            if (daytimeOverrideProfile != null && currentTimeOfDay == TimeOfDay.Day)
            {
                profileToApply = daytimeOverrideProfile;
            }
            else
            {
                VolumeProfile overrideProfile = GetCurrentVolumeOverrideProfile();
                if (overrideProfile != null)
                {
                    profileToApply = overrideProfile;
                }
            }

            if (bloomVolume.profile != profileToApply)
            {
                bloomVolume.profile = profileToApply;
            }

            RefreshBloomOverrideReference();
        }

        private VolumeProfile GetCurrentVolumeOverrideProfile()
        {
            return GetCurrentVolumeOverrideProfile(_volumeOverrides);
        }

        private VolumeProfile GetCurrentDaytimeOverrideProfile()
        {
            return GetCurrentVolumeOverrideProfile(_daytimeVolumeOverrides);
        }

        /// <summary>
        /// Returns the profile of the live request nearest the end, skipping entries whose profile
        /// is null and removing entries whose source is gone. With no match it returns null, so the
        /// caller falls back.
        /// </summary>
        private static VolumeProfile GetCurrentVolumeOverrideProfile(List<DaytimeVolumeOverrideRequest> requests)
        {
            for (int i = requests.Count - 1; i >= 0; i--)
            {
                DaytimeVolumeOverrideRequest request = requests[i];
                if (request.Source == null)
                {
                    requests.RemoveAt(i);
                    continue;
                }

                if (request.Profile != null)
                {
                    return request.Profile;
                }
            }

            return null;
        }

        /// <summary>
        /// With no live request, it builds the pair from the inspector fields, day first and night
        /// second, matching how UpdateBloomForHour reads Day and Night.
        /// </summary>
        private TimeOfDayBloomSettings GetCurrentBloomSettings()
        {
            for (int i = _bloomSettingsOverrides.Count - 1; i >= 0; i--)
            {
                BloomSettingsOverrideRequest request = _bloomSettingsOverrides[i];
                if (request.Source == null)
                {
                    _bloomSettingsOverrides.RemoveAt(i);
                    continue;
                }

                return request.Settings;
            }

            return new TimeOfDayBloomSettings(
                new BloomTargetSettings(dayBloomThreshold, dayBloomIntensity, dayBloomScatter, dayBloomTint),
                new BloomTargetSettings(nightBloomThreshold, nightBloomIntensity, nightBloomScatter, nightBloomTint));
        }

        /// <summary>
        /// _bloom is cleared first, so if there is no profile or the profile has no Bloom, bloom
        /// updates stop until a profile with one is applied.
        /// </summary>
        private void RefreshBloomOverrideReference()
        {
            _bloom = null;
            if (bloomVolume == null || bloomVolume.profile == null)
            {
                return;
            }

            bloomVolume.profile.TryGet(out _bloom);
        }

        /// <summary>
        /// Only "Save" and "Load" act, and only when persistent is set; every other event name is
        /// ignored.
        /// </summary>
        public void OnMMEvent(MMGameEvent eventType)
        {
            if ((eventType.EventName == "Save") && persistent)
            {
                SaveHour();
            }
            if ((eventType.EventName == "Load") && persistent)
            {
                LoadInvestments();
            }
        }

        protected virtual void OnEnable()
        {
            EventRegister.MMEventStartListening(this);
        }

        /// <summary>
        /// Stops listening and ends any running coroutine, so a colour fade in progress halts where
        /// it is.
        /// </summary>
        protected virtual void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
            StopAllCoroutines();
        }
    }
}
