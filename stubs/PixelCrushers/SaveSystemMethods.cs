// Stand-in for PixelCrushers.SaveSystemMethods (Pixel Crushers save system): the component whose methods
// save the game to a numbered slot. Here the saved game is the dialogue Lua state (variables, quests).
using MoonSharp.Interpreter;
using Newtonsoft.Json.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers
{
    public class SaveSystemMethods : MonoBehaviour
    {
        /// <summary>Saves the Variable and Quest tables as JSON under the PlayerPrefs key "Save" + slot number.</summary>
        public void SaveSlot(int slotNumber)
        {
            var data = new JObject
            {
                [DialogueLua.VariableTableName] = TableToJson(DialogueLua.GetTable(DialogueLua.VariableTableName)),
                [DialogueLua.QuestTableName] = TableToJson(DialogueLua.GetTable(DialogueLua.QuestTableName))
            };
            PlayerPrefs.SetString("Save" + slotNumber, data.ToString(Newtonsoft.Json.Formatting.None));
            PlayerPrefs.Save();
        }

        private static JObject TableToJson(Table table)
        {
            var json = new JObject();
            foreach (TablePair pair in table.Pairs)
            {
                string key = new Lua.Result(pair.Key).AsString;
                DynValue value = pair.Value;
                switch (value.Type)
                {
                    case DataType.Boolean:
                        json[key] = value.Boolean;
                        break;
                    case DataType.Number:
                        json[key] = value.Number;
                        break;
                    case DataType.String:
                        json[key] = value.String;
                        break;
                    case DataType.Table:
                        json[key] = TableToJson(value.Table);
                        break;
                }
            }
            return json;
        }
    }
}
