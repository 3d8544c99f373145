/*
 * Extends the blob shadow with day/night and indoor behaviour. In play mode it listens for
 * time-of-day and player-in-room events and tweens the shadow renderer's alpha toward a target
 * derived from both flags. The tween changes only the renderer color; shadowAlpha keeps the day
 * value set in Awake.
 */
using MoreMountains.Tools;
using UnityEngine;

[ExecuteAlways]
public class CharacterBlobShadow : BlobShadow, MMEventListener<TimeOfDayEvent> , MMEventListener<PlayerOnRoomEvent>
{
    [Header("Day/Night Settings")]
    [SerializeField] protected float dayAlpha = 0.35f;
    [SerializeField] protected float nightAlpha = 0.05f;
    [SerializeField] protected float fadeDuration = 1.5f;

    protected bool _isDay = true;
    protected bool _onRoom = false;

    protected override void Awake()
    {
        // Set before base.Awake so a shadow created there starts at the day alpha.
        shadowAlpha = dayAlpha;
        base.Awake();
    }

    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        // Any time of day other than Day counts as night.
        _isDay = eventType.EventType == TimeOfDay.Day;
        FadeShadow();
    }

    public void OnMMEvent(PlayerOnRoomEvent eventType)
    {
        _onRoom = eventType.playerOnRoom;
        FadeShadow();
    }

    protected virtual void FadeShadow()
    {
        if (_shadowRenderer == null)
        {
            return;
        }

        // Being in a room overrides time of day. With defaults, room gives 0.175, day 0.35 and
        // night 0.05.
        var targetAlpha = _onRoom ? dayAlpha * 0.5f : (_isDay ? dayAlpha : nightAlpha);
        
        // The tween is attached to the shadow object and starts from the renderer's current alpha,
        // so a new fade begins wherever the previous one left it.
        LeanTween.value(_shadowObject, _shadowRenderer.color.a, targetAlpha, fadeDuration)
            .setOnUpdate((float val) => {
                if (_shadowRenderer != null)
                {
                    _shadowRenderer.color = new Color(shadowColor.r, shadowColor.g, shadowColor.b, val);
                }
            }
        );
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Only play-mode instances subscribe, and OnDisable unsubscribes under the same condition.
        if (Application.isPlaying)
        {
            this.MMEventStartListening<TimeOfDayEvent>();
            this.MMEventStartListening<PlayerOnRoomEvent>();
        }
    }

    protected override void OnDisable()
    {
        if (Application.isPlaying)
        {
            this.MMEventStopListening<TimeOfDayEvent>();
            this.MMEventStopListening<PlayerOnRoomEvent>();
        }
        base.OnDisable();
    }
}
