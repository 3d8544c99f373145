// Stand-in for MoreMountains.TopDownEngine.Room (MoreMountains TopDownEngine): an area of the level. Knows whether the
// player is in it and raises its enter (first time too) and exit events; RefreshActiveRoom picks the room whose
// collider holds a position.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    /// <summary>
    /// Enabled rooms sit in a static list. RefreshActiveRoom takes the first listed room whose
    /// collider bounds hold the position in x and y, with z ignored. It makes every other current
    /// room exit, then enters the found room unless it is already current. The first-time event
    /// fires once per instance, since _roomVisited is never cleared.
    /// </summary>
    public class Room : MonoBehaviour
    {
        [Header("State")]
        public bool CurrentRoom = false;

        [Header("Events")]
        public UnityEvent OnPlayerEntersRoomForTheFirstTime = new UnityEvent();
        public UnityEvent OnPlayerEntersRoom = new UnityEvent();
        public UnityEvent OnPlayerExitsRoom = new UnityEvent();

        protected static readonly List<Room> _rooms = new List<Room>();

        protected Collider2D _roomCollider2D;
        protected bool _roomVisited;

        protected virtual void Awake()
        {
            _roomCollider2D = GetComponent<Collider2D>();
        }

        protected virtual void OnEnable()
        {
            _rooms.RemoveAll(room => room == null);
            if (!_rooms.Contains(this))
            {
                _rooms.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            _rooms.Remove(this);
        }

        public virtual void PlayerEntersRoom()
        {
            CurrentRoom = true;
            if (!_roomVisited)
            {
                _roomVisited = true;
                OnPlayerEntersRoomForTheFirstTime?.Invoke();
            }
            OnPlayerEntersRoom?.Invoke();
        }

        public virtual void PlayerExitsRoom()
        {
            CurrentRoom = false;
            OnPlayerExitsRoom?.Invoke();
        }

        /// <summary>True when the position lies inside the room's collider (x and y).</summary>
        public virtual bool Contains(Vector3 position)
        {
            if (_roomCollider2D == null)
            {
                return false;
            }
            Bounds bounds = _roomCollider2D.bounds;
            return position.x >= bounds.min.x && position.x <= bounds.max.x && position.y >= bounds.min.y && position.y <= bounds.max.y;
        }

        /// <summary>Makes the room holding the position the current one (entering it) and leaves the others.</summary>
        public static void RefreshActiveRoom(Vector3 position)
        {
            _rooms.RemoveAll(room => room == null);
            Room found = null;
            foreach (Room room in _rooms)
            {
                if (room.Contains(position))
                {
                    found = room;
                    break;
                }
            }
            foreach (Room room in _rooms.ToArray())
            {
                if (room != found && room.CurrentRoom)
                {
                    room.PlayerExitsRoom();
                }
            }
            if (found != null && !found.CurrentRoom)
            {
                found.PlayerEntersRoom();
            }
        }

        protected virtual bool IsPlayer(Collider2D collider)
        {
            if (collider == null)
            {
                return false;
            }
            Character character = collider.GetComponentInParent<Character>();
            return character != null && character.CharacterType == Character.CharacterTypes.Player;
        }

        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (IsPlayer(collider) && !CurrentRoom)
            {
                PlayerEntersRoom();
            }
        }

        public virtual void OnTriggerExit2D(Collider2D collider)
        {
            if (IsPlayer(collider) && CurrentRoom)
            {
                PlayerExitsRoom();
            }
        }
    }
}
