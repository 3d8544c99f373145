// Stand-in for PixelCrushers.DialogueSystem.DialogueDebug (Dialogue System): the prefix of its log lines.
namespace PixelCrushers.DialogueSystem
{
    public static class DialogueDebug
    {
        /// <summary>Put before the dialogue system's own log messages.</summary>
        public static string Prefix => "Dialogue System";
    }
}
