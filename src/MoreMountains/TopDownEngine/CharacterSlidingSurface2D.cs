/*
 * A character ability that makes a 2D top-down character slide across colliders on the
 * sliding-surface layer. Each ProcessAbility call runs three steps in order:
 * CheckForSlidingSurface detects entry or exit and picks a direction, SlidingCharacter drives the
 * controller according to slideState, and DetectingWalls switches to the stopped state when an
 * obstacle lies ahead. While sliding, input detection is off and CharacterMovement is disabled.
 * Input comes back when a wall stops the slide or when the slide ends. StopSlidingCharacter
 * restores the saved movement mode, speed and input after a short coroutine delay.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using _16BitRemnants.Scripts.SlidingSurface;

namespace MoreMountains.TopDownEngine
{	
    public class CharacterSlidingSurface2D : CharacterAbility
	{		
		/// <summary>
		/// Set each frame from the point overlap test at the character's position and shown
		/// read-only in the inspector.
		/// </summary>
		[Tooltip("whether or not the character is in a sliding surface")]
		[MMReadOnly] public bool InSlidingSurface;
		/// <summary>
		/// Only the character's pivot position is tested against this mask, so a surface counts
		/// only once that point is inside one of its colliders.
		/// </summary>
		[Tooltip("the layer mask to consider as sliding surface")]
        public LayerMask SlidingSurfaceLayerMask = LayerManager.GroundLayerMask;
		[Tooltip("the feedback to play when sliding")]
		public MMFeedbacks SlidingFeedback;
		[Tooltip("settings for sliding behaviour")] 
		public SlidingSurfaceSettingsSO slidingSurfaceSettings;
		/// <summary>
		/// Bool animator parameter that mirrors _isSliding. InitializeAnimatorParameters stores its
		/// hash in _slidingAnimationParameter.
		/// </summary>
		protected const string _slidingAnimationParameterName = "Sliding";
		protected int _slidingAnimationParameter;
        /// <summary>
        /// Collider found by the last overlap test, or null when the position is outside every
        /// collider on the mask.
        /// </summary>
        protected Collider2D _slidingSurfaceTest;  
        /// <summary>
        /// Movement mode and controller speed are captured at initialization so SubStopSliding can
        /// put them back after a slide forces Strict4Directions.
        /// </summary>
        protected CharacterMovement.Movements _initialMovementDirections;    
		protected Vector3 _initialSpeed;
        /// <summary>
        /// Slide speed taken from the settings asset and multiplied with the normalized direction
        /// to give the controller's CurrentMovement.
        /// </summary>
        protected float _speedMovement;
        
        /// <summary>
        /// Inspector-only view of the slide: current direction and input, state, surface name, and
        /// which wall last stopped the slide.
        /// </summary>
        [Header("Debug")] 
        [MMReadOnly][SerializeField] protected Vector2 _characterDirection;
        [MMReadOnly][SerializeField] protected Vector2 _characterInput;
        [MMReadOnly][SerializeField] protected SpecialSurfaces slideState;
        [MMReadOnly][SerializeField] protected string surfaceType;
        [MMReadOnly][SerializeField] protected string obstacleUp;
        [MMReadOnly][SerializeField] protected string obstacleRight;
        [MMReadOnly][SerializeField] protected string obstacleDown;
        [MMReadOnly][SerializeField] protected string obstacleLeft;
        /// <summary>
        /// Set when a slide starts on a surface and cleared as soon as StopSlidingCharacter runs,
        /// before the delayed restore.
        /// </summary>
        [MMReadOnly][SerializeField] protected bool _isSliding;
        /// <summary>
        /// Limits LogMissingSlidingDependency to one warning per component instance.
        /// </summary>
        protected bool _missingSlidingDependenciesWarningLogged;
		/// <summary>
		/// On Initialization, we store our initial speed
		/// </summary>
		protected override void Initialization()
		{
			base.Initialization();
            // Each failed check logs through LogMissingSlidingDependency and returns before any
            // state below is captured.
            if (slidingSurfaceSettings == null)
            {
                LogMissingSlidingDependency("is missing slidingSurfaceSettings.");
                return;
            }
            
            if (_controller2D == null)
            {
                LogMissingSlidingDependency("couldn't find a TopDownController2D.");
                return;
            }
            
            if (_characterMovement == null)
            {
                LogMissingSlidingDependency("couldn't find CharacterMovement.");
                return;
            }
            // These values are captured here because SubStopSliding writes them back when a slide
            // ends.
            _speedMovement = slidingSurfaceSettings.speed;
            _initialSpeed = _controller2D.Speed;
			_initialMovementDirections = _characterMovement.Movement;
			// Starting in OutOfSurface with _isSliding false means frames spent off any surface do
			// nothing.
			UpdateSlidingState(SpecialSurfaces.OutOfSurface);
			_isSliding = false;
		}

		/// <summary>
		/// Adds required animator parameters to the animator parameters list if they exist
		/// </summary>
		protected override void InitializeAnimatorParameters()
		{
			RegisterAnimatorParameter(_slidingAnimationParameterName, AnimatorControllerParameterType.Bool, out _slidingAnimationParameter);
		}
        /// <summary>
        /// Every frame, we update the animator
        /// </summary>
        public override void UpdateAnimator()
        {
            // Passes _isSliding, so the animation flag drops as soon as a slide stops, before the
            // coroutine restores movement.
            MMAnimatorExtensions.UpdateAnimatorBool(_animator, _slidingAnimationParameter, (_isSliding), _character._animatorParameters, _character.RunAnimatorSanityChecks);
        }
		/// <summary>
		/// Detects if the character is in a sliding surface, and if yes, starts sliding, if not stops sliding
		/// </summary>
		public override void ProcessAbility()
		{
			base.ProcessAbility();
			// The authorization, death and dependency checks each skip the whole frame and leave
			// the slide state as it was.
			if (!AbilityAuthorized)
			{
				return;
			}

			if (_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead)
			{
				return;
			}

			if (!HasSlidingDependencies())
			{
				return;
			}

			// The surface check may start a slide and set its direction before SlidingCharacter
			// moves. DetectingWalls runs last, so a wall stop takes effect in the next frame's
			// SlidingCharacter.
			CheckForSlidingSurface();
			SlidingCharacter();
			DetectingWalls();
		}
		/// <summary>
		/// Changes the sliding state
		/// </summary>
		/// <param name="state"></param>
		protected void UpdateSlidingState(SpecialSurfaces state)
		{
			slideState = state;
		}
		/// <summary>
		/// Checks if the character is in a sliding surface, and if yes, starts sliding, if not stops sliding
		/// </summary>
        protected virtual void CheckForSlidingSurface()
        {
	        // OverlapPoint returns a collider on the mask at the character's position, or null.
	        // Only that point is tested, not the character's own collider.
	        _slidingSurfaceTest = Physics2D.OverlapPoint(transform.position, SlidingSurfaceLayerMask);
	        InSlidingSurface = (_slidingSurfaceTest != null);
	        _characterInput = _inputManager.PrimaryMovement;
	       
			if (InSlidingSurface)
			{
				// A collider on the layer without a SlidingSurface component leaves the state
				// unchanged, so a slide neither starts nor stops there.
				if (_slidingSurfaceTest.TryGetComponent(out SlidingSurface slidingSurface))
				{
					surfaceType = slidingSurfaceSettings.GetSurfaceDirection(slidingSurface.SurfaceDirection).direction.surfaceName;
					// The direction is chosen only on entry. After that it changes only through
					// the stopped state in SlidingCharacter.
					if (!_isSliding)
					{
						_isSliding = true;
						_inputManager.InputDetectionActive = false;
						// A zero movementDirection in the settings marks a free surface, where the
						// direction comes from current input snapped to one axis. For example,
						// input (0.9, 0.1) with both input limits at 0.5 normalizes to about
						// (0.99, 0.11) and gives (1, 0).
						Vector2 surfaceMovementDirection = MovementDirection(slidingSurfaceSettings.GetSurfaceDirection(slidingSurface.SurfaceDirection).movementDirection);
						_characterDirection = surfaceMovementDirection;
						// Disabling CharacterMovement leaves the controller's CurrentMovement to
						// be set by SlidingCharacter each frame.
						_characterMovement.Movement = CharacterMovement.Movements.Strict4Directions;
						_characterMovement.PermitAbility(false);
						// Without a single-axis direction the slide waits, input on, as after a wall.
						_inputManager.InputDetectionActive = _characterDirection == Vector2.zero;
						UpdateSlidingState(_characterDirection == Vector2.zero ? SpecialSurfaces.StopMovingOnSurface : SpecialSurfaces.MovingOnSurface);
					}
				}
				
			}
			else if (_isSliding)
			{
				// When the character leaves the surface mid-slide, the state goes to OutOfSurface
				// and StopSlidingCharacter clears _isSliding and schedules the restore.
				UpdateSlidingState(SpecialSurfaces.OutOfSurface);
				StopSlidingCharacter();
			}
	       
        }
        /// <summary>
        /// If surface is null then is a free surface and will set the movement direction to the player's current input,
        /// if not then a directional surface will set the movement direction to the indicated direction input.
        /// </summary>
        /// <param name="surfaceDirection">If is Vector2.Zero is a free surface</param>
        /// <returns></returns>
		protected virtual Vector2 MovementDirection(Vector2 surfaceDirection)
		{
			Vector2 direction = Vector2.zero;
			// Vector2.zero in the settings means a free surface. Any other vector is returned as
			// given, and SlidingCharacter normalizes it before moving.
			if (surfaceDirection == Vector2.zero)
			{
				direction = SlidingOnFreeSurface();
			}
			else
			{
				direction = surfaceDirection;
			}
			
			return direction;
		}
		
		/// <summary>
		/// Detects walls, and if one is found in the sliding direction the character is stopped
		/// </summary>
        protected virtual void DetectingWalls()
        {
	        // Refreshes the controller's four obstacle references with a 0.5 detection distance
	        // and no offset. SlidingOnFreeSurface reads the results left by the last call.
	        _controller2D.DetectObstacles(0.5f, Vector3.zero);
	        // wallInputLimitVer is compared with the direction's y component, and
	        // wallInputLimitHor with its x component.
	        var wallHorizontalLimit = slidingSurfaceSettings.wallInputLimitVer;
	        var wallVerticalLimit = slidingSurfaceSettings.wallInputLimitHor;
	        
	        // A wall stops the slide only when the direction points toward it by at least the
	        // limit. For example, with wallInputLimitVer at 0.7, direction (0, 1) is stopped by a
	        // wall above, but (0.8, 0.6) has y 0.6 and is not.
	        if (_controller2D.DetectedObstacleUp != null && _characterDirection.normalized.y >= wallHorizontalLimit)
	        {
	        	obstacleUp = "Found Up";
	        	obstacleRight = "";
	        	obstacleDown = "";
	        	obstacleLeft = "";
		        // Input is re-enabled and the input manager's movement is zeroed, so the player
		        // starts from no input while SlidingCharacter waits for a new direction.
		        _inputManager.InputDetectionActive = true;
		        _inputManager.SetMovement(Vector2.zero);
	        	UpdateSlidingState(SpecialSurfaces.StopMovingOnSurface);
	        }
	        
	        // Several of these blocks can match in one frame, and the last match decides which
	        // debug string remains.
	        if (_controller2D.DetectedObstacleRight != null && _characterDirection.normalized.x >= wallVerticalLimit)
	        {
		        obstacleUp = "";
		        obstacleRight = "Found Right";
		        obstacleDown = "";
		        obstacleLeft = "";
		        _inputManager.InputDetectionActive = true;
		        _inputManager.SetMovement(Vector2.zero);
		        UpdateSlidingState(SpecialSurfaces.StopMovingOnSurface);
	        }
	        
	        if (_controller2D.DetectedObstacleDown != null && _characterDirection.normalized.y <= -wallHorizontalLimit)
	        {
		        obstacleUp = "";
		        obstacleRight = "";
		        obstacleDown = "Found Down";
		        obstacleLeft = "";
		        _inputManager.InputDetectionActive = true;
		        _inputManager.SetMovement(Vector2.zero);
		        UpdateSlidingState(SpecialSurfaces.StopMovingOnSurface);
	        }
	        
	        if (_controller2D.DetectedObstacleLeft != null && _characterDirection.normalized.x <= -wallVerticalLimit)
	        {
		        obstacleUp = "";
		        obstacleRight = "";
		        obstacleDown = "";
		        obstacleLeft = "Found Left";
		        _inputManager.InputDetectionActive = true;
		        _inputManager.SetMovement(Vector2.zero);
		        UpdateSlidingState(SpecialSurfaces.StopMovingOnSurface);
	        }
        }
        /// <summary>
        /// If is a free surface then the character is automatically moves to the direction of the player's current input
        /// </summary>
        /// <returns>Returns the player's current input direction to virtual player direction</returns>
        protected virtual Vector2 SlidingOnFreeSurface()
        {
	        Vector2 direction = Vector2.zero;
	        
	        // Input pressing exactly into a detected wall yields zero, so the slide stays stopped.
	        // Normalized input must equal the axis vector exactly, so a diagonal press falls
	        // through to SetInputDirection.
	        if (_controller2D.DetectedObstacleUp != null)
	        {
		        if (_inputManager.PrimaryMovement.normalized == Vector2.up)
		        {
			        return direction;
		        }
	        }
	        
	        if (_controller2D.DetectedObstacleRight != null)
	        {
		        if (_inputManager.PrimaryMovement.normalized == Vector2.right)
		        {
			        return direction;
		        }
	        }
	        
	        if (_controller2D.DetectedObstacleDown != null)
	        {
		        if (_inputManager.PrimaryMovement.normalized == Vector2.down)
		        {
			        return direction;
		        }
	        }
	        
	        if (_controller2D.DetectedObstacleLeft != null)
	        {
		        if (_inputManager.PrimaryMovement.normalized == Vector2.left)
		        {
			        return direction;
		        }
	        }
	        
	        direction = SetInputDirection();
	        
	        return direction;
        }
        /// <summary>
        /// Sets the direction of the character depending if it's free or directional
        /// </summary>
        /// <returns>Returns the character's direction for walking</returns>
        protected virtual Vector2 SetInputDirection()
        {
	        #region Vertical/Horizontal inputMethod
	        
	        // Snaps normalized input to one axis, checking horizontal first. An axis counts only
	        // if it reaches its limit while the other axis stays below its own limit. For example,
	        // with both limits at 0.5, input (1, 1) normalizes to about (0.71, 0.71), both axes
	        // pass, and the result is zero.
	        var inputDirection = _inputManager.PrimaryMovement.normalized;
	        bool isPressedVerticalPositive = inputDirection.y >= slidingSurfaceSettings.verticalInputLimit;
	        bool isPressedVerticalNegative = inputDirection.y <= -slidingSurfaceSettings.verticalInputLimit;
	        bool isPressedHorizontalPositive = inputDirection.x >= slidingSurfaceSettings.horizontalInputLimit;
	        bool isPressedHorizontalNegative = inputDirection.x <= -slidingSurfaceSettings.horizontalInputLimit;
	        bool isManyPressedVertical = Mathf.Abs(inputDirection.y) >= slidingSurfaceSettings.verticalInputLimit;
	        bool isManyPressedHorizontal = Mathf.Abs(inputDirection.x) >= slidingSurfaceSettings.horizontalInputLimit;

	        if ((!isManyPressedVertical && isPressedHorizontalPositive))
	        {
		        inputDirection = Vector2.right;
	        }
	        else if (!isManyPressedVertical && isPressedHorizontalNegative)
	        {
		        inputDirection = Vector2.left;
	        }
	        else if (!isManyPressedHorizontal && isPressedVerticalPositive)
	        {
		        inputDirection = Vector2.up;
	        }
	        else if (!isManyPressedHorizontal && isPressedVerticalNegative)
	        {
		        inputDirection = Vector2.down;
	        }
	        else
	        {
		        // Zero means no usable direction, and callers treat it as staying stopped.
		        inputDirection = Vector2.zero;
	        }
	        #endregion
	        return inputDirection;
        }
        /// <summary>
        /// Sliding the character follow by the characters's direction relative to player's current input  
        /// </summary>
        protected virtual void SlidingCharacter()
        {
            switch (slideState)
			{
				// OutOfSurface only calls StopSlidingCharacter, which does nothing once _isSliding
				// is false.
				case SpecialSurfaces.OutOfSurface: { StopSlidingCharacter(); break;}
				case SpecialSurfaces.MovingOnSurface:
				{
                    // Movement is rewritten every frame, so the slide keeps a constant speed
                    // whatever the input.
                    _controller2D.CurrentMovement = _characterDirection.normalized * _speedMovement;
					break;
				}
				
				case SpecialSurfaces.StopMovingOnSurface:
				{
					// Zeroing the direction first makes the controller stop this frame. A
					// direction read from input takes effect next frame through MovingOnSurface.
					_characterDirection = Vector2.zero;
					_controller2D.CurrentMovement = _characterDirection.normalized * _speedMovement;
					_characterDirection = SetInputDirection();
					
					if (_characterDirection != Vector2.zero)
					{
						// Input detection is turned off again once a direction is picked, and the
						// slide resumes until the next wall.
						_inputManager.InputDetectionActive = false;
						UpdateSlidingState(SpecialSurfaces.MovingOnSurface);
					}
					
					break;}
			}
        }
        /// <summary>
        /// Stops the character Sliding so the player can move again
        /// </summary>
        protected virtual void StopSlidingCharacter()
        {
            // The _isSliding check keeps the coroutine from starting more than once per slide.
            if (_isSliding)
	        {
		        _isSliding = false;
		        StartCoroutine(SubStopSliding());
	        }
        }
		/// <summary>
		/// Puts back the movement mode, ability permission, input and speed, and zeroes the
		/// controller's movement so the slide does not carry on.
		/// </summary>
		protected IEnumerator SubStopSliding()
		{
			// The wait is in scaled time. During it _isSliding is already false while
			// CharacterMovement is still disabled.
			yield return new WaitForSeconds(0.05f);
			_characterMovement.Movement = _initialMovementDirections;
			_characterMovement.PermitAbility(true);
			_inputManager.InputDetectionActive = true;
			_controller2D.Speed = _initialSpeed;
            _controller2D.CurrentMovement = Vector2.zero;
			obstacleUp = "";
			obstacleRight = "";
			obstacleDown = "";
			obstacleLeft = "";
		}

		/// <summary>
		/// Unlike Initialization, this resolves missing references itself each frame: the
		/// controller from parents, then the Character, its CharacterMovement ability and its
		/// linked input manager. It returns false at the first one still missing.
		/// </summary>
		protected virtual bool HasSlidingDependencies()
		{
			if (slidingSurfaceSettings == null)
			{
				LogMissingSlidingDependency("is missing slidingSurfaceSettings.");
				return false;
			}

			if (_controller2D == null)
			{
				_controller2D = GetComponentInParent<TopDownController2D>();
				if (_controller2D == null)
				{
					LogMissingSlidingDependency("couldn't find a TopDownController2D.");
					return false;
				}
			}

			if (_character == null)
			{
				_character = GetComponentInParent<Character>();
			}

			if (_characterMovement == null && _character != null)
			{
				_characterMovement = _character.FindAbility<CharacterMovement>();
			}

			if (_characterMovement == null)
			{
				LogMissingSlidingDependency("couldn't find CharacterMovement.");
				return false;
			}

			if (_inputManager == null && _character != null)
			{
				_inputManager = _character.LinkedInputManager;
			}

			if (_inputManager == null)
			{
				LogMissingSlidingDependency("couldn't find an InputManager.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The warning names the GameObject and passes this component as context.
		/// </summary>
		protected virtual void LogMissingSlidingDependency(string message)
		{
			if (_missingSlidingDependenciesWarningLogged)
			{
				return;
			}

			Debug.LogWarning("CharacterSlidingSurface2D on " + name + " " + message + " Sliding checks were skipped.", this);
			_missingSlidingDependenciesWarningLogged = true;
		}
    }

}
