// Stand-in for PixelCrushers.DialogueSystem.LuaWatchItem (Dialogue System): one Lua observer, a Lua
// expression whose value is compared with the last one seen; a change calls its handler.
using System;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>Called by a Lua observer with the observer and the expression's new value.</summary>
    public delegate void LuaChangedDelegate(LuaWatchItem luaWatchItem, Lua.Result newValue);

    public class LuaWatchItem
    {
        private readonly DynValue _compiled;
        private string _lastValue;

        /// <summary>The observed expression, e.g. <c>Variable['Bank']</c>.</summary>
        public string luaExpression { get; }

        public LuaWatchFrequency frequency { get; }

        public LuaChangedDelegate luaChangedHandler { get; }

        internal LuaWatchItem(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            this.luaExpression = luaExpression;
            this.frequency = frequency;
            this.luaChangedHandler = luaChangedHandler;
            try
            {
                _compiled = Lua.CompileExpression(luaExpression);
            }
            catch (InterpreterException e)
            {
                Debug.LogError($"{DialogueDebug.Prefix}: Can't watch Lua expression '{luaExpression}': {e.DecoratedMessage ?? e.Message}");
            }
            // The value when the observer starts is the baseline: only later changes are reported.
            _lastValue = Key(Evaluate());
        }

        internal bool Matches(string expression, LuaWatchFrequency watchFrequency, LuaChangedDelegate handler)
        {
            return luaExpression == expression && frequency == watchFrequency && Equals(luaChangedHandler, handler);
        }

        /// <summary>Evaluates the expression and calls the handler when its value changed.</summary>
        internal void Check()
        {
            Lua.Result value = Evaluate();
            string key = Key(value);
            if (key == _lastValue)
            {
                return;
            }
            _lastValue = key;
            try
            {
                luaChangedHandler?.Invoke(this, value);
            }
            catch (Exception e)
            {
                UnityEngine.Engine.Report(e);
            }
        }

        private Lua.Result Evaluate()
        {
            return _compiled == null ? Lua.noResult : Lua.Evaluate(_compiled, luaExpression);
        }

        private static string Key(Lua.Result value)
        {
            return value.Value.Type + ":" + value.AsString;
        }
    }
}
