// Stand-in for PixelCrushers.DialogueSystem.DialogueManager (Dialogue System): static access to the
// dialogue system controller of the scene (its database, conversations and dialogue UI) and to Lua observers.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        private static DialogueSystemController s_instance;

        /// <summary>The controller of the scene, or null when there is none.</summary>
        public static DialogueSystemController instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Object.FindObjectOfType<DialogueSystemController>();
                }
                return s_instance != null ? s_instance : null;
            }
        }

        /// <summary>The database the controller loaded (null without a controller).</summary>
        public static DialogueDatabase masterDatabase => instance != null ? instance.masterDatabase : null;

        /// <summary>Same as masterDatabase.</summary>
        public static DialogueDatabase MasterDatabase => masterDatabase;

        public static bool isConversationActive => instance != null && instance.isConversationActive;

        /// <summary>The controller's dialogue UI, or null.</summary>
        public static StandardDialogueUI standardDialogueUI => instance != null ? instance.standardDialogueUI : null;

        /// <summary>Starts the conversation with this title (see DialogueSystemController.StartConversation).</summary>
        public static void StartConversation(string title, Transform actor = null)
        {
            instance?.StartConversation(title, actor);
        }

        public static void StopConversation()
        {
            instance?.StopConversation();
        }

        public static void StopAllConversations()
        {
            StopConversation();
        }

        /// <summary>Shows or hides the conversation panel of the dialogue UI.</summary>
        public static void SetDialoguePanel(bool show, bool immediate = false)
        {
            StandardDialogueUI ui = standardDialogueUI;
            if (ui == null)
            {
                return;
            }
            if (show)
            {
                ui.conversationUIElements.Show();
            }
            else
            {
                ui.conversationUIElements.HideImmediate();
            }
        }

        /// <summary>
        /// Calls luaChangedHandler with the new value whenever the Lua expression's value changes, checked
        /// every frame (EveryUpdate) or each time a conversation shows an entry (EveryDialogueEntry).
        /// </summary>
        public static void AddLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            LuaWatchers.Add(luaExpression, frequency, luaChangedHandler);
        }

        /// <summary>Removes the observers added with the same expression, frequency and handler.</summary>
        public static void RemoveLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            LuaWatchers.Remove(luaExpression, frequency, luaChangedHandler);
        }

        /// <summary>Called by a controller as it wakes: the first live one stays the instance.</summary>
        internal static bool TryClaimInstance(DialogueSystemController controller)
        {
            if (s_instance != null && s_instance != controller)
            {
                return false;
            }
            s_instance = controller;
            return true;
        }
    }
}
