// Stand-in for PixelCrushers.DialogueSystem.LuaWatchItem (Dialogue System): one Lua observer, a Lua
// expression whose value is compared with the last one seen; a change calls its handler.
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>Called by a Lua observer with the observer and the expression's new value.</summary>
    public delegate void LuaChangedDelegate(LuaWatchItem luaWatchItem, Lua.Result newValue);

    public class LuaWatchItem
    {
        private readonly string _luaExpression;
        private readonly LuaChangedDelegate _luaChangedHandler;
        private readonly DynValue _compiled;
        private string _lastValue;

        internal LuaWatchFrequency frequency { get; }

        internal LuaWatchItem(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            _luaExpression = luaExpression;
            this.frequency = frequency;
            _luaChangedHandler = luaChangedHandler;
            _compiled = Lua.Environment.LoadString("return " + luaExpression);
            // The value when the observer starts is the baseline: only later changes are reported.
            _lastValue = Key(Evaluate());
        }

        internal bool Matches(string expression, LuaWatchFrequency watchFrequency, LuaChangedDelegate handler)
        {
            return _luaExpression == expression && frequency == watchFrequency && Equals(_luaChangedHandler, handler);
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
            _luaChangedHandler(this, value);
        }

        /// <summary>The expression's value; a Lua error (e.g. a field of a missing quest) is logged and gives nil.</summary>
        private Lua.Result Evaluate()
        {
            try
            {
                return new Lua.Result(Lua.Environment.Call(_compiled).ToScalar());
            }
            catch (InterpreterException e)
            {
                Debug.LogError($"{DialogueDebug.Prefix}: Lua expression '{_luaExpression}' threw exception '{e.DecoratedMessage ?? e.Message}'");
                return Lua.noResult;
            }
        }

        private static string Key(Lua.Result value)
        {
            return value.Value.Type + ":" + value.AsString;
        }
    }
}
