/*
 * Registers this room's configured currency with the scene's LevelCurrencyContextController while
 * the player is inside the attached Room, and withdraws it when the player leaves or the component
 * is disabled. Room enter and exit events call RegisterCurrencySource and
 * UnregisterCurrencySource. OnEnable and a Start delayed by one frame also register when the room
 * is already current. The _registered flag turns repeat calls into no-ops.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.Level3
{
    /// <summary>
    /// Per-room currency context. A room with no binding leaves the current wallet unchanged.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Room))]
    public class Level3CurrencyRoomBinding : MonoBehaviour
    {
        [SerializeField] private MoneyType currency;
        /// <summary>
        /// Passed straight to EnterCurrencySource, where it only matters when currency is Orc and
        /// the controller has not seen this binding before.
        /// </summary>
        [SerializeField] private bool convertCommonWalletOnOrcEntry = true;

        private Room _room;
        private bool _registered;

        private void Awake()
        {
            _room = GetComponent<Room>();
        }

        private void OnEnable()
        {
            AddRoomListeners();
            if (_room != null && _room.CurrentRoom)
            {
                RegisterCurrencySource();
            }
        }

        private void OnDisable()
        {
            RemoveRoomListeners();
            UnregisterCurrencySource();
        }

        /// <summary>
        /// Waits one frame and retries. If no enabled controller existed during OnEnable,
        /// _registered stayed false, and this second attempt can still register.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            yield return null;
            if (_room != null && _room.CurrentRoom)
            {
                RegisterCurrencySource();
            }
        }

        private void Reset()
        {
            _room = GetComponent<Room>();
        }

        private void HandleRoomEntered()
        {
            RegisterCurrencySource();
        }

        private void HandleRoomExited()
        {
            UnregisterCurrencySource();
        }

        private void RegisterCurrencySource()
        {
            if (_registered)
            {
                return;
            }

            var context = LevelCurrencyContextController.Instance;
            context?.EnterCurrencySource(this, currency, convertCommonWalletOnOrcEntry);
            // Set from HasActiveInstance rather than to true. With no enabled controller the
            // binding counts as unregistered, so a later enter event or Start tries again.
            _registered = LevelCurrencyContextController.HasActiveInstance;
        }

        private void UnregisterCurrencySource()
        {
            if (!_registered)
            {
                return;
            }

            var context = LevelCurrencyContextController.Instance;
            context?.ExitCurrencySource(this);
            // Cleared even when Instance is null, so a missing controller cannot leave the binding
            // stuck as registered.
            _registered = false;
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
            // First-time and repeat entry both call the same handler. If both fire for one entry,
            // the _registered guard makes the second call do nothing.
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
    }
}
