/*
 * While the player is in the attached Room, applies an ambient color override to TimeOfDayHandler,
 * with intensity optional, registered under this component. If the handler does not control
 * globalLight, the values are also written to that light directly. On exit or disable, the handler
 * override is cleared. A light this component wrote itself gets back the color and intensity
 * cached before the first apply. _applied makes apply and clear idempotent across enter events,
 * OnEnable and the Start delayed by one frame.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GallaTix.FuryCash.Gameplay.Level3
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Room))]
    public class Level3RoomLightOverride : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private TimeOfDayHandler timeOfDayHandler;
        /// <summary>
        /// The search runs only once, in Awake, and only when no handler is assigned.
        /// </summary>
        [SerializeField] private bool autoFindHandler = true;
        [SerializeField] private Light2D globalLight;

        [Header("Override")]
        [SerializeField] private Color overrideColor = Color.white;
        [SerializeField] private bool overrideIntensity = true;
        [SerializeField] private float intensity = 1f;

        private Room _room;
        private bool _applied;
        private bool _hasCachedLightState;
        private Color _cachedLightColor;
        private float _cachedLightIntensity;

        private void Reset()
        {
            _room = GetComponent<Room>();
        }

        private void Awake()
        {
            _room = GetComponent<Room>();
            if (autoFindHandler && timeOfDayHandler == null)
            {
                timeOfDayHandler = FindObjectOfType<TimeOfDayHandler>();
            }
        }

        private void OnEnable()
        {
            AddRoomListeners();
            if (_room != null && _room.CurrentRoom)
            {
                ApplyOverride();
            }
        }

        private void OnDisable()
        {
            RemoveRoomListeners();
            ClearOverride();
        }

        private System.Collections.IEnumerator Start()
        {
            yield return null;
            // Waits a frame so a room that became current during startup still gets the override.
            if (_room != null && _room.CurrentRoom && !_applied)
            {
                ApplyOverride();
            }
        }

        private void HandleRoomEntered()
        {
            ApplyOverride();
        }

        private void HandleRoomExited()
        {
            ClearOverride();
        }

        private void AddRoomListeners()
        {
            if (_room == null)
            {
                _room = GetComponent<Room>();
            }

            if (_room == null)
            {
                return;
            }

            _room.OnPlayerEntersRoomForTheFirstTime.AddListener(HandleRoomEntered);
            _room.OnPlayerEntersRoom.AddListener(HandleRoomEntered);
            _room.OnPlayerExitsRoom.AddListener(HandleRoomExited);
        }

        private void RemoveRoomListeners()
        {
            if (_room == null)
            {
                return;
            }

            _room.OnPlayerEntersRoomForTheFirstTime.RemoveListener(HandleRoomEntered);
            _room.OnPlayerEntersRoom.RemoveListener(HandleRoomEntered);
            _room.OnPlayerExitsRoom.RemoveListener(HandleRoomExited);
        }

        private void ApplyOverride()
        {
            if (_applied)
            {
                return;
            }

            // Caching happens before any change. CacheLightState skips when a cache is already
            // held, so the first saved state survives repeated applies.
            CacheLightState();

            if (timeOfDayHandler != null && overrideIntensity)
            {
                // This component is passed as the key, so ClearAmbientLightOverride(this) later
                // removes exactly this override.
                timeOfDayHandler.SetAmbientLightOverride(this, overrideColor, intensity);
            }
            else if (timeOfDayHandler != null)
            {
                timeOfDayHandler.SetAmbientLightOverride(this, overrideColor);
            }

            // Set even when there is no handler or light, so ClearOverride always runs to match an
            // apply.
            _applied = true;
            if (globalLight == null)
            {
                return;
            }

            // A light the handler controls is left to the handler, so it is not written from two
            // places.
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
            if (!_applied)
            {
                return;
            }

            if (timeOfDayHandler != null)
            {
                timeOfDayHandler.ClearAmbientLightOverride(this);
            }

            _applied = false;
            if (timeOfDayHandler != null && timeOfDayHandler.ControlsAmbientLight(globalLight))
            {
                // The handler owns this light, so the cache is dropped and the next apply captures
                // the state fresh.
                _hasCachedLightState = false;
                return;
            }

            // Nothing is restored without a light or a cached state.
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
            if (_hasCachedLightState || globalLight == null)
            {
                return;
            }

            _cachedLightColor = globalLight.color;
            _cachedLightIntensity = globalLight.intensity;
            _hasCachedLightState = true;
        }
    }
}
