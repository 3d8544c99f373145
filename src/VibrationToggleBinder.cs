using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binds a settings toggle to the haptics switch: the toggle shows MobileHaptics.IsEnabled, and
/// flipping it turns haptics on or off (saved).
/// </summary>
[RequireComponent(typeof(Toggle))]
public class VibrationToggleBinder : MonoBehaviour
{
    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        SyncToggleWithoutNotify();
        if (_toggle != null)
        {
            _toggle.onValueChanged.AddListener(HandleToggleChanged);
        }
    }

    private void OnDisable()
    {
        if (_toggle != null)
        {
            _toggle.onValueChanged.RemoveListener(HandleToggleChanged);
        }
    }

    /// <summary>
    /// Puts the stored setting on the toggle without raising onValueChanged, so syncing never
    /// writes the setting back.
    /// </summary>
    public void SyncToggleWithoutNotify()
    {
        if (_toggle == null)
        {
            _toggle = GetComponent<Toggle>();
        }

        if (_toggle != null)
        {
            _toggle.SetIsOnWithoutNotify(MobileHaptics.IsEnabled);
        }
    }

    private void HandleToggleChanged(bool isOn)
    {
        MobileHaptics.SetEnabled(isOn);
    }
}
