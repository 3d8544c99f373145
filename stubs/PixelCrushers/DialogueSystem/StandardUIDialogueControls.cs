// Stand-in for PixelCrushers.DialogueSystem.StandardUIDialogueControls (Dialogue System): the panels of a
// conversation in the dialogue UI. Nothing is drawn; it holds whether they are shown and the NPC subtitle panel.
using System;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class StandardUIDialogueControls
    {
        public bool isVisible { get; private set; }

        public StandardUISubtitlePanel defaultNPCSubtitlePanel;

        public void Show()
        {
            isVisible = true;
        }

        /// <summary>Hides the panels at once, without a closing animation.</summary>
        public void HideImmediate()
        {
            isVisible = false;
        }
    }
}
