/*
 * Runs a one-time scripted antagonist encounter when an object tagged Player enters this trigger.
 * The player is frozen and its input turned off, the camera target shifts, and music and lighting
 * change. The antagonist then enters, speaks, and damages the player down to a fraction of maximum
 * health in chunks. It speaks again and leaves, the screen fades, and everything is put back.
 * PlaySequence drives the run as one coroutine, awaiting helper coroutines that poll LeanTween
 * completion flags or step with Time.deltaTime. Original light, camera, input and music values are
 * stored in fields before being changed, so both the normal ending and CleanupInterruptedSequence
 * can restore them, while ApplyCompletionState maps the saved completed flag onto re-trigger
 * blocking and object visibility.
 */
using System.Collections;
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.Rendering.Universal;


namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Narrative sequence trigger for story-specific antagonist encounters.
    /// Attach to a GameObject with a trigger 2D Collider2D (e.g., BoxCollider2D).
    ///
    /// Handles:
    ///  - Antagonist entrance animation (fade or descend_from_above), driven by Animator triggers
    ///  - Blob shadow resolution for fade and descend transitions
    ///  - Dialogue display (BeforeDamage / AfterDamage)
    ///  - Configurable chunked damage until player reaches target HP
    ///  - Red overlay and damage light flashes
    ///  - Antagonist exit animation and disappear
    ///  - Post-fade black
    ///  - Save state for completion and optional post-narrative activation
    ///  - Music: switch to the narrative soundtrack, restore original after
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class NarrativeSequenceTrigger : MMPersistentBase
    {
        /// <summary>
        /// When a profile is set, the properties further down read speaker, portrait, animator
        /// phases, soundtrack, volume and the three SFX from it only. A null field on the profile
        /// is used as it is rather than falling back to the inline value.
        /// </summary>
        [Header("Encounter Profile (optional)")]
        [Tooltip("If assigned, the profile's values override the inline speaker, animator trigger, music and SFX fields below. Leave empty to use the inline fields.")]
        [SerializeField] private NarrativeEncounterProfile profile;

        /// <summary>
        /// Shape of the persisted JSON; JsonUtility needs the Serializable attribute and public
        /// fields to write hasCompleted.
        /// </summary>
        [System.Serializable]
        private struct NarrativeSequenceTriggerSaveData
        {
            public bool hasCompleted;
        }

        /// <summary>
        /// Kept inactive while the encounter is not running; the entrance transitions switch it on
        /// and the sequence switches it off after the exit.
        /// </summary>
        [Header("Antagonist")]
        [SerializeField] private GameObject antagonistObject;
        [SerializeField] private Animator antagonistAnimator;
        [SerializeField] private SpriteRenderer antagonistSprite;
        /// <summary>
        /// When set or found on the antagonist, this takes priority over the renderer field below,
        /// which is then overwritten with the controller's ShadowRenderer.
        /// </summary>
        [Tooltip("Optional direct reference to the generated BlobShadow component on the antagonist.")]
        [SerializeField] private BlobShadow blobShadowController;
        [Tooltip("Optional direct renderer reference. If empty, the trigger will resolve the live generated shadow automatically.")]
        [SerializeField] private SpriteRenderer blobShadow;

        [Header("Antagonist Entrance")]
        [SerializeField] private AntagonistTransitionType entranceType = AntagonistTransitionType.DescendFromAbove;
        [SerializeField] private float entranceDuration = 0.8f;
        /// <summary>
        /// Used in both directions by MoveVertical: the entrance starts this far above the placed
        /// position, and the exit rises this far above wherever the antagonist stands.
        /// </summary>
        [Tooltip("Offset height for DescendFromAbove / ascend distance for AscendAbove")]
        [SerializeField] private float transitionHeight = 5f;
        [SerializeField] private LeanTweenType entranceEase = LeanTweenType.easeOutBack;

        [Header("Antagonist Exit")]
        [SerializeField] private AntagonistTransitionType exitType;
        [SerializeField] private float exitDuration = 0.8f;
        [SerializeField] private LeanTweenType exitEase = LeanTweenType.easeInBack;

        /// <summary>
        /// Indexed by position: PlaySequence fires element 0 after the entrance, 1 before the
        /// damage and 2 after the closing dialogue. In each, transitionTrigger is set before
        /// trigger, and empty strings are skipped.
        /// </summary>
        [Header("Animator Triggers")]
        [SerializeField] AnimatorPhase[] animatorPhases = new AnimatorPhase[]
        {
            new AnimatorPhase{ name = "Appear", trigger = "Appear" },
            new AnimatorPhase{ name = "Attack Pose", trigger = "Attack", transitionTrigger = "TransitionToAttack" },
            new AnimatorPhase{ name = "Final Pose", trigger = "FinalPose", transitionTrigger = "TransitionToFinal" },
        };

        [Header("Dialogue - Uses NPC Subtitle Panel")]
        [SerializeField] private string speakerName = "Taida";
        [SerializeField] private Sprite speakerPortrait;
        /// <summary>
        /// Played in array order and filtered by placement; entries with empty text are skipped
        /// entirely, so the default entries show nothing until text is filled in.
        /// </summary>
        [SerializeField] private DialogueEntry[] dialogues = new DialogueEntry[]
        {
            new DialogueEntry{ label = "Opening", text = "", placement = DialoguePlacement.BeforeDamage, displayTime = 3f },
            new DialogueEntry{ label = "Final", text = "", placement = DialoguePlacement.AfterDamage, displayTime = 3f },
        };
        [SerializeField] private float delayBetweenDialogues = 0.5f;

        [Header("Music")]
        [Tooltip("Soundtrack to play during the narrative. Leave empty to keep current music.")]
        [SerializeField] private AudioClip narrativeSoundtrack;
        [Tooltip("Playlist manager to pause/resume. If empty, will try to find one in the scene.")]
        [SerializeField] private MMSMPlaylistManagerExtended playlistManager;
        /// <summary>
        /// Peak volume of the added narrative AudioSource, reached at the end of the music fade-in.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] private float soundtrackVolume = 0.8f;
        [SerializeField] private float musicFadeDuration = 1f;

        [Header("VFX & SFX")]
        [SerializeField] private ParticleSystem appearParticles;
        [SerializeField] private ParticleSystem attackParticles;
        [SerializeField] private ParticleSystem disappearParticles;
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioClip appearSFX;
        [SerializeField] private AudioClip attackSFX;
        [SerializeField] private AudioClip disappearSFX;

        [Header("Damage")]
        [SerializeField] private int damageChunks = 5;
        [SerializeField] private float timeBetweenChunks = 0.4f;
        /// <summary>
        /// Fraction of maximum health the player is left with, e.g. 0.1 of 100 leaves 10. If
        /// current health is already at or below that, no damage is dealt.
        /// </summary>
        [SerializeField] [Range(0.01f, 0.5f)] private float remainingHPPercent = 0.1f;

        [Header("Lighting")]
        [SerializeField] private Light2D globalLight;
        [SerializeField] private TimeOfDayHandler timeOfDayHandler;
        /// <summary>
        /// Only when this is on does the sequence tint globalLight to encounterLightColor and ask
        /// the time-of-day handler for an ambient override; damage flashes use damageFlashLight
        /// either way.
        /// </summary>
        [SerializeField] private bool overrideGlobalLightDuringEncounter;
        [SerializeField] private Color encounterLightColor = Color.white;
        [SerializeField] private Color damageLightColor = new Color(0.6f, 0.1f, 0.1f);
        [SerializeField] private Light2D damageFlashLight;
        [SerializeField] private float damageFlashLightIntensity = 1f;
        [SerializeField] private float lightTransitionDuration = 0.5f;

        [Header("Red Overlay")]
        [SerializeField] private CanvasGroup redOverlay;
        /// <summary>
        /// Full length of one flash, split into equal rise and fall halves; if timeBetweenChunks is
        /// longer, the difference is waited after each flash.
        /// </summary>
        [SerializeField] private float flashDuration = 0.15f;

        [Header("Fade")]
        [SerializeField] private MMF_Player fadeToBlackFeedback;
        [SerializeField] private MMF_Player fadeInFeedback;
        /// <summary>
        /// Wait after starting the fade-to-black before the post-narrative objects are switched on
        /// and the fade-in starts, so the swap happens while the screen is dark.
        /// </summary>
        [SerializeField] private float fadeBlackHoldTime = 1.5f;

        [Header("Timing")]
        [SerializeField] private float delayBeforeDialogue = 0.5f;
        [SerializeField] private float delayBeforeDamage = 0.3f;
        [SerializeField] private float delayBeforeDisappear = 0.5f;
        [SerializeField] private float delayBeforeFade = 0.5f;

        [Header("Post-Narrative")]
        [SerializeField] private GameObject objectToActivateAfter;
        [SerializeField] private GameObject[] additionalObjectsToActivateAfter;

        [Header("Camera Framing")]
        [Tooltip("Offset applied to the camera target during the encounter (Y = up/north).")]
        [SerializeField] private Vector3 cameraOffset = new Vector3(0f, 2f, 0f);
        /// <summary>
        /// The same duration and ease are used for shifting out at the start and for easing back at
        /// the end.
        /// </summary>
        [SerializeField] private float cameraOffsetTransitionDuration = 0.8f;
        [SerializeField] private LeanTweenType cameraOffsetEase = LeanTweenType.easeInOutQuad;

        [Header("Debug")]
        [SerializeField] private bool debugAllowRetriggerAfterCompletion;
        /// <summary>
        /// Persisted through OnSave. It is set only when the sequence reaches its cleanup stage or
        /// from the debug menu.
        /// </summary>
        [MMReadOnly][SerializeField] private bool hasCompleted;

        /// <summary>
        /// Blocks OnTriggerEnter2D from starting a second run. It is cleared when no player is
        /// found, when an interrupted run is torn down without completion, or by the debug reset.
        /// </summary>
        private bool _triggered;
        private string SpeakerName => profile != null ? profile.speakerName : speakerName;
        private Sprite SpeakerPortrait => profile != null ? profile.speakerPortrait : speakerPortrait;
        private AnimatorPhase[] ActiveAnimatorPhases => profile != null ? profile.animatorPhases : animatorPhases;
        private AudioClip NarrativeSoundtrack => profile != null ? profile.narrativeSoundtrack : narrativeSoundtrack;
        private float SoundtrackVolume => profile != null ? profile.soundtrackVolume : soundtrackVolume;
        private AudioClip AppearSFX => profile != null ? profile.appearSFX : appearSFX;
        private AudioClip AttackSFX => profile != null ? profile.attackSFX : attackSFX;
        private AudioClip DisappearSFX => profile != null ? profile.disappearSFX : disappearSFX;
        private Color _originalLightColor;
        private float _originalLightIntensity;
        private AudioSource _musicSource;
        private AudioSource _fallbackMusicSource;
        private float _fallbackMusicSourceVolume;
        private bool _playlistManagerWasEnabled;
        /// <summary>
        /// -1 means the Music track volume has not been captured, so the sound manager restore is
        /// skipped and the fallback source is used instead.
        /// </summary>
        private float _originalMusicTrackVolume = -1f;

        // Saved state for restoration after narrative
        private Color _originalDamageFlashLightColor;
        private float _originalDamageFlashLightIntensity;
        /// <summary>
        /// The shadow's own alpha is captured once, the first time a BlobShadow is resolved, and
        /// every later shadow alpha is scaled by it.
        /// </summary>
        private bool _blobShadowDefaultAlphaCaptured;
        private float _blobShadowDefaultAlpha = 1f;

        // Camera framing
        private Transform _cameraTarget;
        /// <summary>
        /// Local position before the offset: both the end-of-sequence lerp and the
        /// interrupted-cleanup snap return to this value.
        /// </summary>
        private Vector3 _originalCameraTargetLocalPos;

        // Safety / interruption handling for player freeze and narrative teardown.
        private Character _sequencePlayer;
        private InputManager _sequenceInputManager;
        private bool _sequenceInputWasActive;
        private bool _sequenceInputStateCaptured;
        /// <summary>
        /// Handle kept so an interrupted run can be stopped; the coroutine's own finally block
        /// clears it.
        /// </summary>
        private Coroutine _sequenceCoroutine;
        /// <summary>
        /// True from the moment the player is frozen until the finally block. Together with
        /// _sequencePlayer, it tells CleanupInterruptedSequence whether there is anything to undo.
        /// </summary>
        private bool _sequenceInProgress;

        /// <summary>
        /// Puts the scene into its idle state: shadow resolved, overlay transparent, flash light
        /// dark, and antagonist and post-narrative objects set from the serialized completed flag.
        /// </summary>
        private void Awake()
        {
            ValidateGuid();
            ResolveBlobShadowReferences();

            if (redOverlay != null) redOverlay.alpha = 0f;

            if (damageFlashLight != null)
            {
                // The flash light's authored color and intensity are stored before it is zeroed,
                // so the end of the sequence and the cleanup path restore these rather than the
                // zero.
                _originalDamageFlashLightColor = damageFlashLight.color;
                _originalDamageFlashLightIntensity = damageFlashLight.intensity;
                damageFlashLight.intensity = 0f;
            }

            if (objectToActivateAfter != null) objectToActivateAfter.SetActive(false);
            ApplyCompletionState(hasCompleted);
        }

        /// <summary>
        /// Fires at most once per run. It returns early if already triggered, if completed without
        /// the debug override, or for a collider not tagged Player.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (_triggered) return;
            if (hasCompleted && !debugAllowRetriggerAfterCompletion) return;
            if (!collision.CompareTag("Player")) return;

            _triggered = true;
            _sequenceCoroutine = StartCoroutine(PlaySequence());
        }

        private void OnDisable()
        {
            CleanupInterruptedSequence();
        }

        private void OnDestroy()
        {
            CleanupInterruptedSequence();
        }

        private IEnumerator PlaySequence()
        {
            Character player = null;

            try
            {
                // Only the first registered player is used; if that slot is null, the trigger is
                // re-armed so a later entry can try again.
                player = LevelManager.Instance.Players[0];
                if (player == null)
                {
                    _triggered = false;
                    yield break;
                }

                // Both fields are set before freezing, so a disable or destroy from here on undoes
                // the freeze and the input change.
                _sequencePlayer = player;
                _sequenceInProgress = true;
                player.Freeze();
                CaptureAndDisablePlayerInput(player);

                // May be null; then the damage stage is skipped, but the rest of the encounter
                // still plays.
                Health playerHealth = player.GetComponentInChildren<Health>();

                // Cache camera target and shift it
                _cameraTarget = player.CameraTarget != null ? player.CameraTarget.transform : null;
                if (_cameraTarget != null)
                {
                    _originalCameraTargetLocalPos = _cameraTarget.localPosition;
                    // Awaited, so the camera finishes shifting before lighting and music change.
                    yield return StartCoroutine(LerpCameraTarget(_originalCameraTargetLocalPos, _originalCameraTargetLocalPos + cameraOffset, cameraOffsetTransitionDuration, cameraOffsetEase));
                }

                if (globalLight != null)
                {
                    // Captured at the start of the encounter, so the restore returns to what the
                    // light looked like at that moment.
                    _originalLightColor = globalLight.color;
                    _originalLightIntensity = globalLight.intensity;
                }

                if (damageFlashLight != null)
                {
                    // Pre-tinted and dark, so each flash only has to raise intensity.
                    damageFlashLight.color = damageLightColor;
                    damageFlashLight.intensity = 0f;
                }

                // Switch to the narrative music
                yield return StartCoroutine(StartNarrativeMusic());

                if (globalLight != null && overrideGlobalLightDuringEncounter)
                {
                    if (timeOfDayHandler == null)
                    {
                        // Looked up only when needed and cached in the field, so the restore and
                        // cleanup paths can clear the same handler's override.
                        timeOfDayHandler = Object.FindObjectOfType<TimeOfDayHandler>();
                    }

                    if (timeOfDayHandler != null)
                    {
                        timeOfDayHandler.SetAmbientLightOverride(encounterLightColor);
                    }

                    yield return StartCoroutine(TransitionLightColor(globalLight, encounterLightColor, lightTransitionDuration));
                }

                // --- Entrance ---
                yield return StartCoroutine(PlayTransition(true));
                // Particles, sound and the first animator phase start only after the entrance
                // transition has finished.
                PlayParticles(appearParticles);
                PlaySFX(AppearSFX);
                TriggerPhase(0);
                yield return new WaitForSeconds(delayBeforeDialogue);

                yield return StartCoroutine(PlayDialogues(DialoguePlacement.BeforeDamage));

                // --- Attack Pose ---
                TriggerPhase(1);
                PlayParticles(attackParticles);
                PlaySFX(AttackSFX);
                yield return new WaitForSeconds(delayBeforeDamage);

                // --- Damage chunks during red flash ---
                if (playerHealth != null)
                {
                    // Example: maximum 100, current 80 and remainingHPPercent 0.1 give targetHP 10
                    // and totalDamage 70. With 5 chunks that is 14 per hit, ending exactly at 10.
                    float targetHP = playerHealth.MaximumHealth * remainingHPPercent;
                    float totalDamage = playerHealth.CurrentHealth - targetHP;

                    if (totalDamage > 0)
                    {
                        float damagePerChunk = totalDamage / damageChunks;

                        for (int i = 0; i < damageChunks; i++)
                        {
                            // Each hit is capped at the distance still left to the target, so
                            // health lowered by something else meanwhile is not pushed below it. A
                            // non-positive remainder ends the loop early.
                            float chunk = Mathf.Min(damagePerChunk, playerHealth.CurrentHealth - targetHP);
                            if (chunk <= 0f) break;

                            playerHealth.Damage(chunk, antagonistObject, 0f, 0f, Vector3.zero, null);
                            // Each hit is followed by one awaited flash, which also provides the
                            // spacing between hits.
                            yield return StartCoroutine(FlashDamageEffects());
                        }
                    }
                }

                // --- Final Pose ---
                yield return StartCoroutine(PlayDialogues(DialoguePlacement.AfterDamage));
                TriggerPhase(2);
                yield return new WaitForSeconds(delayBeforeDisappear);

                // --- Exit ---
                PlayParticles(disappearParticles);
                PlaySFX(DisappearSFX);
                yield return StartCoroutine(PlayTransition(false));
                // Deactivated after the exit regardless of type, because neither transition hides
                // the object by itself.
                if (antagonistObject != null) antagonistObject.SetActive(false);
                yield return new WaitForSeconds(delayBeforeFade);

                // --- Post-fade black ---
                if (fadeToBlackFeedback != null) fadeToBlackFeedback.PlayFeedbacks();
                yield return new WaitForSeconds(fadeBlackHoldTime);

                // --- Cleanup ---
                ActivatePostNarrativeObjects(true);
                if (fadeInFeedback != null) fadeInFeedback.PlayFeedbacks();

                if (damageFlashLight != null)
                {
                    damageFlashLight.color = _originalDamageFlashLightColor;
                    damageFlashLight.intensity = _originalDamageFlashLightIntensity;
                }

                // Completion is applied, and an autosave is requested through
                // BedController.SetAutoSave when that delegate is set, before the restore fades.
                // The result is therefore already recorded if the run is interrupted during them.
                hasCompleted = true;
                ApplyCompletionState(hasCompleted);
                BedController.SetAutoSave?.Invoke();

                // Control returns to the player now, while lighting, camera and music ease back.
                ReleaseSequencePlayer();

                // Start all restore coroutines concurrently, then wait for all of them.
                Coroutine restoreLightingCo = (globalLight != null && overrideGlobalLightDuringEncounter)
                ? StartCoroutine(RestoreEncounterLighting())
                : null;
                Coroutine cameraCo = (_cameraTarget != null)
                    ? StartCoroutine(LerpCameraTarget(_cameraTarget.localPosition, _originalCameraTargetLocalPos, cameraOffsetTransitionDuration, cameraOffsetEase))
                    : null;
                // Always started, since StopNarrativeMusic also re-enables the playlist manager
                // and resets the music fields even when no narrative clip was played.
                Coroutine musicCo = StartCoroutine(StopNarrativeMusic());

                if (restoreLightingCo != null)
                yield return restoreLightingCo;
                if (cameraCo != null)
                    yield return cameraCo;

                yield return musicCo;
            }
            finally
            {
                // Runs when the iterator finishes or leaves through yield break. Releasing again
                // after the earlier call does nothing, because ReleaseSequencePlayer clears its
                // fields. Clearing _sequenceInProgress makes a later OnDisable or OnDestroy skip
                // cleanup.
                ReleaseSequencePlayer();
                _sequenceCoroutine = null;
                _sequenceInProgress = false;
            }
        }

        /// <summary>
        /// Only the completed flag is persisted; trigger state and progress through a running
        /// sequence are not saved.
        /// </summary>
        public override string OnSave()
        {
            NarrativeSequenceTriggerSaveData data = new NarrativeSequenceTriggerSaveData
            {
                hasCompleted = hasCompleted
            };

            return JsonUtility.ToJson(data);
        }

        public override void OnLoad(string data)
        {
            // Empty data keeps the current serialized flag and still reapplies it, so the scene
            // matches.
            if (string.IsNullOrEmpty(data))
            {
                ApplyCompletionState(hasCompleted);
                return;
            }

            NarrativeSequenceTriggerSaveData saveData = JsonUtility.FromJson<NarrativeSequenceTriggerSaveData>(data);
            hasCompleted = saveData.hasCompleted;
            ApplyCompletionState(hasCompleted);
        }

        #region Internal Coroutines

        /// <summary>
        /// Entrance and exit share this dispatcher and differ only in the fields they read. A
        /// transition type without a case here completes at once and leaves the antagonist as it
        /// is.
        /// </summary>
        private IEnumerator PlayTransition(bool isEntrance)
        {
            if (antagonistObject == null) yield break;

            AntagonistTransitionType type = isEntrance ? entranceType : exitType;
            float duration = isEntrance ? entranceDuration : exitDuration;
            LeanTweenType ease = isEntrance ? entranceEase : exitEase;

            switch (type)
            {
                case AntagonistTransitionType.FadeIn:
                    // The entrance fades alpha from 0 to 1 and the exit from 1 to 0, both with the
                    // chosen duration and ease.
                    yield return StartCoroutine(FadeSprite(isEntrance ? 0f : 1f, isEntrance ? 1f : 0f, duration, ease));
                    break;
                case AntagonistTransitionType.DescendFromAbove:
                    // The sign of the offset tells MoveVertical the direction: positive for the
                    // entrance, negative for the exit.
                    yield return StartCoroutine(MoveVertical(isEntrance ? transitionHeight : -transitionHeight, duration, ease));
                    break;
            }
        }

        private IEnumerator FadeSprite(float from, float to, float duration, LeanTweenType ease)
        {
            if (antagonistSprite == null) yield break;

            // Alpha is set to the start value before the object is activated, so the antagonist
            // never appears for a frame at full opacity.
            SetSpriteAlpha(antagonistSprite, from);
            SetBlobShadowAlpha(from);

            // A start of 0 marks the entrance: the object is switched on and the shadow references
            // resolved again now that the antagonist is active.
            if (from == 0f)
            {
                antagonistObject.SetActive(true);
                ResolveBlobShadowReferences();
                SetBlobShadowAlpha(0f);
            }

            bool complete = false;

            // The tween is tied to the antagonist object, and completion is signalled through a
            // flag polled once per frame.
            LeanTween.value(antagonistObject, from, to, duration)
                .setEase(ease)
                .setOnUpdate((float val) =>
                {
                    SetSpriteAlpha(antagonistSprite, val);
                    SetBlobShadowAlpha(val);
                })
                .setOnComplete(() => complete = true);

            while (!complete) yield return null;
        }

        /// <summary>
        /// The position at call time is the reference point. With transitionHeight 5 and a resting
        /// y of 2, the entrance jumps to y 7 and eases down to 2, and the exit eases from 2 up to
        /// 7.
        /// </summary>
        private IEnumerator MoveVertical(float offset, float duration, LeanTweenType ease)
        {
            Transform t = antagonistObject.transform;
            Vector3 finalPos = t.position;
            Vector3 target;
            bool isEntrance = offset > 0f;

            if (isEntrance)
            {
                Vector3 start = finalPos + Vector3.up * offset;
                t.position = start;
                target = finalPos;
                antagonistObject.SetActive(true);
                ResolveBlobShadowReferences();
                SetBlobShadowAlpha(0f);
            }
            else
            {
                target = t.position + Vector3.up * Mathf.Abs(offset);
            }

            bool complete = false;

            LeanTween.move(antagonistObject, target, duration)
                .setEase(ease)
                .setOnComplete(() => complete = true);

            // The shadow fade runs alongside the move with the same duration and ease but is not
            // awaited; it starts only when a shadow renderer was resolved.
            if (blobShadow != null)
            {
                float from = isEntrance ? 0f : 1f;
                float to = isEntrance ? 1f : 0f;
                LeanTween.value(blobShadow.gameObject, from, to, duration)
                    .setEase(ease)
                    .setOnUpdate((float val) => SetBlobShadowAlpha(val));
            }

            while (!complete) yield return null;
        }

        private void SetSpriteAlpha(SpriteRenderer sprite, float alpha)
        {
            if (sprite == null) return;
            Color c = sprite.color;
            c.a = alpha;
            sprite.color = c;
        }

        /// <summary>
        /// A BlobShadow component, assigned or found on the antagonist, wins: its shadow is readied
        /// and its renderer replaces the blobShadow field on every call. Without one, a child named
        /// BlobShadow is searched for only while the renderer field is still empty.
        /// </summary>
        private void ResolveBlobShadowReferences()
        {
            if (antagonistObject == null) return;

            if (blobShadowController == null)
            {
                blobShadowController = antagonistObject.GetComponent<BlobShadow>();
            }

            if (blobShadowController != null)
            {
                blobShadowController.EnsureShadowReady();
                blobShadow = blobShadowController.ShadowRenderer;

                // Captured once, so later fades scale against the shadow's starting alpha and not
                // against a value this class has already lowered.
                if (!_blobShadowDefaultAlphaCaptured)
                {
                    _blobShadowDefaultAlpha = blobShadowController.CurrentAlpha;
                    _blobShadowDefaultAlphaCaptured = true;
                }

                return;
            }

            if (blobShadow == null)
            {
                Transform shadow = antagonistObject.transform.Find("BlobShadow");
                if (shadow != null)
                {
                    blobShadow = shadow.GetComponent<SpriteRenderer>();
                }
            }
        }

        /// <summary>
        /// Takes 0 to 1 and scales it by the captured default alpha, so a default of 0.5 and an
        /// input of 0.6 give 0.3. References are re-resolved first, then both the controller and
        /// the renderer are set.
        /// </summary>
        private void SetBlobShadowAlpha(float normalizedAlpha)
        {
            ResolveBlobShadowReferences();

            float finalAlpha = Mathf.Clamp01(normalizedAlpha) * _blobShadowDefaultAlpha;

            if (blobShadowController != null)
            {
                blobShadowController.SetAlpha(finalAlpha);
            }

            if (blobShadow != null)
            {
                SetSpriteAlpha(blobShadow, finalAlpha);
            }
        }

        private void ApplyCompletionState(bool completed)
        {
            // Completed encounters block re-triggering unless the debug override is on.
            _triggered = completed && !debugAllowRetriggerAfterCompletion;

            if (antagonistObject != null)
            {
                // The antagonist is always hidden here, completed or not, because only the running
                // sequence shows it.
                antagonistObject.SetActive(false);
            }

            SetBlobShadowAlpha(0f);

            if (objectToActivateAfter != null)
            {
                objectToActivateAfter.SetActive(completed);
            }

            SetAdditionalPostNarrativeObjectsActive(completed);
        }

        /// <summary>
        /// Same object switching as the completion state, without touching the trigger flag or the
        /// antagonist.
        /// </summary>
        private void ActivatePostNarrativeObjects(bool active)
        {
            if (objectToActivateAfter != null)
            {
                objectToActivateAfter.SetActive(active);
            }

            SetAdditionalPostNarrativeObjectsActive(active);
        }

        private void SetAdditionalPostNarrativeObjectsActive(bool active)
        {
            if (additionalObjectsToActivateAfter == null)
            {
                return;
            }

            // Null entries in the array are skipped.
            foreach (GameObject additionalObject in additionalObjectsToActivateAfter)
            {
                if (additionalObject != null)
                {
                    additionalObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Undoes a run cut short by disable or destroy: stops the coroutine, hides the subtitle,
        /// and snaps camera, lights and music straight back instead of fading. With no run active
        /// and no player held, it returns at once, so disabling after a finished sequence changes
        /// nothing.
        /// </summary>
        private void CleanupInterruptedSequence()
        {
            if (!_sequenceInProgress && _sequencePlayer == null)
            {
                return;
            }

            if (_sequenceCoroutine != null)
            {
                StopCoroutine(_sequenceCoroutine);
                _sequenceCoroutine = null;
            }

            HideDialogue();

            if (_cameraTarget != null)
            {
                _cameraTarget.localPosition = _originalCameraTargetLocalPos;
            }

            if (damageFlashLight != null)
            {
                damageFlashLight.color = _originalDamageFlashLightColor;
                damageFlashLight.intensity = _originalDamageFlashLightIntensity;
            }

            if (globalLight != null && overrideGlobalLightDuringEncounter)
            {
                globalLight.color = _originalLightColor;
                globalLight.intensity = _originalLightIntensity;
            }

            if (timeOfDayHandler != null)
            {
                timeOfDayHandler.ClearAmbientLightOverride();
            }

            RestoreMusicImmediate();
            ReleaseSequencePlayer();
            _sequenceInProgress = false;
            // Re-arms the trigger if the encounter did not complete, so entering again replays it
            // from the start.
            _triggered = hasCompleted && !debugAllowRetriggerAfterCompletion;
        }

        /// <summary>
        /// Can be called repeatedly: input is restored once because the manager field is cleared,
        /// and the player is unfrozen only while still held.
        /// </summary>
        private void ReleaseSequencePlayer()
        {
            RestorePlayerInput();

            if (_sequencePlayer != null)
            {
                _sequencePlayer.UnFreeze();
            }

            _sequencePlayer = null;
        }

        /// <summary>
        /// Stores whether input detection was on, then turns it off and clears movement and
        /// character input so a key held on entry does not keep the player moving. With no linked
        /// input manager nothing is captured, and only Freeze holds the player.
        /// </summary>
        private void CaptureAndDisablePlayerInput(Character player)
        {
            _sequenceInputManager = player != null ? player.LinkedInputManager : null;
            if (_sequenceInputManager == null)
            {
                return;
            }

            _sequenceInputWasActive = _sequenceInputManager.InputDetectionActive;
            _sequenceInputStateCaptured = true;
            _sequenceInputManager.InputDetectionActive = false;
            _sequenceInputManager.ResetMovementInputState();
            player.ResetInput();
        }

        private void RestorePlayerInput()
        {
            if (_sequenceInputManager == null)
            {
                return;
            }

            // Movement state is cleared, and the previous detection flag is put back only if it
            // was captured, so a manager that was already off stays off.
            _sequenceInputManager.ResetMovementInputState();

            if (_sequenceInputStateCaptured)
            {
                _sequenceInputManager.InputDetectionActive = _sequenceInputWasActive;
            }

            _sequenceInputManager = null;
            _sequenceInputStateCaptured = false;
        }

        #endregion

        #region Debug / Editor

        /// <summary>
        /// Editor context-menu action: clears completion, re-arms the trigger, hides the
        /// post-narrative objects and, in play mode, requests an immediate save of that state.
        /// </summary>
        [ContextMenu("Debug/Reset Encounter Completion")]
        private void DebugResetEncounterCompletion()
        {
            hasCompleted = false;
            _triggered = false;
            ApplyCompletionState(false);

            if (Application.isPlaying)
            {
                BedController.SetImmediateSave?.Invoke();
            }
        }

        /// <summary>
        /// Marks completion without playing the encounter and, in play mode, saves it at once.
        /// </summary>
        [ContextMenu("Debug/Mark Encounter Complete")]
        private void DebugMarkEncounterComplete()
        {
            hasCompleted = true;
            ApplyCompletionState(true);

            if (Application.isPlaying)
            {
                BedController.SetImmediateSave?.Invoke();
            }
        }

        #endregion

        #region Music

        /// <summary>
        /// Fades the narrative clip in on an AudioSource added to this object while fading the
        /// current music out, both over musicFadeDuration. The sound manager's Music track is
        /// preferred for the fade-out, and the playlist source is used only when no sound manager
        /// instance exists. Example: original track 0.7 and soundtrackVolume 0.8 give 0.4 and 0.35
        /// halfway.
        /// </summary>
        private IEnumerator StartNarrativeMusic()
        {
            if (playlistManager == null)
            {
                playlistManager = Object.FindObjectOfType<MMSMPlaylistManagerExtended>();
            }

            // The previous enabled state is kept so the stop and restore paths put it back instead
            // of forcing it on.
            _playlistManagerWasEnabled = playlistManager != null && playlistManager.enabled;
            if (playlistManager != null)
            {
                playlistManager.enabled = false;
            }

            AudioSource playlistSource = playlistManager != null ? playlistManager.CurrentAudioSource : null;
            // Only a source that is playing at this moment is kept as a fallback.
            _fallbackMusicSource = playlistSource != null && playlistSource.isPlaying ? playlistSource : null;
            _fallbackMusicSourceVolume = _fallbackMusicSource != null ? _fallbackMusicSource.volume : 0f;

            // Fade down original music
            MMSoundManager soundManager = MMPersistentSingleton<MMSoundManager>.Instance;
            bool canFadeMusicTrack = soundManager != null;
            if (canFadeMusicTrack)
            {
                _originalMusicTrackVolume = soundManager.GetTrackVolume(MMSoundManager.MMSoundManagerTracks.Music, false);
            }

            // Play narrative track on a separate source
            AudioClip narrativeClip = NarrativeSoundtrack;
            if (narrativeClip != null)
            {
                // Added at volume 0 and looped; this component is destroyed again when the music
                // is stopped or restored.
                _musicSource = gameObject.AddComponent<AudioSource>();
                _musicSource.clip = narrativeClip;
                _musicSource.loop = true;
                _musicSource.volume = 0f;
                _musicSource.Play();
            }

            bool complete = false;
            // The tween runs even without a narrative clip, so the existing music is still faded
            // out.
            LeanTween.value(gameObject, 0f, 1f, musicFadeDuration)
            .setOnUpdate((float t) =>
            {
                if (_musicSource != null) _musicSource.volume = Mathf.Lerp(0f, SoundtrackVolume, t);

                if (canFadeMusicTrack)
                {
                    soundManager.SetVolumeMusic(Mathf.Lerp(_originalMusicTrackVolume, 0f, t));
                }
                else if (_fallbackMusicSource != null)
                {
                    _fallbackMusicSource.volume = Mathf.Lerp(_fallbackMusicSourceVolume, 0f, t);
                }
            })
            .setOnComplete(() => complete = true);

            while (!complete) yield return null;
        }

        /// <summary>
        /// Reverse of StartNarrativeMusic: the narrative source fades from its current volume to 0
        /// while the Music track returns from 0 to the captured volume, or the fallback source to
        /// its stored volume. Afterwards the added source is destroyed, the playlist manager's
        /// state restored and the captured values reset.
        /// </summary>
        private IEnumerator StopNarrativeMusic()
        {
            bool complete = false;

            float currentNarrativeVolume = _musicSource != null ? _musicSource.volume : 0f;
            float targetMusicTrackVolume = _originalMusicTrackVolume >= 0f ? _originalMusicTrackVolume : 1f;

            MMSoundManager soundManager = MMPersistentSingleton<MMSoundManager>.Instance;
            bool canRestoreMusicTrack = soundManager != null && _originalMusicTrackVolume >= 0f;

            LeanTween.value(gameObject, 0f, 1f, musicFadeDuration)
            .setOnUpdate((float t) =>
            {
                if (_musicSource != null)
                {
                    _musicSource.volume = Mathf.Lerp(currentNarrativeVolume, 0f, t);
                }

                if (canRestoreMusicTrack)
                {
                    soundManager.SetVolumeMusic(Mathf.Lerp(0f, targetMusicTrackVolume, t));
                }
                else if (_fallbackMusicSource != null)
                {
                    _fallbackMusicSource.volume = Mathf.Lerp(0f, _fallbackMusicSourceVolume, t);
                }
            })
            .setOnComplete(() => complete = true);

            while (!complete) yield return null;

            // Stop narrative track and destroy source
            if (_musicSource != null)
            {
                _musicSource.Stop();
                Destroy(_musicSource);
                _musicSource = null;
            }

            if (playlistManager != null)
            {
                playlistManager.enabled = _playlistManagerWasEnabled;
            }

            _originalMusicTrackVolume = -1f;
            _fallbackMusicSource = null;
            _fallbackMusicSourceVolume = 0f;
        }

        /// <summary>
        /// Unfaded counterpart used when a run is interrupted; it applies the same restores at once
        /// and resets the same fields.
        /// </summary>
        private void RestoreMusicImmediate()
        {
            if (_musicSource != null)
            {
                _musicSource.Stop();
                Destroy(_musicSource);
                _musicSource = null;
            }

            MMSoundManager soundManager = MMPersistentSingleton<MMSoundManager>.Instance;
            if (soundManager != null && _originalMusicTrackVolume >= 0f)
            {
                soundManager.SetVolumeMusic(_originalMusicTrackVolume);
            }
            else if (_fallbackMusicSource != null)
            {
                _fallbackMusicSource.volume = _fallbackMusicSourceVolume;
            }

            if (playlistManager != null)
            {
                playlistManager.enabled = _playlistManagerWasEnabled;
            }

            _originalMusicTrackVolume = -1f;
            _fallbackMusicSource = null;
            _fallbackMusicSourceVolume = 0f;
        }

        #endregion

        /// <summary>
        /// Example: two BeforeDamage entries of 3 s with delayBetweenDialogues 0.5 take 3 + 0.5 + 3
        /// + 0.5 = 7 s. A placement with no non-empty entries adds no delay at all.
        /// </summary>
        private IEnumerator PlayDialogues(DialoguePlacement placement)
        {
            if (dialogues == null) yield break;

            // Becomes true after the first entry is shown; from then on a gap precedes each entry,
            // and one more gap follows the last.
            bool firstForThisPlacement = false;

            for (int i = 0; i < dialogues.Length; i++)
            {
                DialogueEntry entry = dialogues[i];
                if (entry.placement != placement) continue;
                if (string.IsNullOrEmpty(entry.text)) continue;

                if (firstForThisPlacement)
                    yield return new WaitForSeconds(delayBetweenDialogues);

                ShowDialogue(entry.text);
                yield return new WaitForSeconds(entry.displayTime);
                HideDialogue();

                firstForThisPlacement = true;
            }

            if (firstForThisPlacement)
            {
                yield return new WaitForSeconds(delayBetweenDialogues);
            }
        }

        /// <summary>
        /// Out-of-range indexes, an empty phase list or a missing animator are ignored, so a
        /// profile with fewer phases simply skips the later ones.
        /// </summary>
        private void TriggerPhase(int index)
        {
            if (antagonistAnimator == null) return;
            AnimatorPhase[] phases = ActiveAnimatorPhases;
            if (phases == null || index < 0 || index >= phases.Length) return;

            AnimatorPhase phase = phases[index];

            if (!string.IsNullOrEmpty(phase.transitionTrigger))
                antagonistAnimator.SetTrigger(phase.transitionTrigger);

            if (!string.IsNullOrEmpty(phase.trigger))
                antagonistAnimator.SetTrigger(phase.trigger);
        }

        private void ShowDialogue(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            // This component is passed as the owner so HideDialogue can hide the subtitle it
            // opened.
            ConversationRuntimeGuard.Instance.TryShowManualSubtitle(this, nameof(NarrativeSequenceTrigger), SpeakerName, SpeakerPortrait, text);
        }

        private void HideDialogue()
        {
            ConversationRuntimeGuard.Instance.HideManualSubtitle(this);
        }

        /// <summary>
        /// Frame-time based colour blend. Color.Lerp clamps past 1 and the last line sets the exact
        /// target, so a duration of 0 jumps straight there. Intensity is not changed.
        /// </summary>
        private IEnumerator TransitionLightColor(Light2D light, Color targetColor, float duration)
        {
            Color startColor = light.color;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                light.color = Color.Lerp(startColor, targetColor, elapsed / duration);
                yield return null;
            }

            light.color = targetColor;
        }

        /// <summary>
        /// The ambient override is cleared only after the light is back to its original colour.
        /// </summary>
        private IEnumerator RestoreEncounterLighting()
        {
            yield return StartCoroutine(TransitionLightColor(globalLight, _originalLightColor, lightTransitionDuration));

            if (timeOfDayHandler != null)
            {
                timeOfDayHandler.ClearAmbientLightOverride();
            }
        }

        private IEnumerator FlashRedOverlay()
        {
            float half = flashDuration * 0.5f;
            float elapsed = 0f;

            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                redOverlay.alpha = Mathf.Lerp(0f, 0.6f, elapsed / half);
                yield return null;
            }

            elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                redOverlay.alpha = Mathf.Lerp(0.6f, 0f, elapsed / half);
                yield return null;
            }

            redOverlay.alpha = 0f;

            if (timeBetweenChunks > flashDuration)
            {
                yield return new WaitForSeconds(timeBetweenChunks - flashDuration);
            }
        }

        /// <summary>
        /// One flash per damage chunk: the overlay rises to 0.6 alpha and the flash light to
        /// damageFlashLightIntensity over half of flashDuration, then both fall back. With
        /// flashDuration 0.15 and timeBetweenChunks 0.4, that is 0.075 s up, 0.075 s down and a
        /// 0.25 s wait. With neither overlay nor light, only timeBetweenChunks is waited.
        /// </summary>
        private IEnumerator FlashDamageEffects()
        {
            bool hasOverlay = redOverlay != null;
            bool hasDamageFlashLight = damageFlashLight != null;

            if (!hasOverlay && !hasDamageFlashLight)
            {
                yield return new WaitForSeconds(timeBetweenChunks);
                yield break;
            }

            float half = flashDuration * 0.5f;
            float elapsed = 0f;

            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                float progress = Mathf.Clamp01(elapsed / half);

                if (hasOverlay)
                {
                    redOverlay.alpha = Mathf.Lerp(0f, 0.6f, progress);
                }

                if (hasDamageFlashLight)
                {
                    damageFlashLight.color = damageLightColor;
                    damageFlashLight.intensity = Mathf.Lerp(0f, damageFlashLightIntensity, progress);
                }

                yield return null;
            }

            elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                float progress = Mathf.Clamp01(elapsed / half);

                if (hasOverlay)
                {
                    redOverlay.alpha = Mathf.Lerp(0.6f, 0f, progress);
                }

                if (hasDamageFlashLight)
                {
                    damageFlashLight.intensity = Mathf.Lerp(damageFlashLightIntensity, 0f, progress);
                }

                yield return null;
            }

            // Also covers a flashDuration of 0, where both loops are skipped.
            if (hasOverlay)
            {
                redOverlay.alpha = 0f;
            }

            if (hasDamageFlashLight)
            {
                damageFlashLight.intensity = 0f;
            }

            if (timeBetweenChunks > flashDuration)
            {
                yield return new WaitForSeconds(timeBetweenChunks - flashDuration);
            }
        }

        /// <summary>
        /// Eases the camera target's local position between two points using a 0 to 1 LeanTween
        /// value. A target destroyed mid-tween is left alone, and the wait still ends when the
        /// tween completes.
        /// </summary>
        private IEnumerator LerpCameraTarget(Vector3 from, Vector3 to, float duration, LeanTweenType ease)
        {
            if (_cameraTarget == null)
                yield break;

            bool complete = false;
            LeanTween.value(gameObject, 0f, 1f, duration)
                .setEase(ease)
                .setOnUpdate((float t) =>
                {
                    if (_cameraTarget != null)
                        _cameraTarget.localPosition = Vector3.Lerp(from, to, t);
                })
                .setOnComplete(() => complete = true);

            while (!complete) yield return null;
        }

        private void PlayParticles(ParticleSystem ps)
        {
            if (ps != null) ps.Play();
        }

        private void PlaySFX(AudioClip clip)
        {
            // PlayOneShot lets the appear, attack and disappear sounds overlap on the one source.
            if (sfxSource != null && clip != null) sfxSource.PlayOneShot(clip);
        }
    }
}
