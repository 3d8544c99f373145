/*
 * When the Player-tagged collider enters this trigger, a subtitle box is shown, along with an
 * optional transform tween and an optional animator trigger. Exit or disable takes them down.
 * Subtitles go through ConversationRuntimeGuard, and each successful show is recorded in the
 * static ActiveDetails set so ForceCloseAllActiveDetails can close every open detail at once. The
 * portrait is the custom sprite unless CashGender mode is set, or no custom sprite is set but
 * gender settings are; then it comes from the Dialogue System actor by gender, with serialized
 * sprites as fallback. Awake records the target's starting local transform, and StopAnimation
 * restores it.
 */
namespace GallaTix.FuryCash.Gameplay
{
    using System.Collections.Generic;
    using PixelCrushers.DialogueSystem;
    using UnityEngine;
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(Collider2D))]
    public class EnvironmentDetail : MonoBehaviour
    {
        /// <summary>
        /// These are indices into the actor's spritePortraits list: 0 for gender selection 0, and 1
        /// for any other value.
        /// </summary>
        private const int CashMalePortraitIndex = 0;
        private const int CashFemalePortraitIndex = 1;
        /// <summary>
        /// This serves both as the tag that triggers the detail and as the default actor name for
        /// the portrait lookup.
        /// </summary>
        private const string DefaultCashActorName = "Player";
        /// <summary>
        /// The set is static, so it is shared by every instance. It holds only details whose
        /// subtitle was shown successfully.
        /// </summary>
        private static readonly HashSet<EnvironmentDetail> ActiveDetails = new();

        [Header("Dialogue Text")]
        [SerializeField] private string speakerName;
        [SerializeField] private DetailPortraitMode portraitMode;
        [SerializeField] private Sprite speakerPortrait;
        [SerializeField, TextArea] private string message;

        [Header("Character Portrait (Cash)")]
        [SerializeField] private CharacterGenderSelectedSO genderSettings;
        [SerializeField, HideInInspector] private Sprite malePortrait;
        [SerializeField, HideInInspector] private Sprite femalePortrait;

        [Header("Transform Animation")]
        [SerializeField] private DetailAnimation detailAnimation;
        [SerializeField] private Transform animationTarget;
        [SerializeField] private float animationSpeed = 1f;
        [SerializeField] private float animationIntensity = 1f;
        [SerializeField] private bool looping = true;

        [Header("Optional - Animator Trigger")]
        [SerializeField] private Animator animator;
        [SerializeField] private string enterTrigger;
        [SerializeField] private string exitTrigger;

        /// <summary>
        /// A hash of zero means no trigger is configured, and it is checked before SetTrigger is
        /// called.
        /// </summary>
        private int enterHash;
        private int exitHash;
        private bool isAnimating;
        private bool isShowingDetail;
        private Vector3 initialLocalPosition;
        private Quaternion initialLocalRotation;
        private Vector3 initialLocalScale;

        /// <summary>
        /// Atualiza o conteúdo que será exibido pelo detalhe em runtime.
        /// </summary>
        public void Configure(string name, Sprite portrait, string text)
        {
            // Configure switches to Custom portrait mode so the given sprite is used as is. The
            // new content appears on the next trigger enter.
            speakerName = name;
            portraitMode = DetailPortraitMode.Custom;
            speakerPortrait = portrait;
            message = text;
        }

        private void Awake()
        {
            // With no target set, the object animates its own transform.
            if (animationTarget == null)
            {
                animationTarget = transform;
            }

            // The pose is captured once, so StopAnimation always returns to the Awake pose.
            initialLocalPosition = animationTarget.localPosition;
            initialLocalRotation = animationTarget.localRotation;
            initialLocalScale = animationTarget.localScale;

            if ((animator != null))
            {
                if (!string.IsNullOrEmpty(enterTrigger))
                    enterHash = Animator.StringToHash(enterTrigger);

                if (!string.IsNullOrEmpty(exitTrigger))
                    exitHash = Animator.StringToHash(exitTrigger);
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!collision.CompareTag(DefaultCashActorName))
                return;

            if (!string.IsNullOrEmpty(message))
            {
                ShowNPCSubtitlePanel(message);
            }

            // The isAnimating check stops a re-entry from stacking a second tween on the target.
            if ((detailAnimation != DetailAnimation.None) && (!isAnimating))
            {
                PlayAnimation();
            }

            if ((animator != null) && (enterHash != 0))
                animator.SetTrigger(enterHash);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!collision.CompareTag(DefaultCashActorName))
                return;

            // This closes the subtitle and stops the tween together.
            ForceCloseDetail();

            if ((animator != null) && (exitHash != 0))
                animator.SetTrigger(exitHash);
        }

        private void OnDisable()
        {
            // The subtitle is hidden and the bookkeeping cleared here. Any running tween is left as
            // it is.
            if (isShowingDetail)
            {
                HideNPCSubtitlePanel();
            }

            // Removing from the set even when nothing is showing keeps disabled objects out of the
            // static set.
            ActiveDetails.Remove(this);
            isShowingDetail = false;
        }

        public static void ForceCloseAllActiveDetails(bool forceDialogueUIReset = false)
        {
            // The set is copied first because ForceCloseDetail removes entries through
            // HideNPCSubtitlePanel, and a HashSet cannot change while it is being enumerated.
            var detailsSnapshot = new EnvironmentDetail[ActiveDetails.Count];
            ActiveDetails.CopyTo(detailsSnapshot);

            for (int i = 0; i < detailsSnapshot.Length; i++)
            {
                if (detailsSnapshot[i] != null)
                {
                    detailsSnapshot[i].ForceCloseDetail();
                }
            }

            // The dialogue UI is hidden when a reset is forced or at least one detail was open.
            // With no open detail and no force, nothing more happens.
            if (forceDialogueUIReset || detailsSnapshot.Length > 0)
            {
                HideDialogueUIImmediate(forceDialogueUIReset);
            }
        }

        public static void ResetDetailUIState()
        {
            HideDialogueUIImmediate(false);
        }

        /// <summary>
        /// Exibe o conteúdo configurado usando a subtitle/detail box do Dialogue System.
        /// </summary>
        private void ShowNPCSubtitlePanel(string text)
        {
            var effectivePortrait = ResolveSpeakerPortrait();
            // Dialogue System formatting markup is parsed into plain display text before it is
            // passed on.
            var parsedText = PixelCrushers.DialogueSystem.FormattedText.Parse(text, null).text;

            // Only a successful show marks this detail as open. A refused show leaves it
            // untracked, so a later close has nothing to hide.
            if (ConversationRuntimeGuard.Instance.TryShowManualSubtitle(
                this,
                nameof(EnvironmentDetail),
                speakerName,
                effectivePortrait,
                parsedText))
            {
                isShowingDetail = true;
                ActiveDetails.Add(this);
            }
        }

        private Sprite ResolveSpeakerPortrait()
        {
            if (!ShouldUseCashGenderPortrait())
            {
                return speakerPortrait;
            }

            var genderPortrait = ResolveCashGenderPortrait();
            return genderPortrait != null ? genderPortrait : speakerPortrait;
        }

        private bool ShouldUseCashGenderPortrait()
        {
            if (portraitMode == DetailPortraitMode.CashGender)
            {
                return true;
            }

            // Without an explicit CashGender mode, the gender portrait is still used when the
            // custom sprite is empty and gender settings are assigned.
            return speakerPortrait == null
                && genderSettings != null;
        }

        private Sprite ResolveCashGenderPortrait()
        {
            // Missing settings count as selection 0.
            int genderSelection = genderSettings != null ? genderSettings.genderSelection : 0;
            int cashPortraitIndex = genderSelection == 0 ? CashMalePortraitIndex : CashFemalePortraitIndex;
            string cashActorName = genderSettings != null && !string.IsNullOrEmpty(genderSettings.playerActorName)
                ? genderSettings.playerActorName
                : DefaultCashActorName;

            var cashActor = DialogueManager.MasterDatabase != null
                ? DialogueManager.MasterDatabase.GetActor(cashActorName)
                : null;

            // The database portrait wins. The serialized male or female sprite is used only when
            // the actor is missing or its list is too short; for example, selection 1 with an
            // actor holding one portrait falls back to femalePortrait.
            if (cashActor != null && cashPortraitIndex >= 0 && cashPortraitIndex < cashActor.spritePortraits.Count)
            {
                return cashActor.spritePortraits[cashPortraitIndex];
            }

            return genderSelection == 0 ? malePortrait : femalePortrait;
        }

        /// <summary>
        /// Esconde o conteúdo de detalhe utilizado pelo Dialogue System.
        /// </summary>
        private void HideNPCSubtitlePanel()
        {
            ConversationRuntimeGuard.Instance.HideManualSubtitle(this);
            isShowingDetail = false;
            ActiveDetails.Remove(this);
        }

        private void ForceCloseDetail()
        {
            // Returning early when nothing is open or running lets repeated exit events pass
            // harmlessly.
            if (!isShowingDetail && !isAnimating)
            {
                return;
            }

            HideNPCSubtitlePanel();
            StopAnimation();
        }

        private static void HideDialogueUIImmediate(bool stopRunningConversations)
        {
            // When a stop is requested, running conversations are stopped before hiding. Otherwise
            // an active conversation leaves the UI untouched.
            if (stopRunningConversations && DialogueManager.isConversationActive)
            {
                DialogueManager.StopAllConversations();
            }
            else if (DialogueManager.isConversationActive)
            {
                return;
            }

            var dialogueUI = DialogueManager.standardDialogueUI;
            if (dialogueUI == null || dialogueUI.conversationUIElements == null)
            {
                return;
            }

            dialogueUI.conversationUIElements.HideImmediate();
        }

        /// <summary>
        /// Executa a animação de transform configurada no inspector.
        /// </summary>
        private void PlayAnimation()
        {
            isAnimating = true;

            var targetTransform = animationTarget;
            // Speed is floored at 0.1, so duration is at most 10 s. Speed 2 gives 0.5 s, and speed
            // 0 gives 10 s.
            float duration = 1f / Mathf.Max(animationSpeed, 0.1f);
            float intensity = animationIntensity;
            switch (detailAnimation)
            {
                case DetailAnimation.None:
                    return;
                case DetailAnimation.Rock:
                {
                    float angle = 8f * intensity;
                    // The Z rotation ping-pongs between its current value and the angle, which is
                    // 8 degrees at intensity 1.
                    LeanTween.rotateZ(targetTransform.gameObject, angle, duration * 0.5f)
                        .setEaseInOutSine()
                        .setLoopPingPong();
                    break;
                }
                case DetailAnimation.Jiggle:
                {
                    float angle = 5f * intensity;
                    // looping only affects Jiggle: -1 repeats forever, otherwise the shake runs
                    // three cycles.
                    LeanTween.rotateZ(targetTransform.gameObject, angle, duration * 0.1f)
                        .setEaseShake()
                        .setLoopClamp()
                        .setRepeat(looping ? -1 : 3);
                    break;
                }
                case DetailAnimation.Bounce:
                {
                    float offset = 0.15f * intensity;
                    var pos = targetTransform.localPosition;
                    // The target Y is measured from the current local position, so the object
                    // rises by 0.15 × intensity and comes back down.
                    LeanTween.moveLocalY(targetTransform.gameObject, pos.y + offset, duration * 0.3f)
                        .setEaseOutQuad()
                        .setLoopPingPong();
                    break;
                }
                case DetailAnimation.Float:
                {
                    float offset = 0.1f * intensity;
                    var pos = targetTransform.localPosition;
                    LeanTween.moveLocalY(targetTransform.gameObject, pos.y + offset, duration)
                        .setEaseInOutSine()
                        .setLoopPingPong();
                    break;
                }
                case DetailAnimation.Pulse:
                {
                    // The target scale is based on the Awake scale, so intensity 1 grows it by 8%,
                    // from 1 to 1.08.
                    var targetScale = initialLocalScale * (1f + 0.08f * intensity);
                    LeanTween.scale(targetTransform.gameObject, targetScale, duration * 0.5f)
                        .setEaseInOutSine()
                        .setLoopPingPong();
                    break;
                }
                case DetailAnimation.Swing:
                {
                    float angle = 12f * intensity;
                    LeanTween.rotateZ(targetTransform.gameObject, angle, duration * 0.7f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(-angle);
                    break;
                }
            }
        }

        /// <summary>
        /// Interrompe a animação e restaura a transformação inicial do objeto.
        /// </summary>
        private void StopAnimation()
        {
            if (!isAnimating)
                return;

            isAnimating = false;
            // Every LeanTween on the target GameObject is cancelled, then its position, rotation
            // and scale snap back to the Awake values.
            LeanTween.cancel(animationTarget.gameObject);

            animationTarget.localPosition = initialLocalPosition;
            animationTarget.localRotation = initialLocalRotation;
            animationTarget.localScale = initialLocalScale;
        }
    }
}
