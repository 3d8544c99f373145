// Stand-in for PixelCrushers.DialogueSystem.SymbolExtensions (Dialogue System): turns a lambda that calls
// a method into that method's MethodInfo, to pick the overload that Lua.RegisterFunction registers.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PixelCrushers.DialogueSystem
{
    public static class SymbolExtensions
    {
        /// <summary>The method called by a lambda such as <c>() => ShowStore()</c>.</summary>
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            return ((MethodCallExpression)expression.Body).Method;
        }

        /// <summary>The method called by a lambda such as <c>(MyType x) => x.DoIt(0.0)</c>.</summary>
        public static MethodInfo GetMethodInfo<T>(Expression<Action<T>> expression)
        {
            return ((MethodCallExpression)expression.Body).Method;
        }
    }
}
