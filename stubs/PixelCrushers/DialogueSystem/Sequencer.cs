// Stand-in for PixelCrushers.DialogueSystem.Sequencer (Dialogue System): cutscene commands of dialogue
// entries. Plain here: only messages are handled, which let a conversation go on that waits for them.
namespace PixelCrushers.DialogueSystem
{
    public static class Sequencer
    {
        /// <summary>Sends a sequencer message (what WaitForMessage(X) / @Message(X) in a sequence waits for).</summary>
        public static void Message(string message)
        {
            DialogueManager.instance?.ReceiveSequencerMessage(message);
        }
    }
}
