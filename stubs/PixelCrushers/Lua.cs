// Stand-in for the Dialogue System's Lua and DialogueLua: variables kept in the Lua table Variable; Lua text is run by MoonSharp.
using System;
using System.Globalization;
using System.Reflection;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        static Script s_script;

        /// <summary>
        /// MoonSharp takes the UnityEngine stand-in types for a Unity player and then looks for
        /// Unity's own script loader, printing an error to standard output. Its platform detection
        /// is run here first and told this is not Unity, before any Script is made.
        /// </summary>
        static Lua()
        {
            Type detector = typeof(Script).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector");
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            detector.GetMethod("AutoDetectPlatformFlags", flags).Invoke(null, null);
            detector.GetProperty("IsRunningOnUnity", flags).SetValue(null, false);
        }

        internal static Script Environment
        {
            get
            {
                if (s_script == null) Reset();
                return s_script;
            }
        }

        /// <summary>A fresh Lua environment with an empty Variable table.</summary>
        internal static void Reset()
        {
            s_script = new Script(CoreModules.Preset_SoftSandbox);
            s_script.Globals["Variable"] = new Table(s_script);
        }

        internal static Table Variables { get { return (Table)Environment.Globals["Variable"]; } }

        public static Result Run(string luaCode)
        {
            if (string.IsNullOrEmpty(luaCode)) return new Result(DynValue.Nil);
            try
            {
                return new Result(Environment.DoString(luaCode));
            }
            catch (InterpreterException e)
            {
                Debug.LogError("Lua code '" + luaCode + "' failed: " + e.DecoratedMessage);
                return new Result(DynValue.Nil);
            }
        }

        /// <summary>True for an empty condition; a failing condition counts as false.</summary>
        internal static bool IsTrue(string condition)
        {
            if (string.IsNullOrEmpty(condition) || condition.Trim().Length == 0) return true;
            return Run("return (" + condition + ")").value.CastToBool();
        }

        /// <summary>The value of a Lua expression or variable.</summary>
        public struct Result
        {
            internal readonly DynValue value;

            internal Result(DynValue value)
            {
                this.value = value ?? DynValue.Nil;
            }

            public string AsString { get { return value.ToPrintString(); } }

            public bool AsBool
            {
                get
                {
                    if (value.Type == DataType.Boolean) return value.Boolean;
                    return string.Equals(AsString, "true", StringComparison.OrdinalIgnoreCase);
                }
            }

            public float AsFloat
            {
                get
                {
                    if (value.Type == DataType.Number) return (float)value.Number;
                    float f;
                    return float.TryParse(AsString, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0;
                }
            }

            public int AsInt
            {
                get
                {
                    if (value.Type == DataType.Number) return (int)value.Number;
                    return (int)AsFloat;
                }
            }
        }
    }

    public static class DialogueLua
    {
        public static void SetVariable(string variable, object value)
        {
            Table variables = Lua.Variables;
            variables[variable] = DynValue.FromObject(Lua.Environment, value);
        }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(Lua.Variables.Get(variable));
        }
    }
}
