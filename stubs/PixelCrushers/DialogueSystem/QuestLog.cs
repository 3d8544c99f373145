// Stand-in for PixelCrushers.DialogueSystem.QuestLog (Dialogue System): quests and their entries, kept in
// the Lua table Quest: Quest["name"].State holds the state as a lower-case word ("active", "success",
// "returnToNPC"...), Entry_n / Entry_n_State the entries, Track whether the tracker shows it. Titles come
// from the database rows loaded into that table, descriptions from what scripts put there.
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>Called by a quest state observer with the quest's name and new state.</summary>
    public delegate void QuestChangedDelegate(string title, QuestState newState);

    public static class QuestLog
    {
        /// <summary>Raised when a quest or entry state changes, or all quests are reset.</summary>
        internal static event Action QuestsChanged;

        /// <summary>The Lua observers behind the quest state observers, so that they can be removed.</summary>
        private static readonly List<(string questName, LuaWatchFrequency frequency, QuestChangedDelegate handler, LuaChangedDelegate observer)> s_stateObservers =
            new List<(string, LuaWatchFrequency, QuestChangedDelegate, LuaChangedDelegate)>();

        static QuestLog()
        {
            Engine.Restarted += () => s_stateObservers.Clear();
        }

        public static QuestState GetQuestState(string questName)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row == null ? QuestState.Unassigned : StringToState(ReadString(row, "State"));
        }

        public static void SetQuestState(string questName, QuestState state)
        {
            Table row = DialogueLua.GetQuestRow(questName, true);
            if (row == null)
            {
                return;
            }
            row["State"] = StateToString(state);
            QuestsChanged?.Invoke();
        }

        /// <summary>The names of the quests whose state is one of the given flags, sorted by name.</summary>
        public static string[] GetAllQuests(QuestState flags)
        {
            var quests = new List<string>();
            foreach (TablePair pair in DialogueLua.GetTable(DialogueLua.QuestTableName).Pairs)
            {
                if (pair.Key.Type != DataType.String || pair.Value.Type != DataType.Table)
                {
                    continue;
                }
                QuestState state = StringToState(ReadString(pair.Value.Table, "State"));
                if ((state & flags) != 0)
                {
                    quests.Add(pair.Key.String);
                }
            }
            quests.Sort(StringComparer.Ordinal);
            return quests.ToArray();
        }

        /// <summary>The quest's title, or its name when it has none; empty for an unknown quest.</summary>
        public static string GetQuestTitle(string questName)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            if (row == null)
            {
                return string.Empty;
            }
            string title = ReadString(row, "Title");
            return string.IsNullOrEmpty(title) ? questName : title;
        }

        /// <summary>The quest's description; empty when it has none.</summary>
        public static string GetQuestDescription(string questName)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row == null ? string.Empty : ReadString(row, "Description") ?? string.Empty;
        }

        /// <summary>The quest's description (one description for every state here).</summary>
        public static string GetQuestDescription(string questName, QuestState state)
        {
            return GetQuestDescription(questName);
        }

        public static bool IsQuestTrackingEnabled(string questName)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row != null && new Lua.Result(row.Get("Track")).AsBool;
        }

        public static int GetQuestEntryCount(string questName)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row == null ? 0 : new Lua.Result(row.Get("Entry_Count")).AsInt;
        }

        /// <summary>The text of entry entryNumber (counted from 1).</summary>
        public static string GetQuestEntry(string questName, int entryNumber)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row == null ? string.Empty : ReadString(row, "Entry_" + entryNumber) ?? string.Empty;
        }

        public static QuestState GetQuestEntryState(string questName, int entryNumber)
        {
            Table row = DialogueLua.GetQuestRow(questName, false);
            return row == null ? QuestState.Unassigned : StringToState(ReadString(row, "Entry_" + entryNumber + "_State"));
        }

        public static void SetQuestEntryState(string questName, int entryNumber, QuestState state)
        {
            Table row = DialogueLua.GetQuestRow(questName, true);
            if (row == null)
            {
                return;
            }
            row["Entry_" + entryNumber + "_State"] = StateToString(state);
            if (new Lua.Result(row.Get("Entry_Count")).AsInt < entryNumber)
            {
                row["Entry_Count"] = entryNumber;
            }
            QuestsChanged?.Invoke();
        }

        /// <summary>The word a state is kept as in Lua.</summary>
        public static string StateToString(QuestState state)
        {
            return state switch
            {
                QuestState.Active => "active",
                QuestState.Success => "success",
                QuestState.Failure => "failure",
                QuestState.Abandoned => "abandoned",
                QuestState.Grantable => "grantable",
                QuestState.ReturnToNPC => "returnToNPC",
                _ => "unassigned"
            };
        }

        /// <summary>The state a Lua word stands for (any case); unknown words and nil are Unassigned.</summary>
        internal static QuestState StringToState(string s)
        {
            switch (s?.Trim().ToLowerInvariant())
            {
                case "active":
                    return QuestState.Active;
                case "success":
                    return QuestState.Success;
                case "failure":
                    return QuestState.Failure;
                case "abandoned":
                    return QuestState.Abandoned;
                case "grantable":
                    return QuestState.Grantable;
                case "returntonpc":
                    return QuestState.ReturnToNPC;
                default:
                    return QuestState.Unassigned;
            }
        }

        /// <summary>Calls questChangedHandler whenever Quest[questName].State changes, checked at the given frequency.</summary>
        public static void AddQuestStateObserver(string questName, LuaWatchFrequency frequency, QuestChangedDelegate questChangedHandler)
        {
            LuaChangedDelegate observer = (watchItem, newValue) => questChangedHandler(questName, StringToState(newValue.AsString));
            s_stateObservers.Add((questName, frequency, questChangedHandler, observer));
            DialogueManager.AddLuaObserver(StateExpression(questName), frequency, observer);
        }

        /// <summary>Removes the observers added with the same quest, frequency and handler.</summary>
        public static void RemoveQuestStateObserver(string questName, LuaWatchFrequency frequency, QuestChangedDelegate questChangedHandler)
        {
            foreach (var added in s_stateObservers.FindAll(o => o.questName == questName && o.frequency == frequency && Equals(o.handler, questChangedHandler)))
            {
                DialogueManager.RemoveLuaObserver(StateExpression(questName), frequency, added.observer);
                s_stateObservers.Remove(added);
            }
        }

        private static string StateExpression(string questName)
        {
            return DialogueLua.QuestTableName + "[\"" + questName + "\"].State";
        }

        /// <summary>Tells listeners (quest trackers) that quests changed some other way, e.g. a reset.</summary>
        internal static void NotifyQuestsChanged()
        {
            QuestsChanged?.Invoke();
        }

        /// <summary>The quest functions that dialogue scripts call.</summary>
        internal static void RegisterLuaFunctions()
        {
            Lua.RegisterCallback("SetQuestState", args =>
            {
                SetQuestState(args.AsType(0, "SetQuestState", DataType.String).String, StringToState(new Lua.Result(args[1]).AsString));
                return DynValue.Nil;
            });
            Lua.RegisterCallback("SetQuestEntryState", args =>
            {
                SetQuestEntryState(args.AsType(0, "SetQuestEntryState", DataType.String).String,
                    new Lua.Result(args[1]).AsInt, StringToState(new Lua.Result(args[2]).AsString));
                return DynValue.Nil;
            });
        }

        private static string ReadString(Table row, string field)
        {
            DynValue value = row.Get(field);
            return value.IsNil() ? null : new Lua.Result(value).AsString;
        }
    }
}
