// Stand-in for PixelCrushers.DialogueSystem.QuestState (Dialogue System): quest and quest entry states,
// as flags so that several states can be asked for at once (QuestLog.GetAllQuests).
using System;

namespace PixelCrushers.DialogueSystem
{
    [Flags]
    public enum QuestState
    {
        Unassigned = 1,
        Active = 2,
        Success = 4,
        Failure = 8,
        Abandoned = 16,
        Grantable = 32,
        ReturnToNPC = 64
    }
}
