/*
 * Vibrates when the player's Health reports a hit, scaling the strength by the damage taken and
 * limiting how often it repeats. If no Health is assigned it looks on this object and then on its
 * parents, and it subscribes to OnHit only while enabled. HandleHit returns early when haptics are
 * off, when the hit did no damage, or when the cooldown has not yet passed.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

public class PlayerHitHapticFeedback : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private Health health;

    [Header("Settings")]
    [SerializeField] private float cooldown = 0.2f;
    [SerializeField] private float referenceDamage = 20f;
    [SerializeField, Range(0f, 2f)] private float minIntensity = 0.85f;
    [SerializeField, Range(0f, 2f)] private float maxIntensity = 1.35f;
    [SerializeField] private bool ignoreZeroDamageHits = true;

    /// <summary>
    /// Starts far in the past, so the cooldown never blocks the first hit.
    /// </summary>
    private float _lastFeedbackTime = -999f;

    private void Awake()
    {
        if(health == null)
        {
            health = GetComponent<Health>();
            if (health == null)
            {
                health = GetComponentInParent<Health>();
            }
        }
    }

    private void OnEnable()
    {
        MobileHaptics.EnsureInitialized();

        if(health != null)
        {
            health.OnHit += HandleHit;
        }
    }

    private void OnDisable()
    {
        if(health != null)
        {
            health.OnHit -= HandleHit;
        }
    }

    private void HandleHit()
    {
        if(!MobileHaptics.IsEnabled)
        {
            return;
        }

        if(ignoreZeroDamageHits && health != null && health.LastDamage <= 0f)
        {
            return;
        }

        // Unscaled time keeps the cooldown running while the game is paused or slowed.
        float now = Time.unscaledTime;
        if(now - _lastFeedbackTime < cooldown)
        {
            return;
        }

        float intensity = 1f;
        if(health != null && referenceDamage > 0f)
        {
            // Damage is taken as a fraction of referenceDamage, capped at 1: with the defaults, 10
            // damage gives Lerp(0.85, 1.35, 0.5) = 1.1, and 40 damage gives 1.35.
            intensity = Mathf.Lerp(minIntensity, maxIntensity, Mathf.Clamp01(health.LastDamage / referenceDamage));
        }

        MobileHaptics.PlayPlayerHit(intensity);
        _lastFeedbackTime = now;
    }
}
