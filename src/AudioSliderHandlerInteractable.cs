/*
 * Binds a UI slider to an audio track's settings. Awake copies the range from the settings asset
 * and shows the track name. Every value change, whether from the user or from SetSliderValue,
 * becomes a 0–1 fraction that is raised as a SliderUIEvent and shown as a percentage label.
 */
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioSliderHandlerInteractable : BaseElementInteractable
{
    [Header("Dependencies")]
    [SerializeField] protected Slider slider;
    [SerializeField] protected TextMeshProUGUI audioSliderTagText;
    [SerializeField] protected TextMeshProUGUI audioPercentageText;
    [Header("Settings")]
    [SerializeField] protected AudioSliderSettingsSO settings;

    public float Value => slider.value;

    public MMSoundManager.MMSoundManagerTracks Track => settings.track.track;

    protected virtual void Awake()
    {
        slider.minValue = settings.minValue;
        slider.maxValue = settings.maxValue;
        ShowAudioTag();
    }

    void OnEnable()
    {
        slider.onValueChanged.AddListener(SetAudioPercentage);
    }

    protected virtual void ShowAudioTag()
    {
        audioSliderTagText.text = settings.track.trackName;
    }

    protected virtual void SetAudioPercentage(float valueToText)
    {
        if (audioPercentageText != null && settings.maxValue != 0)
        {
            // The value is clamped to the range and divided by maxValue, so with min 0, max 2 and
            // value 1.5 the fraction is 0.75 and the label reads "75 %".
            float percentage = Mathf.Abs(Mathf.Clamp(valueToText, settings.minValue, settings.maxValue) / settings.maxValue);
            float slidePercentage = percentage * 100;
            SliderUIEvent.Trigger(percentage, this);
            ShowPercentageText(slidePercentage.ToString("00"));
        }
    }

    protected virtual void ShowPercentageText(string text)
    {
        audioPercentageText.text = text + " %";
    }

    public virtual void SetSliderValue(float value)
    {
        slider.SetValueWithoutNotify(value);
        SetAudioPercentage(value);
    }

    void OnDisable()
    {
        slider.onValueChanged.RemoveListener(SetAudioPercentage);
    }
}
