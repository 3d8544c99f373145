// Stand-in for PixelCrushers.DialogueSystem.FormattedText (Dialogue System): dialogue text with its markup
// worked out: [var=Name] becomes the variable's value, [lua(code)] the code's value, and layout tags
// ([em1]..[/em1], [a], [f], [nosubtitle], [auto], [pic=n], [position=n], [panel=n]) are taken out.
using System.Text.RegularExpressions;

namespace PixelCrushers.DialogueSystem
{
    public class FormattedText
    {
        private static readonly Regex VariableTag = new Regex(@"\[var=([^\]]+)\]");
        private static readonly Regex LuaTag = new Regex(@"\[lua\((.*?)\)\]");
        private static readonly Regex LayoutTag = new Regex(@"\[(?:/?em\d|a|f|nosubtitle|auto|pic[ac]?=\d+|position=\d+|panel=\d+)\]");

        /// <summary>The text to show.</summary>
        public string text { get; }

        private FormattedText(string text)
        {
            this.text = text;
        }

        /// <summary>Works out the markup of rawText; emphasisSettings (colours of [em] tags) is not used here.</summary>
        public static FormattedText Parse(string rawText, object emphasisSettings = null)
        {
            if (string.IsNullOrEmpty(rawText))
            {
                return new FormattedText(string.Empty);
            }
            string result = VariableTag.Replace(rawText, match => DialogueLua.GetVariable(match.Groups[1].Value.Trim()).AsString);
            result = LuaTag.Replace(result, match => Lua.Run("return " + match.Groups[1].Value).AsString);
            result = LayoutTag.Replace(result, string.Empty);
            return new FormattedText(result);
        }
    }
}
