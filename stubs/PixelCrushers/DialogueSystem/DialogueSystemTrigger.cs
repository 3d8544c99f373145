// Stand-in for PixelCrushers.DialogueSystem.DialogueSystemTrigger (Dialogue System): a component whose use
// runs its Lua code and starts its conversation.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemTrigger : MonoBehaviour
    {
        /// <summary>Lua run on use (optional).</summary>
        public string luaCode;

        /// <summary>Title of the conversation started on use (optional).</summary>
        public string conversation;

        public Transform conversationActor;

        /// <summary>The other participant; this object when unset.</summary>
        public Transform conversationConversant;

        public void OnUse()
        {
            if (!string.IsNullOrEmpty(luaCode))
            {
                Lua.Run(luaCode);
            }
            if (!string.IsNullOrEmpty(conversation))
            {
                DialogueManager.StartConversation(conversation, conversationActor, conversationConversant != null ? conversationConversant : transform);
            }
        }
    }
}
