// Stand-in for PixelCrushers.DialogueSystem.LuaWatchFrequency (Dialogue System): when a Lua observer is checked.
namespace PixelCrushers.DialogueSystem
{
    public enum LuaWatchFrequency
    {
        /// <summary>Checked once per frame.</summary>
        EveryUpdate,

        /// <summary>Checked each time a conversation shows a dialogue entry.</summary>
        EveryDialogueEntry
    }
}
