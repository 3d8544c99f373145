// Stand-in for PixelCrushers.DialogueSystem.PersistentDataManager (Dialogue System): resets the dialogue
// data kept in Lua (variables, quest states).
namespace PixelCrushers.DialogueSystem
{
    public static class PersistentDataManager
    {
        /// <summary>Puts the Lua tables back to the database's initial values (variables emptied).</summary>
        public static void Reset()
        {
            DialogueLua.ResetTables(DialogueManager.masterDatabase);
            QuestLog.NotifyQuestsChanged();
        }
    }
}
