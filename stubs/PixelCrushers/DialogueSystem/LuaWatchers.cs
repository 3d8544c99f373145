// Part of the Dialogue System stand-in (no type of its own in the original): the hidden runner that keeps
// the Lua observers and checks them, the EveryUpdate ones in its Update. Engine.Reset destroys it, and
// the observers with it.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    internal sealed class LuaWatchers : MonoBehaviour
    {
        private static LuaWatchers s_runner;

        private readonly List<LuaWatchItem> _items = new List<LuaWatchItem>();

        internal static void Add(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate handler)
        {
            if (s_runner == null)
            {
                var go = new GameObject("[Lua Watchers]");
                Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<LuaWatchers>();
            }
            s_runner._items.Add(new LuaWatchItem(luaExpression, frequency, handler));
        }

        internal static void Remove(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate handler)
        {
            if (s_runner == null)
            {
                return;
            }
            s_runner._items.RemoveAll(item => item.Matches(luaExpression, frequency, handler));
        }

        /// <summary>Checks the observers of one frequency; a handler may add or remove observers meanwhile.</summary>
        internal static void Check(LuaWatchFrequency frequency)
        {
            if (s_runner == null)
            {
                return;
            }
            foreach (LuaWatchItem item in s_runner._items.ToArray())
            {
                if (item.frequency == frequency && s_runner._items.Contains(item))
                {
                    item.Check();
                }
            }
        }

        private void Update()
        {
            Check(LuaWatchFrequency.EveryUpdate);
        }
    }
}
