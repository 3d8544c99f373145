// Stand-in for PixelCrushers.DialogueSystem.DialogueLua (Dialogue System): the dialogue data kept in Lua.
// Variables live in the Lua table Variable, quests in Quest. The tables are filled from a dialogue database
// when the dialogue system starts or is reset.
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        internal const string VariableTableName = "Variable";
        internal const string QuestTableName = "Quest";

        /// <summary>Sets Variable[variable] to a number, string or boolean.</summary>
        public static void SetVariable(string variable, object value)
        {
            GetTable(VariableTableName).Set(variable, DynValue.FromObject(Lua.Environment, value));
        }

        /// <summary>The value of Variable[variable] (nil when it was never set).</summary>
        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(GetTable(VariableTableName).Get(variable));
        }

        internal static Table GetTable(string tableName)
        {
            return Lua.Environment.Globals.Get(tableName).Table;
        }

        /// <summary>The row of Quest for a quest (null for no name); made when create is set.</summary>
        internal static Table GetQuestRow(string questName, bool create)
        {
            if (string.IsNullOrEmpty(questName))
            {
                return null;
            }
            Table quests = GetTable(QuestTableName);
            DynValue row = quests.Get(questName);
            if (row.Type == DataType.Table)
            {
                return row.Table;
            }
            if (!create)
            {
                return null;
            }
            var newRow = new Table(Lua.Environment);
            quests[questName] = newRow;
            return newRow;
        }

        /// <summary>
        /// Empties Variable and Quest and fills Quest from the database (each quest's title, initial state
        /// and tracking). Registered functions stay.
        /// </summary>
        internal static void ResetTables(DialogueDatabase database)
        {
            Script environment = Lua.Environment;
            var quests = new Table(environment);
            environment.Globals[VariableTableName] = new Table(environment);
            environment.Globals[QuestTableName] = quests;
            if (database == null)
            {
                return;
            }
            foreach (Item item in database.items)
            {
                var row = new Table(environment);
                row["Title"] = item.Title;
                row["State"] = QuestLog.StateToString(item.State);
                row["Track"] = item.Track;
                quests[item.Name] = row;
            }
        }
    }
}
