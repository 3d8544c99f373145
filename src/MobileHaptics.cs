/*
 * Plays vibration pulses for game events, gated by a setting kept in PlayerPrefs. The setting is
 * read lazily through EnsureInitialized on first use and defaults to enabled when nothing is
 * stored; SetEnabled changes it either for the session only or also on disk. Each Play method
 * works out a duration and an intensity and passes them to PlayPulse, which returns early when
 * haptics are disabled or outside play mode, and otherwise calls Handheld.Vibrate.
 */
using UnityEngine;

public static class MobileHaptics
{
    public const string PlayerPrefsKey = "CashRPG.HapticsEnabled";

    private const int EnabledValue = 1;
    private const int DisabledValue = 0;

    private static bool _initialized;
    private static bool _isEnabled = true;

    public static bool IsEnabled
    {
        get
        {
            EnsureInitialized();
            return _isEnabled;
        }
    }

    public static void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        // Any stored value other than 1 reads as disabled, and a missing key reads as enabled.
        _isEnabled = PlayerPrefs.GetInt(PlayerPrefsKey, EnabledValue) == EnabledValue;
    }

    public static void SetEnabled(bool isEnabled, bool save = true)
    {
        EnsureInitialized();
        _isEnabled = isEnabled;

        // With save false the new value is not written to PlayerPrefs, so the next launch reads
        // the old one.
        if (!save)
        {
            return;
        }

        PlayerPrefs.SetInt(PlayerPrefsKey, isEnabled ? EnabledValue : DisabledValue);
        PlayerPrefs.Save();
    }

    public static void PlayJoystickMovement(float intensityMultiplier = 1f)
    {
        PlayPulse(8, 0.18f * intensityMultiplier);
    }

    public static void PlayJoystickInteraction(float intensityMultiplier = 1f, float fade = 1f)
    {
        // Example: intensityMultiplier 1 and fade 0.5 give 0.28 × 1 × 0.5 = 0.14.
        PlayPulse(14, 0.28f * intensityMultiplier * fade);
    }

    public static void PlayJoystickDirectionChange(float intensityMultiplier = 1f, float fade = 1f)
    {
        PlayPulse(16, 0.34f * intensityMultiplier * fade);
    }

    public static void PlayJoystickEdge(float intensityMultiplier = 1f, float fade = 1f)
    {
        PlayPulse(22, 0.45f * intensityMultiplier * fade);
    }

    public static void PlayAttack()
    {
        PlayPulse(36, 0.72f);
    }

    public static void PlayAction()
    {
        PlayPulse(26, 0.58f);
    }

    public static void PlayPlayerHit(float intensityMultiplier = 1f)
    {
        PlayPulse(46, 0.78f * intensityMultiplier);
    }

    private static void PlayPulse(long durationMs, float intensity)
    {
        EnsureInitialized();

        if (!_isEnabled || !Application.isPlaying)
        {
            return;
        }

        durationMs = Mathf.Clamp((int)durationMs, 1, 500);
        intensity = Mathf.Clamp01(intensity);
        Handheld.Vibrate();
    }
}
