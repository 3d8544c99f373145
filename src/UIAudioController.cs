/*
 * Runs the audio settings panel. An OpenAudio UI event shows the frame, unmutes the master, loads
 * each slider from its track's current volume, resolves the vibration toggle and starts listening
 * for slider events. CloseAudio hides the frame and stops that listening. Slider events sent by
 * audio slider handlers set the matching track volume. UI events are listened to only while this
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;

public class UIAudioController : MonoBehaviour, MMEventListener<UIEvent>, MMEventListener<SliderUIEvent>
{
    [Header("Dependencies")]
    [SerializeField] protected Transform soundFrame = null;
    [Header("Buttons")]
    [SerializeField] protected BaseElementInteractable[] soundButtons = null;

    [Header("Sliders")]
    [SerializeField] protected AudioSliderHandlerInteractable[] audioButtons = null;

    [Header("Vibrations")]
    [SerializeField] protected Toggle vibrationsToggle = null;
    [SerializeField] protected VibrationToggleBinder vibrationsToggleBinder = null;

    protected virtual void Awake()
    {
        MobileHaptics.EnsureInitialized();
        ResolveVibrationToggle();
        // The panel starts hidden, and slider events have no effect until OpenAudio subscribes to
        // them.
        SetActiveSoundFrame(false);
        foreach (var item in soundButtons)
        {
            item.SetActive(true);
        }
        foreach (var item in audioButtons)
        {
            item.SetActive(true);
        }
    }
    protected virtual void OnEnable()
    {
        this.MMEventStartListening<UIEvent>();
    }

    protected virtual void SetActiveSoundFrame(bool isActive)
    {
        soundFrame?.gameObject.SetActive(isActive);

        if (isActive)
        {
            // Opening unmutes the master; closing does not mute it again.
            MMSoundManager.Instance.UnmuteMaster();
        }
    }

    protected virtual void ChangeAudioVolume(AudioSliderHandlerInteractable handler)
    {
        MMSoundManager.Instance.SetTrackVolume(handler.Track, handler.Value);
    }

    protected virtual void SetInitialSliderValues()
    {
        foreach (AudioSliderHandlerInteractable item in audioButtons)
        {
            item.SetSliderValue(MMSoundManager.Instance.GetTrackVolume(item.Track, false));
        }
    }

    protected virtual void ResolveVibrationToggle()
    {
        // Lookup order: the assigned toggle, then a toggle under the frame whose path mentions
        // vibration or haptic, then the only toggle if exactly one exists.
        if (vibrationsToggle == null && soundFrame != null)
        {
            Toggle[] toggles = soundFrame.GetComponentsInChildren<Toggle>(true);
            vibrationsToggle = FindNamedVibrationToggle(toggles);

            if (vibrationsToggle == null && toggles.Length == 1)
            {
                vibrationsToggle = toggles[0];
            }
        }

        if (vibrationsToggleBinder == null && vibrationsToggle != null)
        {
            // A missing binder is added, then SyncToggleWithoutNotify runs both in Awake and on
            // each open.
            vibrationsToggleBinder = vibrationsToggle.GetComponent<VibrationToggleBinder>();

            if (vibrationsToggleBinder == null)
            {
                vibrationsToggleBinder = vibrationsToggle.gameObject.AddComponent<VibrationToggleBinder>();
            }
        }

        if (vibrationsToggleBinder != null)
        {
            vibrationsToggleBinder.SyncToggleWithoutNotify();
        }
    }

    protected virtual Toggle FindNamedVibrationToggle(Toggle[] toggles)
    {
        if (toggles == null)
        {
            return null;
        }

        for (int i = 0; i < toggles.Length; i++)
        {
            Toggle candidate = toggles[i];
            if (candidate == null)
            {
                continue;
            }

            // The path is taken relative to the frame and lowercased, so "Options/VibrationToggle"
            // becomes "options/vibrationtoggle" and matches "vibration".
            string path = GetTransformPath(candidate.transform).ToLowerInvariant();
            if (path.Contains("vibration") || path.Contains("vibrations") || path.Contains("haptic"))
            {
                return candidate;
            }
        }

        return null;
    }

    protected virtual string GetTransformPath(Transform target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        string path = target.name;
        Transform current = target.parent;
        // Stopping at the frame keeps the frame's own name and its ancestors out of the match; a
        // transform outside the frame walks up to the root.
        while (current != null && current != soundFrame)
        {
            path = current.name + "/" + path;
            current = current.parent;
        }

        return path;
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.OpenAudio:
                SetActiveSoundFrame(true);
                SetInitialSliderValues();
                ResolveVibrationToggle();
                // Slider listening starts only when the panel opens, so slider events sent while
                // it is closed are ignored.
                this.MMEventStartListening<SliderUIEvent>();
                break;

            case UIEventTypes.CloseAudio:
                SetActiveSoundFrame(false);
                this.MMEventStopListening<SliderUIEvent>();
                break;
        }
    }

    public void OnMMEvent(SliderUIEvent eventType)
    {
        // Slider events from any other kind of sender are ignored.
        if ((eventType.EventSender as AudioSliderHandlerInteractable) != null)
            ChangeAudioVolume(eventType.EventSender as AudioSliderHandlerInteractable);
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<UIEvent>();
    }
}
