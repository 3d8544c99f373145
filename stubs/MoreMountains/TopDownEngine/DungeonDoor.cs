// Stand-in for MoreMountains.TopDownEngine.DungeonDoor (MoreMountains TopDownEngine demo): a door that ToggleDoor opens
// or closes (closed at first), showing the matching object.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class DungeonDoor : MonoBehaviour
    {
        public enum DoorStates
        {
            Open,
            Closed
        }

        [Header("Door")]
        public GameObject OpenDoor;
        public GameObject ClosedDoor;

        public DoorStates CurrentState { get; protected set; }

        protected virtual void Awake()
        {
            SetState(DoorStates.Closed);
        }

        public virtual void ToggleDoor()
        {
            SetState(CurrentState == DoorStates.Open ? DoorStates.Closed : DoorStates.Open);
        }

        protected virtual void SetState(DoorStates state)
        {
            CurrentState = state;
            if (OpenDoor != null)
            {
                OpenDoor.SetActive(state == DoorStates.Open);
            }
            if (ClosedDoor != null)
            {
                ClosedDoor.SetActive(state == DoorStates.Closed);
            }
        }
    }
}
