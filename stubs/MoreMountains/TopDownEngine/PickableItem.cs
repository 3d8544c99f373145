// Stand-in for MoreMountains.TopDownEngine.PickableItem (MoreMountains TopDownEngine, as edited by the game): a pickup a
// player character collects by walking into it. Marks itself picked, raises OnItemPicked and disables its object;
// SetPicked restores the picked state (from a save) without the event.
using System;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class PickableItem : MonoBehaviour
    {
        /// <summary>Raised when the item is picked.</summary>
        public event Action OnItemPicked;

        public bool IsPicked { get; protected set; }

        protected virtual void OnEnable()
        {
            IsPicked = false;
        }

        /// <summary>Picks the item when a player character enters.</summary>
        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (IsPicked || collider == null)
            {
                return;
            }
            Character character = collider.gameObject.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player)
            {
                return;
            }
            IsPicked = true;
            OnItemPicked?.Invoke();
            gameObject.SetActive(false);
        }

        /// <summary>Marks the item picked and disables it, without events.</summary>
        public virtual void SetPicked()
        {
            IsPicked = true;
            gameObject.SetActive(false);
        }
    }
}
