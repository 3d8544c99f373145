// Stand-in for PixelCrushers.DialogueSystem.StandardUIQuestTrackTemplate (Dialogue System): one quest shown
// by the quest tracker. Nothing is drawn; it holds the heading it was given.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUIQuestTrackTemplate : MonoBehaviour
    {
        /// <summary>The quest heading shown.</summary>
        public string description { get; internal set; }
    }
}
