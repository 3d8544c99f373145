// Stand-in for MoreMountains.TopDownEngine.DialogueZone (MoreMountains TopDownEngine): a zone that plays its dialogue
// lines one activation at a time (nothing is drawn) and raises OnDialogueFinished after the last one.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    public class DialogueZone : ButtonActivated
    {
        [Header("Dialogue")]
        public DialogueElement[] Dialogue;
        public UnityEvent OnDialogueFinished = new UnityEvent();

        /// <summary>Whether a dialogue is being shown.</summary>
        public bool Playing { get; protected set; }

        protected int _currentIndex;

        public override void TriggerButtonAction()
        {
            if (!Playing)
            {
                if (!CheckNumberOfUses())
                {
                    PromptError();
                    return;
                }
                ActivateZone();
                StartDialogue();
                return;
            }
            NextLine();
        }

        protected virtual void StartDialogue()
        {
            if (Dialogue == null || Dialogue.Length == 0)
            {
                FinishDialogue();
                return;
            }
            _currentIndex = 0;
            Playing = true;
            if (!AlwaysShowPrompt)
            {
                HidePrompt();
            }
        }

        protected virtual void NextLine()
        {
            _currentIndex++;
            if (Dialogue == null || _currentIndex >= Dialogue.Length)
            {
                FinishDialogue();
            }
        }

        protected virtual void FinishDialogue()
        {
            Playing = false;
            _currentIndex = 0;
            OnDialogueFinished?.Invoke();
        }
    }
}
