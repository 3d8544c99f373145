// Stand-in for PixelCrushers.DialogueSystem.Lua (Dialogue System): the Lua environment that dialogues run
// their scripts and conditions in. It hands on to the MoonSharp interpreter: one environment for the
// process, with the Variable, Item (alias Quest) and Actor tables, the quest functions of dialogue scripts,
// and the C# methods registered by the game.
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
            private readonly DynValue _value;

            internal Result(DynValue value)
            {
                _value = value;
            }

            internal DynValue Value => _value ?? DynValue.Nil;

            /// <summary>False when the chunk returned nothing or nil.</summary>
            public bool hasReturnValue => _value != null && !_value.IsNil();

            public bool isString => _value != null && _value.Type == DataType.String;

            public bool isNumber => _value != null && _value.Type == DataType.Number;

            public bool isBool => _value != null && _value.Type == DataType.Boolean;

            public bool isTable => _value != null && _value.Type == DataType.Table;

            /// <summary>The value as text, as Lua's tostring writes it ("nil" for no value).</summary>
            public string AsString
            {
                get
                {
                    if (!hasReturnValue)
                    {
                        return "nil";
                    }
                    switch (_value.Type)
                    {
                        case DataType.String:
                            return _value.String;
                        case DataType.Boolean:
                            return _value.Boolean ? "true" : "false";
                        case DataType.Number:
                            return NumberToString(_value.Number);
                        default:
                            return _value.ToPrintString();
                    }
                }
            }

            /// <summary>True for the boolean true, the text "true" and a non-zero number.</summary>
            public bool AsBool
            {
                get
                {
                    if (!hasReturnValue)
                    {
                        return false;
                    }
                    switch (_value.Type)
                    {
                        case DataType.Boolean:
                            return _value.Boolean;
                        case DataType.String:
                            return string.Equals(_value.String.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                        case DataType.Number:
                            return _value.Number != 0;
                        default:
                            return false;
                    }
                }
            }

            /// <summary>The value as a number (0 when it is not one); a number text is parsed.</summary>
            public float AsFloat => (float)AsDouble;

            /// <summary>The value as a whole number, cut toward zero.</summary>
            public int AsInt => (int)Math.Truncate(AsDouble);

            private double AsDouble
            {
                get
                {
                    if (!hasReturnValue)
                    {
                        return 0;
                    }
                    switch (_value.Type)
                    {
                        case DataType.Number:
                            return _value.Number;
                        case DataType.Boolean:
                            return _value.Boolean ? 1 : 0;
                        case DataType.String:
                            return double.TryParse(_value.String, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
                        default:
                            return 0;
                    }
                }
            }

            public override string ToString()
            {
                return AsString;
            }
        }

        /// <summary>The result of a chunk that returned nothing.</summary>
        public static readonly Result noResult = new Result(DynValue.Nil);

        private static Script s_environment;

        static Lua()
        {
            Engine.Restarted += () => s_environment = null;
        }

        /// <summary>The one Lua environment, made with its tables and built-in functions on first use.</summary>
        internal static Script Environment
        {
            get
            {
                if (s_environment == null)
                {
                    PrepareInterpreter();
                    s_environment = new Script(CoreModules.Preset_SoftSandbox);
                    DialogueLua.ResetTables(null);
                    QuestLog.RegisterLuaFunctions();
                }
                return s_environment;
            }
        }

        /// <summary>
        /// Sets the interpreter up once. Seeing UnityEngine types, it takes itself for the Unity player and,
        /// while it starts, prints that it cannot reach Unity's assets: that start is kept off the console.
        /// Lua's print goes to the Unity log.
        /// </summary>
        private static void PrepareInterpreter()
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
            Script.DefaultOptions.DebugPrint = text => Debug.Log(text);
        }

        /// <summary>
        /// Runs a chunk of Lua and returns what it returned. A Lua error is logged (and thrown when
        /// allowExceptions is set) and gives noResult.
        /// </summary>
        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrWhiteSpace(luaCode))
            {
                return noResult;
            }
            if (debug)
            {
                Debug.Log($"{DialogueDebug.Prefix}: Lua({luaCode})");
            }
            try
            {
                DynValue value = Environment.DoString(luaCode);
                return new Result(value.ToScalar());
            }
            catch (InterpreterException e)
            {
                Debug.LogError($"{DialogueDebug.Prefix}: Lua code '{luaCode}' threw exception '{e.DecoratedMessage ?? e.Message}'");
                if (allowExceptions)
                {
                    throw;
                }
                return noResult;
            }
        }

        /// <summary>
        /// Makes a C# method callable from Lua under functionName. Lua numbers, strings and booleans are
        /// converted to the method's parameter types; the method's return value goes back to Lua.
        /// </summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (string.IsNullOrEmpty(functionName) || method == null)
            {
                Debug.LogWarning($"{DialogueDebug.Prefix}: Can't register Lua function '{functionName}': no method given.");
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object instance = method.IsStatic ? null : target;
            Environment.Globals[functionName] = DynValue.NewCallback(
                (context, arguments) => CallMethod(functionName, instance, method, parameters, arguments),
                functionName);
        }

        /// <summary>Removes a function from the Lua environment.</summary>
        public static void UnregisterFunction(string functionName)
        {
            if (string.IsNullOrEmpty(functionName))
            {
                return;
            }
            Environment.Globals.Set(functionName, DynValue.Nil);
        }

        /// <summary>Registers a built-in function of dialogue scripts.</summary>
        internal static void RegisterCallback(string functionName, Func<CallbackArguments, DynValue> callback)
        {
            Environment.Globals[functionName] = DynValue.NewCallback((context, arguments) => callback(arguments), functionName);
        }

        /// <summary>Compiles an expression once into a function that returns its value.</summary>
        internal static DynValue CompileExpression(string luaExpression)
        {
            return Environment.LoadString("return " + luaExpression);
        }

        /// <summary>Calls a compiled expression; a Lua error is logged and gives noResult.</summary>
        internal static Result Evaluate(DynValue compiled, string luaExpression)
        {
            try
            {
                return new Result(Environment.Call(compiled).ToScalar());
            }
            catch (InterpreterException e)
            {
                Debug.LogError($"{DialogueDebug.Prefix}: Lua expression '{luaExpression}' threw exception '{e.DecoratedMessage ?? e.Message}'");
                return noResult;
            }
        }

        /// <summary>A C# value as a Lua value (numbers, strings, booleans; other objects as userdata or text).</summary>
        internal static DynValue ToLua(object value)
        {
            switch (value)
            {
                case null:
                    return DynValue.Nil;
                case DynValue dynValue:
                    return dynValue;
                case Result result:
                    return result.Value;
                case bool boolean:
                    return DynValue.NewBoolean(boolean);
                case string text:
                    return DynValue.NewString(text);
                case Enum enumValue:
                    return DynValue.NewString(enumValue.ToString());
                case IConvertible convertible when IsNumber(value.GetType()):
                    return DynValue.NewNumber(convertible.ToDouble(CultureInfo.InvariantCulture));
                default:
                    try
                    {
                        return DynValue.FromObject(Environment, value);
                    }
                    catch (Exception)
                    {
                        return DynValue.NewString(value.ToString());
                    }
            }
        }

        /// <summary>Lua's way of writing a number: whole numbers without a decimal part.</summary>
        internal static string NumberToString(double number)
        {
            if (number == Math.Floor(number) && Math.Abs(number) < 1e15)
            {
                return ((long)number).ToString(CultureInfo.InvariantCulture);
            }
            return number.ToString("R", CultureInfo.InvariantCulture);
        }

        private static DynValue CallMethod(string functionName, object target, MethodInfo method, ParameterInfo[] parameters, CallbackArguments arguments)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                DynValue argument = i < arguments.Count ? arguments[i] : DynValue.Nil;
                if ((argument.IsNil() || argument.Type == DataType.Void) && parameters[i].HasDefaultValue)
                {
                    values[i] = parameters[i].DefaultValue;
                }
                else
                {
                    values[i] = ToClr(argument, parameters[i].ParameterType, functionName);
                }
            }
            object returned;
            try
            {
                returned = method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                // As the engine does with an exception in a script: logged and kept, and the dialogue goes on.
                UnityEngine.Engine.Report(e.InnerException ?? e);
                return DynValue.Nil;
            }
            return method.ReturnType == typeof(void) ? DynValue.Nil : ToLua(returned);
        }

        private static object ToClr(DynValue value, Type type, string functionName)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value.IsNil() || value.Type == DataType.Void)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            var result = new Result(value);
            if (target == typeof(string))
            {
                return result.AsString;
            }
            if (target == typeof(bool))
            {
                return result.AsBool;
            }
            if (target.IsEnum)
            {
                if (value.Type == DataType.String && Enum.TryParse(target, value.String, true, out object parsed))
                {
                    return parsed;
                }
                return Enum.ToObject(target, result.AsInt);
            }
            if (IsNumber(target))
            {
                double number = value.Type == DataType.Number ? value.Number : (double)result.AsFloat;
                if (value.Type == DataType.String && double.TryParse(value.String, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedNumber))
                {
                    number = parsedNumber;
                }
                bool whole = target != typeof(float) && target != typeof(double) && target != typeof(decimal);
                return Convert.ChangeType(whole ? Math.Truncate(number) : number, target, CultureInfo.InvariantCulture);
            }
            if (target == typeof(object))
            {
                return value.ToObject();
            }
            try
            {
                return value.ToObject(target);
            }
            catch (Exception)
            {
                Debug.LogWarning($"{DialogueDebug.Prefix}: Lua function '{functionName}' got a {value.Type} where it takes a {target.Name}.");
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            }
        }

        private static bool IsNumber(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !type.IsEnum;
                default:
                    return false;
            }
        }
    }
}
