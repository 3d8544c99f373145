// Stand-in for PixelCrushers.DialogueSystem.DialogueActor (Dialogue System): names the database actor that
// a scene object stands for.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueActor : MonoBehaviour
    {
        /// <summary>The actor's name in the dialogue database.</summary>
        public string actor;
    }
}
