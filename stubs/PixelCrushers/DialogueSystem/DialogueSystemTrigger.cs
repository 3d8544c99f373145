// Stand-in for PixelCrushers.DialogueSystem.DialogueSystemTrigger (Dialogue System): a component whose use
// runs its Lua code.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemTrigger : MonoBehaviour
    {
        /// <summary>Lua run on use (optional).</summary>
        public string luaCode;

        public void OnUse()
        {
            if (!string.IsNullOrEmpty(luaCode))
            {
                Lua.Run(luaCode);
            }
        }
    }
}
