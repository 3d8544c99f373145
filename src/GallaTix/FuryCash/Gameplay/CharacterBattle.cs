/*
 * A TopDown Engine character ability that turns an attack or interact press into one of three
 * actions: picking up the item the interact sensor has found, using nearby interactors, or a short
 * melee swing. A swing first faces the character along movement input or else toward the
 * best-scored enemy nearby. It then moves the damage sensor to its anchor, enables it and damages
 * whatever it already overlaps. ProcessAbility keeps that facing each frame and switches the
 * sensor off when the attack duration has passed. Fade-in and fade-out events switch the linked
 * input manager's detection off and on.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections.Generic;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class CharacterBattle : CharacterAbility, MMEventListener<MMFadeInEvent>, MMEventListener<MMFadeOutEvent>
    {
        /// <summary>
        /// Seconds a swing lasts; ProcessAbility compares attackingTime against it to end the swing
        /// and switch the damage sensor off.
        /// </summary>
        [SerializeField] float _attackDuration = .3f;

        [Header("Audio Effects")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip audioClip;

        [Header("Settings")]
        [SerializeField] AnimationParameterSO _fightParameterName;
        /// <summary>
        /// Radius of the circle around the character that HandleInput searches for dialogue zones
        /// and interactors when no item picker is remembered.
        /// </summary>
        [SerializeField] float _radiusDetection;

        [Header("Colliders")]
        [SerializeField] PhysicsEventSensor2D damageCollider;
        /// <summary>
        /// Reports entries and exits to InteractableObjectDetection, which tracks the ItemPicker
        /// the character is standing on.
        /// </summary>
        [SerializeField] PhysicsEventSensor2D objectInteractableCollider;
        /// <summary>
        /// World point the damage sensor is snapped to each time RefreshAttackColliderPosition
        /// runs.
        /// </summary>
        [SerializeField] Transform attackColliderAnchor;

        [Header("Auto Face Attack Target")]
        [SerializeField] bool autoFaceEnemyOnAttack = true;
        [SerializeField] float autoFaceEnemyRadius = 1.25f;
        /// <summary>
        /// The default mask selects only layer 13 for the auto-face search.
        /// </summary>
        [SerializeField] LayerMask autoFaceEnemyMask = 1 << 13;
        /// <summary>
        /// FindAutoFaceTarget uses this weight for the direction penalty when movement input is
        /// present, and currentFacingBias when it is not.
        /// </summary>
        [SerializeField] float inputDirectionBias = .75f;
        [SerializeField] float currentFacingBias = .25f;
        /// <summary>
        /// Subtracted from the score of the target chosen on the previous auto-face, so the
        /// character tends to keep the same enemy when two are nearly equal.
        /// </summary>
        [SerializeField] float retainedTargetBias = .35f;

        /// <summary>
        /// Damage dealt per hit. It stays 0 until ChangeDamageDoneByWeapon sets it.
        /// </summary>
        public float DamageLevel { get; private set; }

        private Collider2D _collider;

        protected int _fightAnimationParameter;
        private float attackingTime;
        private bool _isAttacking;
        private ItemPicker _itemPicker;
        private bool _missingInputManagerWarningLogged;
        private CharacterOrientation2D _characterOrientation2D;
        private CharacterOrientation2DWeaponHandler _weaponOrientation2D;
        /// <summary>
        /// The target and direction chosen at the last swing. _hasAutoFaceDirection tells
        /// ProcessAbility to re-apply _autoFaceDirection on every frame until the swing ends.
        /// </summary>
        private Transform _autoFaceTarget;
        private Character.FacingDirections _autoFaceDirection;
        private bool _hasAutoFaceDirection;


        public override void ForceInitialization()
        {
            base.ForceInitialization();
        }

        protected override void Awake()
        {
            base.Awake();
            // The damage sensor's object starts inactive so nothing is hit before the first swing.
            damageCollider.OnTrigger += TryDamageEnemy;
            damageCollider.gameObject.SetActive(false);
            objectInteractableCollider.OnTrigger += InteractableObjectDetection;
            _collider = GetComponent<Collider2D>();
            // These lookups give null if _character is not set yet. AutoFaceEnemyBeforeAttack,
            // ApplyLockedAutoFaceDirection and RefreshAttackColliderPosition retry them when they
            // are null.
            _characterOrientation2D = _character?.FindAbility<CharacterOrientation2D>();
            _weaponOrientation2D = _character?.FindAbility<CharacterOrientation2DWeaponHandler>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Listening begins on enable and stops in OnDisable, so the fade handlers only act
            // while the ability is enabled.
            this.MMEventStartListening<MMFadeInEvent>();
            this.MMEventStartListening<MMFadeOutEvent>();
        }

        /// <summary>
        /// On entry it deactivates the damage sensor's object and remembers the entered object's
        /// ItemPicker, if it has one. Any exit event clears the remembered picker, whichever object
        /// left.
        /// </summary>
        private void InteractableObjectDetection(bool isInside, GameObject interactable)
        {
            if (isInside)
            {
                damageCollider.gameObject.SetActive(false);
                if (interactable.TryGetComponent<ItemPicker>(out ItemPicker itemPicker))
                {
                    _itemPicker = itemPicker;
                }
            }
            else if (_itemPicker != null)
            {
                _itemPicker = null;
            }
        }

        /// <summary>
        /// Only entry events with a non-null object are handled. It tries DamageOnTouch first, then
        /// IA_BasicEnemy, each on the object, its parents or its children, and then a GunnerEnemy
        /// on the object itself. Only the first match takes DamageLevel, so an object with several
        /// of these is hit once.
        /// </summary>
        private void TryDamageEnemy(bool isInside, GameObject enemy)
        {
            if (!isInside || enemy == null)
            {
                return;
            }

            if (TryGetComponentInHierarchy(enemy, out DamageOnTouch damageOnTouch))
            {
                damageOnTouch.SelfDamage(DamageLevel, _controller2D);
                Debug.Log($"Enemy '{enemy.name}' is damaged in {DamageLevel} points");
            }
            else if (TryGetComponentInHierarchy(enemy, out IA_BasicEnemy basicEnemy))
            {
                basicEnemy.GetDamaged(DamageLevel, _controller2D);
                Debug.Log($"Enemy '{enemy.name}' is damaged in {DamageLevel} points");
            }
            else if (TryGetDamageableGunnerEnemy(enemy, out GunnerEnemy gunnerEnemy))
            {
                gunnerEnemy.GetDamaged(DamageLevel);
                Debug.Log($"Enemy '{enemy.name}' is damaged in {DamageLevel} points");
            }
        }

        protected override void InitializeAnimatorParameters()
        {
            base.InitializeAnimatorParameters();
        }

        /// <summary>
        /// Acts only when the ability is authorized and attack input went down this frame. A
        /// remembered item picker takes priority. If its LootDropBounce is still locked, the press
        /// does nothing; otherwise the picker, and any PickableItem on it, get a simulated trigger
        /// entry with the character's collider. Without a picker, every unused interactor within
        /// _radiusDetection is triggered. The swing happens only if none was triggered and no
        /// DialogueZone is in range.
        /// </summary>
        protected override void HandleInput()
        {
            base.HandleInput();

            if (!AbilityAuthorized)
            {
                return;
            }

            if (AttackInputDown())
            {
                if (_itemPicker != null)
                {
                    if (_itemPicker.TryGetComponent<LootDropBounce>(out LootDropBounce lootDrop) && !lootDrop.IsPickupUnlocked)
                    {
                        return;
                    }

                    _itemPicker.OnTriggerEnter2D(_collider);
                    if (_itemPicker.TryGetComponent<PickableItem>(out PickableItem item))
                    {
                        item.OnTriggerEnter2D(_collider);
                    }
                }
                else
                {
                    bool focusInteractable = true;
                    // No layer mask is passed, so colliders on every layer within the radius are
                    // checked, including the character's own.
                    Collider2D[] colliders = new List<Collider2D>(Physics2D.OverlapCircleAll(transform.position, _radiusDetection)).ToArray();
                    foreach (Collider2D collider in colliders)
                    {
                        if (collider.TryGetComponent(out DialogueZone _))
                        {
                            focusInteractable = false;
                        }

                        if (TryGetInteractor(collider.gameObject, out IInteractor interactable) && !interactable.IsUsed)
                        {
                            interactable.Interact();
                            focusInteractable = false;
                        }
                    }

                    if (focusInteractable)
                    {
                        // Facing is decided before the sensor is placed, because its anchor
                        // position depends on the facing. The timer is reset and the sensor
                        // enabled before TryDamageOverlappingTargets, so targets already inside
                        // the sensor are hit on this frame.
                        AutoFaceEnemyBeforeAttack();
                        RefreshAttackColliderPosition();
                        attackingTime = 0;
                        _isAttacking = true;
                        damageCollider.SetEnabled(true);
                        TryDamageOverlappingTargets();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the interact button, the shoot button or the shoot axis is in
        /// ButtonDown state this frame. It returns false when no input manager is set, so such a
        /// character never attacks or interacts.
        /// </summary>
        private bool AttackInputDown()
        {
            if (_inputManager == null)
            {
                return false;
            }
            return IsButtonDown(_inputManager.InteractButton) || IsButtonDown(_inputManager.ShootButton) || _inputManager.ShootAxis == MMInput.ButtonStates.ButtonDown;
        }

        private static bool IsButtonDown(MMInput.IMButton button)
        {
            return button != null && button.State.CurrentState == MMInput.ButtonStates.ButtonDown;
        }

        /// <summary>
        /// Search order is the object itself, then its parents, then its children; the first hit
        /// wins. A null target returns false with component null.
        /// </summary>
        private static bool TryGetComponentInHierarchy<T>(GameObject target, out T component) where T : Component
        {
            component = null;
            if (target == null)
            {
                return false;
            }

            if (target.TryGetComponent(out component))
            {
                return true;
            }

            component = target.GetComponentInParent<T>();
            if (component != null)
            {
                return true;
            }

            component = target.GetComponentInChildren<T>();
            return component != null;
        }

        /// <summary>
        /// Same self, parents, children search as TryGetComponentInHierarchy, for the IInteractor
        /// interface.
        /// </summary>
        private static bool TryGetInteractor(GameObject target, out IInteractor interactor)
        {
            interactor = null;
            if (target == null)
            {
                return false;
            }

            interactor = target.GetComponent<IInteractor>();
            if (interactor != null)
            {
                return true;
            }

            interactor = target.GetComponentInParent<IInteractor>();
            if (interactor != null)
            {
                return true;
            }

            interactor = target.GetComponentInChildren<IInteractor>();
            return interactor != null;
        }

        /// <summary>
        /// Movement input past the dead zone wins: the character faces that way and the remembered
        /// target is forgotten. Otherwise it faces the best target from FindAutoFaceTarget. When no
        /// target is found, or the target sits on the character's exact position, facing and
        /// _hasAutoFaceDirection are left unchanged.
        /// </summary>
        private void AutoFaceEnemyBeforeAttack()
        {
            if (!autoFaceEnemyOnAttack)
            {
                return;
            }

            if (_characterOrientation2D == null)
            {
                _characterOrientation2D = _character?.FindAbility<CharacterOrientation2D>();
            }

            if (_characterOrientation2D == null)
            {
                return;
            }

            if (TryGetInputDirection(out Vector2 inputDirection))
            {
                _autoFaceTarget = null;
                _autoFaceDirection = GetFacingDirection(inputDirection);
                _hasAutoFaceDirection = true;
                _characterOrientation2D.Face(_autoFaceDirection);
                RefreshAttackColliderPosition();
                return;
            }

            Transform target = FindAutoFaceTarget();
            if (target == null)
            {
                return;
            }

            Vector2 directionToTarget = target.position - transform.position;
            if (directionToTarget.sqrMagnitude <= Mathf.Epsilon)
            {
                return;
            }

            _autoFaceTarget = target;
            _autoFaceDirection = GetFacingDirection(directionToTarget);
            _hasAutoFaceDirection = true;
            _characterOrientation2D.Face(_autoFaceDirection);
            RefreshAttackColliderPosition();
        }

        /// <summary>
        /// Each candidate's score is its distance, plus (1 − dot(preferred direction, direction to
        /// candidate)) times the bias, minus retainedTargetBias if it was the last target. The
        /// lowest score wins. Example with the character facing East, no input and bias 0.25: an
        /// enemy at (1, 0) scores 1 + 0 = 1, and one at (0, 0.8) scores 0.8 + 0.25 = 1.05, so East
        /// wins. If the second was the last target, it scores 1.05 − 0.35 = 0.70 and is kept.
        /// </summary>
        private Transform FindAutoFaceTarget()
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, autoFaceEnemyRadius, autoFaceEnemyMask);
            Transform target = null;
            float bestScore = float.MaxValue;
            Vector2 preferredDirection = GetPreferredDirection(out bool hasInputDirection);

            foreach (Collider2D collider in colliders)
            {
                if (collider == null || !collider.enabled || collider.gameObject == gameObject)
                {
                    continue;
                }

                Transform candidate = GetEnemyTargetTransform(collider.gameObject);
                if (candidate == null)
                {
                    continue;
                }

                Vector2 candidateDelta = candidate.position - transform.position;
                float sqrDistance = candidateDelta.sqrMagnitude;
                // A candidate at the character's own position has no direction, and dividing by
                // its zero distance would fail, so it is skipped.
                if (sqrDistance <= Mathf.Epsilon)
                {
                    continue;
                }

                float distance = Mathf.Sqrt(sqrDistance);
                Vector2 candidateDirection = candidateDelta / distance;
                float directionBias = hasInputDirection ? inputDirectionBias : currentFacingBias;
                float directionPenalty = (1f - Vector2.Dot(preferredDirection, candidateDirection)) * directionBias;
                float retainedTargetReward = candidate == _autoFaceTarget ? retainedTargetBias : 0f;
                float score = distance + directionPenalty - retainedTargetReward;

                if (score < bestScore)
                {
                    bestScore = score;
                    target = candidate;
                }
            }

            return target;
        }

        /// <summary>
        /// Maps a collider to the transform to face, or null. A collider in a GunnerEnemy hierarchy
        /// counts only if TryGetDamageableGunnerEnemy accepts that collider's own object; child
        /// colliders of a gunner give null, and no other rule is tried. Otherwise the rules are
        /// tried in order: the object tagged Enemy, the nearest IA_BasicEnemy above it, an
        /// Enemy-tagged DamageOnTouch above it, then the nearest Enemy-tagged ancestor.
        /// </summary>
        private Transform GetEnemyTargetTransform(GameObject candidate)
        {
            if (candidate == null)
            {
                return null;
            }

            if (candidate.GetComponentInParent<GunnerEnemy>() != null)
            {
                return TryGetDamageableGunnerEnemy(candidate, out GunnerEnemy gunnerEnemy) ? gunnerEnemy.transform : null;
            }

            if (candidate.CompareTag("Enemy"))
            {
                return candidate.transform;
            }

            IA_BasicEnemy basicEnemy = candidate.GetComponentInParent<IA_BasicEnemy>();
            if (basicEnemy != null)
            {
                return basicEnemy.transform;
            }

            DamageOnTouch damageOnTouch = candidate.GetComponentInParent<DamageOnTouch>();
            if (damageOnTouch != null && damageOnTouch.CompareTag("Enemy"))
            {
                return damageOnTouch.transform;
            }

            Transform current = candidate.transform;
            while (current != null)
            {
                if (current.CompareTag("Enemy"))
                {
                    return current;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Rejects objects carrying a GunnerDetectionZone2D. It requires the Enemy tag or a Health,
        /// and then a GunnerEnemy on that same object, not on a parent.
        /// </summary>
        private bool TryGetDamageableGunnerEnemy(GameObject candidate, out GunnerEnemy gunnerEnemy)
        {
            gunnerEnemy = null;

            if (candidate == null || candidate.GetComponent<GunnerDetectionZone2D>() != null)
            {
                return false;
            }

            if (!candidate.CompareTag("Enemy") && candidate.GetComponent<Health>() == null)
            {
                return false;
            }

            gunnerEnemy = candidate.GetComponent<GunnerEnemy>();
            return gunnerEnemy != null;
        }

        /// <summary>
        /// Returns the normalized movement input when present. Otherwise it returns the current
        /// facing as a unit vector, or East when there is no orientation ability.
        /// </summary>
        private Vector2 GetPreferredDirection(out bool hasInputDirection)
        {
            hasInputDirection = false;

            if (TryGetInputDirection(out Vector2 inputDirection))
            {
                hasInputDirection = true;
                return inputDirection;
            }

            Character.FacingDirections facingDirection = _characterOrientation2D != null ? _characterOrientation2D.CurrentFacingDirection : Character.FacingDirections.East;
            return FacingDirectionToVector(facingDirection);
        }

        /// <summary>
        /// Compares squared lengths against the input manager's dead zone. With a Threshold of
        /// (0.1, 0.4) the limit is 0.17, so input (0.3, 0.2), which squares to 0.13, gives no
        /// direction.
        /// </summary>
        private bool TryGetInputDirection(out Vector2 inputDirection)
        {
            inputDirection = Vector2.zero;

            if (_inputManager == null)
            {
                return false;
            }

            Vector2 primaryMovement = _inputManager.PrimaryMovement;
            if (primaryMovement.sqrMagnitude <= _inputManager.Threshold.sqrMagnitude)
            {
                return false;
            }

            inputDirection = primaryMovement.normalized;
            return true;
        }

        /// <summary>
        /// The larger axis decides, and ties go horizontal. (0.5, −0.5) gives East, (−0.3, 0.6)
        /// gives North, and a zero vector gives West.
        /// </summary>
        private static Character.FacingDirections GetFacingDirection(Vector2 direction)
        {
            if (Mathf.Abs(direction.y) > Mathf.Abs(direction.x))
            {
                return direction.y > 0 ? Character.FacingDirections.North : Character.FacingDirections.South;
            }

            return direction.x > 0 ? Character.FacingDirections.East : Character.FacingDirections.West;
        }

        /// <summary>
        /// Any value other than North, South or West maps to East.
        /// </summary>
        private static Vector2 FacingDirectionToVector(Character.FacingDirections facingDirection)
        {
            switch (facingDirection)
            {
                case Character.FacingDirections.North:
                    return Vector2.up;
                case Character.FacingDirections.South:
                    return Vector2.down;
                case Character.FacingDirections.West:
                    return Vector2.left;
                default:
                    return Vector2.right;
            }
        }

        /// <summary>
        /// Runs TryDamageEnemy, as if on a trigger entry, for every collider the damage sensor
        /// overlaps right now, except the character's own object. It does nothing if the sensor or
        /// its Collider2D is missing.
        /// </summary>
        private void TryDamageOverlappingTargets()
        {
            if (damageCollider == null)
            {
                return;
            }

            Collider2D attackCollider = damageCollider.GetComponent<Collider2D>();
            if (attackCollider == null)
            {
                return;
            }

            // OverlapCollider fills at most the array length, so any overlaps past 24 are not hit
            // here. The filter includes triggers and sets no layer mask.
            Collider2D[] overlaps = new Collider2D[24];
            ContactFilter2D contactFilter = new ContactFilter2D
            {
                useTriggers = true
            };
            int count = attackCollider.OverlapCollider(contactFilter, overlaps);

            for (int i = 0; i < count; i++)
            {
                Collider2D overlap = overlaps[i];
                if (overlap == null || overlap.gameObject == gameObject)
                {
                    continue;
                }

                TryDamageEnemy(true, overlap.gameObject);
            }
        }

        /// <summary>
        /// While a swing is active, it re-applies the locked facing and adds the frame time.
        /// Example: with _attackDuration 0.3 at 60 frames per second, the sensor stays on for about
        /// 18 frames, then the swing ends and the lock is released.
        /// </summary>
        public override void ProcessAbility()
        {
            base.ProcessAbility();

            if (_isAttacking)
            {
                ApplyLockedAutoFaceDirection();
                attackingTime += Time.deltaTime;
                if (attackingTime >= _attackDuration)
                {
                    _isAttacking = false;
                    _hasAutoFaceDirection = false;
                    damageCollider.SetEnabled(false);
                }
            }
        }

        /// <summary>
        /// Reasserts the direction chosen at swing start on every frame of the swing, and moves the
        /// sensor with it.
        /// </summary>
        private void ApplyLockedAutoFaceDirection()
        {
            if (!_hasAutoFaceDirection)
            {
                return;
            }

            if (_characterOrientation2D == null)
            {
                _characterOrientation2D = _character?.FindAbility<CharacterOrientation2D>();
            }

            if (_characterOrientation2D == null)
            {
                return;
            }

            _characterOrientation2D.Face(_autoFaceDirection);
            RefreshAttackColliderPosition();
        }

        /// <summary>
        /// The weapon handler repositions the weapon first, then the sensor is snapped to the
        /// anchor's world position. If the sensor or the anchor is missing, the sensor stays where
        /// it is.
        /// </summary>
        private void RefreshAttackColliderPosition()
        {
            if (_weaponOrientation2D == null)
            {
                _weaponOrientation2D = _character?.FindAbility<CharacterOrientation2DWeaponHandler>();
            }

            _weaponOrientation2D?.RefreshWeaponPosition();

            if (damageCollider == null || attackColliderAnchor == null)
            {
                return;
            }

            damageCollider.transform.position = attackColliderAnchor.position;
        }


        public override void UpdateAnimator()
        {
            base.UpdateAnimator();
        }

        /// <summary>
        /// Linear search of the animator controller's clips by name. It returns the first matching
        /// index, or −1 if none matches.
        /// </summary>
        private int GetAnimationIndex(string animationName)
        {
            for (int i = 0; i < _animator.runtimeAnimatorController.animationClips.Length; i++)
            {
                if (_animator.runtimeAnimatorController.animationClips[i].name == animationName)
                {
                    return i;
                }
            }

            return -1;
        }

        public void ChangeDamageDoneByWeapon(float newDamage)
        {
            DamageLevel = newDamage;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening<MMFadeInEvent>();
            this.MMEventStopListening<MMFadeOutEvent>();
        }

        /// <summary>
        /// A fade-in switches off input detection on the linked input manager, and the matching
        /// fade-out switches it back on. If no input manager can be found, the event is ignored.
        /// </summary>
        public void OnMMEvent(MMFadeInEvent eventType)
        {
            if (!TryResolveInputManager())
            {
                return;
            }

            _inputManager.InputDetectionActive = false;
        }

        public void OnMMEvent(MMFadeOutEvent eventType)
        {
            if (!TryResolveInputManager())
            {
                return;
            }

            _inputManager.InputDetectionActive = true;
        }

        /// <summary>
        /// Resolves the input manager lazily from the owning Character's LinkedInputManager,
        /// finding the Character in parents if needed. The warning is logged once per component.
        /// </summary>
        private bool TryResolveInputManager()
        {
            if (_inputManager != null)
            {
                return true;
            }

            if (_character == null)
            {
                _character = GetComponentInParent<Character>();
            }

            if (_character != null)
            {
                _inputManager = _character.LinkedInputManager;
            }

            if (_inputManager != null)
            {
                return true;
            }

            if (!_missingInputManagerWarningLogged)
            {
                Debug.LogWarning($"CharacterBattle on {name} received a fade event before an input manager was assigned. The event was ignored.", this);
                _missingInputManagerWarningLogged = true;
            }

            return false;
        }
    }
}
