// Stand-in for MoreMountains.TopDownEngine.PickableItem (MoreMountains TopDownEngine, as edited by the game): a pickup a
// player character collects by walking into it. Marks itself picked, raises OnItemPicked and disables its object;
// SetPicked restores the picked state (from a save) without the pick effects.
using System;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class PickableItem : MonoBehaviour
    {
        [Header("Pickable Item")]
        public MMFeedbacks PickedMMFeedbacks;
        public bool DisableObjectOnPick = true;
        public bool PickableByPlayers = true;
        public bool PickableByNonPlayers = false;

        /// <summary>Raised when the item is picked.</summary>
        public event Action OnItemPicked;

        public bool IsPicked { get; protected set; }

        protected GameObject _collidingObject;
        protected Character _character;

        protected virtual void OnEnable()
        {
            IsPicked = false;
        }

        /// <summary>Picks the item when a character allowed to pick it enters.</summary>
        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider == null)
            {
                return;
            }
            PickItem(collider.gameObject);
        }

        /// <summary>Picks the item for the given object if allowed.</summary>
        public virtual void PickItem(GameObject picker)
        {
            if (IsPicked || picker == null)
            {
                return;
            }
            _collidingObject = picker;
            _character = picker.GetComponentInParent<Character>();
            if (!CheckIfPickable())
            {
                return;
            }
            IsPicked = true;
            if (PickedMMFeedbacks != null)
            {
                PickedMMFeedbacks.PlayFeedbacks(transform.position);
            }
            Pick(picker);
            OnItemPicked?.Invoke();
            if (DisableObjectOnPick)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>Marks the item picked and disables it, without effects or events.</summary>
        public virtual void SetPicked()
        {
            IsPicked = true;
            if (DisableObjectOnPick)
            {
                gameObject.SetActive(false);
            }
            IsPicked = true;
        }

        protected virtual bool CheckIfPickable()
        {
            if (_character == null)
            {
                return PickableByNonPlayers;
            }
            if (_character.CharacterType == Character.CharacterTypes.Player)
            {
                return PickableByPlayers;
            }
            return PickableByNonPlayers;
        }

        /// <summary>What picking does besides the common part.</summary>
        protected virtual void Pick(GameObject picker)
        {
        }
    }
}
