// Stand-in for PixelCrushers.DialogueSystem.DialogueLua (Dialogue System): the dialogue data kept in Lua.
// Variables live in the Lua table Variable; quests and items in Item (Quest is the same table); actors in
// Actor. The tables are filled from a dialogue database when the dialogue system starts or is reset.
using System.Collections.Generic;
using MoonSharp.Interpreter;
using Newtonsoft.Json.Linq;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        internal const string VariableTableName = "Variable";
        internal const string ItemTableName = "Item";
        internal const string QuestTableName = "Quest";
        internal const string ActorTableName = "Actor";

        /// <summary>Sets Variable[variable] to a number, string or boolean.</summary>
        public static void SetVariable(string variable, object value)
        {
            if (string.IsNullOrEmpty(variable))
            {
                return;
            }
            GetTable(VariableTableName).Set(variable, Lua.ToLua(value));
        }

        /// <summary>The value of Variable[variable] (no value when it was never set).</summary>
        public static Lua.Result GetVariable(string variable)
        {
            if (string.IsNullOrEmpty(variable))
            {
                return Lua.noResult;
            }
            return new Lua.Result(GetTable(VariableTableName).Get(variable));
        }

        /// <summary>A global table of the environment, made again if a script replaced it.</summary>
        internal static Table GetTable(string tableName)
        {
            DynValue value = Lua.Environment.Globals.Get(tableName);
            if (value.Type == DataType.Table)
            {
                return value.Table;
            }
            var table = new Table(Lua.Environment);
            Lua.Environment.Globals[tableName] = table;
            return table;
        }

        /// <summary>The row of Item for a quest or item; made when create is set.</summary>
        internal static Table GetItemRow(string itemName, bool create)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return null;
            }
            Table items = GetTable(ItemTableName);
            DynValue row = items.Get(itemName);
            if (row.Type == DataType.Table)
            {
                return row.Table;
            }
            if (!create)
            {
                return null;
            }
            var newRow = new Table(Lua.Environment);
            newRow["Name"] = itemName;
            items[itemName] = newRow;
            return newRow;
        }

        /// <summary>
        /// Empties Variable, Item/Quest and Actor and fills them from the database (its initial quest
        /// states, descriptions and entries). Registered functions stay.
        /// </summary>
        internal static void ResetTables(DialogueDatabase database)
        {
            Script environment = Lua.Environment;
            var variables = new Table(environment);
            var items = new Table(environment);
            var actors = new Table(environment);
            environment.Globals[VariableTableName] = variables;
            environment.Globals[ItemTableName] = items;
            environment.Globals[QuestTableName] = items;
            environment.Globals[ActorTableName] = actors;
            if (database == null)
            {
                return;
            }
            foreach (Actor actor in database.actors)
            {
                if (actor == null || string.IsNullOrEmpty(actor.Name))
                {
                    continue;
                }
                var row = new Table(environment);
                row["Name"] = actor.Name;
                actors[actor.Name] = row;
            }
            foreach (Item item in database.items)
            {
                if (item == null || string.IsNullOrEmpty(item.Name))
                {
                    continue;
                }
                items[item.Name] = ItemToRow(environment, item);
            }
        }

        private static Table ItemToRow(Script environment, Item item)
        {
            var row = new Table(environment);
            row["Name"] = item.Name;
            row["Is_Item"] = item.IsItem;
            if (!string.IsNullOrEmpty(item.Title))
            {
                row["Title"] = item.Title;
            }
            row["Description"] = item.Description ?? string.Empty;
            if (!string.IsNullOrEmpty(item.SuccessDescription))
            {
                row["Success_Description"] = item.SuccessDescription;
            }
            if (!string.IsNullOrEmpty(item.FailureDescription))
            {
                row["Failure_Description"] = item.FailureDescription;
            }
            if (!item.IsItem)
            {
                row["State"] = QuestLog.StateToString(item.State);
                row["Track"] = item.Track;
                row["Entry_Count"] = item.Entries.Count;
                for (int i = 0; i < item.Entries.Count; i++)
                {
                    Item.Entry entry = item.Entries[i];
                    row["Entry_" + (i + 1)] = entry?.Text ?? string.Empty;
                    row["Entry_" + (i + 1) + "_State"] = QuestLog.StateToString(entry?.State ?? QuestState.Unassigned);
                }
            }
            return row;
        }

        /// <summary>The Variable and Item tables as JSON (what a saved game keeps of the dialogue data).</summary>
        internal static string ExportTables()
        {
            var data = new JObject
            {
                [VariableTableName] = TableToJson(GetTable(VariableTableName)),
                [ItemTableName] = TableToJson(GetTable(ItemTableName))
            };
            return data.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static JObject TableToJson(Table table)
        {
            var json = new JObject();
            var seen = new HashSet<string>();
            foreach (TablePair pair in table.Pairs)
            {
                string key = new Lua.Result(pair.Key).AsString;
                if (!seen.Add(key))
                {
                    continue;
                }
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
