// Stand-in for PixelCrushers.DialogueSystem.StandardUIDialogueControls (Dialogue System): the panels of a
// conversation in the dialogue UI. Nothing is drawn; it holds whether they are shown and the subtitle put on them.
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class StandardUIDialogueControls
    {
        public bool isVisible { get; private set; }

        /// <summary>The subtitle on the panels: speaker name, portrait and text (null when none).</summary>
        public string subtitleSpeakerName { get; private set; }

        public Sprite subtitlePortrait { get; private set; }

        public string subtitleText { get; private set; }

        /// <summary>Puts the subtitle on the panels; nulls clear it.</summary>
        public void SetSubtitle(string speakerName, Sprite portrait, string text)
        {
            subtitleSpeakerName = speakerName;
            subtitlePortrait = portrait;
            subtitleText = text;
        }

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
