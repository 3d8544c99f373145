// Stand-in for PixelCrushers.DialogueSystem.Lua (Dialogue System): the Lua environment that dialogues run
// their scripts and conditions in. It hands on to the MoonSharp interpreter: one environment for the
// process, with the Variable and Quest tables, the quest functions of dialogue scripts and the C# methods
// registered by the game.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>
        /// The value a Lua chunk returned (its first value), with the conversions the callers read.
        /// </summary>
        public struct Result
        {
            internal Result(DynValue value)
            {
                Value = value;
            }

            internal DynValue Value { get; }

            /// <summary>The value as text, as Lua's tostring writes it ("nil" for no value).</summary>
            public string AsString => Value.IsNil() ? "nil" : Value.ToPrintString();

            /// <summary>True for the boolean true.</summary>
            public bool AsBool => Value.Type == DataType.Boolean && Value.Boolean;

            /// <summary>The value as a whole number, cut toward zero (0 when it is not a number).</summary>
            public int AsInt => (int)Math.Truncate(Value.CastToNumber() ?? 0);
        }

        /// <summary>The result of a chunk that returned nothing.</summary>
        internal static readonly Result noResult = new Result(DynValue.Nil);

        private static Script s_environment;

        static Lua()
        {
            Engine.Restarted += () => s_environment = null;
        }

        /// <summary>
        /// The one Lua environment, made with its tables and built-in functions on first use. Seeing
        /// UnityEngine types, the interpreter takes itself for the Unity player and, while it starts, prints
        /// that it cannot reach Unity's assets: that start is kept off the console.
        /// </summary>
        internal static Script Environment
        {
            get
            {
                if (s_environment == null)
                {
                    TextWriter console = Console.Out;
                    try
                    {
                        Console.SetOut(TextWriter.Null);
                        RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle);
                    }
                    finally
                    {
                        Console.SetOut(console);
                    }
                    s_environment = new Script(CoreModules.Preset_SoftSandbox);
                    DialogueLua.ResetTables(null);
                    QuestLog.RegisterLuaFunctions();
                }
                return s_environment;
            }
        }

        /// <summary>Runs a chunk of Lua and returns what it returned. A Lua error is logged and gives noResult.</summary>
        public static Result Run(string luaCode, bool debug = false)
        {
            if (debug)
            {
                Debug.Log($"{DialogueDebug.Prefix}: Lua({luaCode})");
            }
            try
            {
                return new Result(Environment.DoString(luaCode).ToScalar());
            }
            catch (InterpreterException e)
            {
                Debug.LogError($"{DialogueDebug.Prefix}: Lua code '{luaCode}' threw exception '{e.DecoratedMessage ?? e.Message}'");
                return noResult;
            }
        }

        /// <summary>
        /// Makes a C# method callable from Lua under functionName. Lua strings and numbers are converted to
        /// the method's parameter types (a missing argument gives the type's default).
        /// </summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            RegisterCallback(functionName, arguments =>
            {
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = ToClr(arguments[i], parameters[i].ParameterType);
                }
                try
                {
                    method.Invoke(target, values);
                }
                catch (TargetInvocationException e)
                {
                    // As the engine does with an exception in a script: logged and kept, and the dialogue goes on.
                    Engine.Report(e.InnerException ?? e);
                }
                return DynValue.Nil;
            });
        }

        /// <summary>Removes a function from the Lua environment.</summary>
        public static void UnregisterFunction(string functionName)
        {
            Environment.Globals.Set(functionName, DynValue.Nil);
        }

        /// <summary>Registers a built-in function of dialogue scripts.</summary>
        internal static void RegisterCallback(string functionName, Func<CallbackArguments, DynValue> callback)
        {
            Environment.Globals[functionName] = DynValue.NewCallback((context, arguments) => callback(arguments), functionName);
        }

        private static object ToClr(DynValue value, Type type)
        {
            if (type == typeof(string))
            {
                return value.CastToString();
            }
            return Convert.ChangeType(value.CastToNumber() ?? 0, type, CultureInfo.InvariantCulture);
        }
    }
}
