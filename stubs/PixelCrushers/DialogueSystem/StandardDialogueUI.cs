// Stand-in for PixelCrushers.DialogueSystem.StandardDialogueUI (Dialogue System): the dialogue UI component,
// plain: it holds its conversation panels.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardDialogueUI : MonoBehaviour
    {
        public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();
    }
}
