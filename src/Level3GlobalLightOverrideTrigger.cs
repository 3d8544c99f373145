/*
 * While a player is inside this trigger, registers a color and intensity override with the
 * TimeOfDayHandler and, unless that handler reports it controls the global light, also writes the
 * light directly. The light's color and intensity are cached before the first override and written
 * back when the last player collider leaves or the component is disabled. An overlap counter makes
 * several player colliders act as one entry and one exit.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Collider2D))]
public class Level3GlobalLightOverrideTrigger : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private TimeOfDayHandler timeOfDayHandler;
    /// <summary>
    /// When true and no handler is assigned, Awake searches the scene for one.
    /// </summary>
    [SerializeField] private bool autoFindHandler = true;
    [SerializeField] private Light2D globalLight;

    [Header("Override")]
    [SerializeField] private Color overrideColor = Color.white;
    [SerializeField] private bool overrideIntensity = true;
    [SerializeField] private float intensity = 1f;

    [Header("Detection")]
    [SerializeField] private string playerTag = "Player";

    /// <summary>
    /// Counts player colliders inside; the override is applied only on the 0 to 1 step and cleared
    /// only on the 1 to 0 step.
    /// </summary>
    private int _playerOverlapCount;
    /// <summary>
    /// Set only by CacheLightState and cleared on restore, so the cached values are always the
    /// pre-override ones.
    /// </summary>
    private bool _hasCachedLightState;
    private Color _cachedLightColor;
    private float _cachedLightIntensity;

    private void Reset()
    {
        Collider2D trigger = GetComponent<Collider2D>();
        if (trigger != null)
        {
            trigger.isTrigger = true;
        }
    }

    private void Awake()
    {
        // Forced again at runtime so a collider set up as solid still raises trigger callbacks.
        Collider2D trigger = GetComponent<Collider2D>();
        if (trigger != null)
        {
            trigger.isTrigger = true;
        }

        if (autoFindHandler && timeOfDayHandler == null)
        {
            timeOfDayHandler = FindObjectOfType<TimeOfDayHandler>();
        }
    }

    private void OnDisable()
    {
        // Only an active override is cleared; the count is zeroed so a later exit clamps at 0
        // through Mathf.Max.
        if (_playerOverlapCount > 0)
        {
            ClearOverride();
            _playerOverlapCount = 0;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsPlayer(other)) return;

        _playerOverlapCount++;
        if (_playerOverlapCount == 1)
        {
            ApplyOverride();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!IsPlayer(other)) return;

        _playerOverlapCount = Mathf.Max(0, _playerOverlapCount - 1);
        if (_playerOverlapCount == 0)
        {
            ClearOverride();
        }
    }

    private bool IsPlayer(Collider2D other)
    {
        // A collider counts as the player if its tag, its rigidbody's tag or a parent Character of
        // Player type matches, checked in that order.
        if (other.CompareTag(playerTag))
        {
            return true;
        }

        if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag(playerTag))
        {
            return true;
        }

        Character character = other.GetComponentInParent<Character>();
        return character != null && character.CharacterType == Character.CharacterTypes.Player;
    }

    private void ApplyOverride()
    {
        // Cached first, before any override is written, so the restore values are the untouched
        // ones.
        CacheLightState();

        // The intensity is only passed when overrideIntensity is on; otherwise the color-only
        // overload is used.
        if (timeOfDayHandler != null && overrideIntensity)
        {
            timeOfDayHandler.SetAmbientLightOverride(this, overrideColor, intensity);
        }
        else if (timeOfDayHandler != null)
        {
            timeOfDayHandler.SetAmbientLightOverride(this, overrideColor);
        }

        if (globalLight == null)
        {
            return;
        }

        // When the handler drives this light, direct writes are left to it.
        if (timeOfDayHandler != null && timeOfDayHandler.ControlsAmbientLight(globalLight))
        {
            return;
        }

        globalLight.color = overrideColor;
        if (overrideIntensity)
        {
            globalLight.intensity = intensity;
        }
    }

    private void ClearOverride()
    {
        if (timeOfDayHandler != null)
        {
            timeOfDayHandler.ClearAmbientLightOverride(this);
        }

        // Here the cache is dropped instead of restored, so the next ApplyOverride captures fresh
        // values.
        if (timeOfDayHandler != null && timeOfDayHandler.ControlsAmbientLight(globalLight))
        {
            _hasCachedLightState = false;
            return;
        }

        // Nothing is written back if no state was ever cached, for example when globalLight was
        // unassigned.
        if (globalLight == null || !_hasCachedLightState)
        {
            return;
        }

        globalLight.color = _cachedLightColor;
        globalLight.intensity = _cachedLightIntensity;
        _hasCachedLightState = false;
    }

    private void CacheLightState()
    {
        // First capture wins: a repeat call while cached keeps the original values.
        if (_hasCachedLightState || globalLight == null)
        {
            return;
        }

        _cachedLightColor = globalLight.color;
        _cachedLightIntensity = globalLight.intensity;
        _hasCachedLightState = true;
    }
}
