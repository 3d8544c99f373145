// Stand-in for MoreMountains.TopDownEngine.Teleporter (MoreMountains TopDownEngine, as edited by the game): a zone that
// moves the player character inside it to its Destination teleporter (at once, frozen meanwhile), switching rooms. The
// sequence asks the faders with FaderID to fade to black at its start and back at its end (zero-length fades), so
// listeners of those fade events hear the jump. isActive is true while a character stands in it.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class Teleporter : ButtonActivated
    {
        [Header("Teleporter")]
        public Teleporter Destination;

        [Header("Rooms")]
        public Room CurrentRoom;
        public Room TargetRoom;

        [Header("Fade")]
        public int FaderID = 0;

        /// <summary>True while a character stands in the teleporter.</summary>
        public bool isActive;

        protected Character _player;
        protected readonly List<Transform> _ignoreList = new List<Transform>();

        public override void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider == null || _ignoreList.Contains(collider.transform))
            {
                return;
            }
            Character character = collider.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player)
            {
                return;
            }
            isActive = true;
            base.OnTriggerEnter2D(collider);
        }

        public override void OnTriggerExit2D(Collider2D collider)
        {
            if (collider == null)
            {
                return;
            }
            if (_ignoreList.Contains(collider.transform))
            {
                _ignoreList.Remove(collider.transform);
                return;
            }
            if (collider.gameObject == _collidingObject)
            {
                isActive = false;
            }
            base.OnTriggerExit2D(collider);
        }

        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            GameObject target = _collidingObject;
            if (target == null && LevelManager.HasInstance && LevelManager.Instance.Players.Count > 0)
            {
                target = LevelManager.Instance.Players[0].gameObject;
            }
            if (target == null)
            {
                return;
            }
            ActivateZone();
            Teleport(target);
        }

        /// <summary>Moves the object to the destination and runs the sequence around it.</summary>
        protected virtual void Teleport(GameObject collider)
        {
            if (Destination == null || collider == null)
            {
                return;
            }
            _player = collider.GetComponentInParent<Character>();
            if (_player != null)
            {
                _player.Freeze();
            }
            MMFadeInEvent.Trigger(0f, new MMTweenType(MMTween.MMTweenCurve.LinearTween), FaderID, true, transform.position);

            Transform moved = _player != null ? _player.transform : collider.transform;
            // The arriving object is ignored by the destination until it leaves it.
            if (!Destination._ignoreList.Contains(collider.transform))
            {
                Destination._ignoreList.Add(collider.transform);
            }
            moved.position = Destination.transform.position;

            if (CurrentRoom != null && CurrentRoom != TargetRoom)
            {
                CurrentRoom.PlayerExitsRoom();
            }
            if (TargetRoom != null)
            {
                TargetRoom.PlayerEntersRoom();
            }
            if (collider == _collidingObject)
            {
                _collidingObject = null;
                isActive = false;
                HidePrompt();
            }
            SequenceEnd(collider);
        }

        protected virtual void SequenceEnd(GameObject collider)
        {
            if (_player != null)
            {
                _player.UnFreeze();
            }
            MMFadeOutEvent.Trigger(0f, new MMTweenType(MMTween.MMTweenCurve.LinearTween), FaderID, true, Destination != null ? Destination.transform.position : transform.position);
        }
    }
}
