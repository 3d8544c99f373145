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

        protected bool _playing;
        protected int _currentIndex;

        /// <summary>Starts the dialogue, or moves to its next line while it plays.</summary>
        public override void TriggerButtonAction()
        {
            if (_playing)
            {
                _currentIndex++;
                if (Dialogue == null || _currentIndex >= Dialogue.Length)
                {
                    FinishDialogue();
                }
                return;
            }
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            ActivateZone();
            if (Dialogue == null || Dialogue.Length == 0)
            {
                FinishDialogue();
                return;
            }
            _currentIndex = 0;
            _playing = true;
            if (!AlwaysShowPrompt)
            {
                HidePrompt();
            }
        }

        protected virtual void FinishDialogue()
        {
            _playing = false;
            _currentIndex = 0;
            OnDialogueFinished?.Invoke();
        }
    }
}
