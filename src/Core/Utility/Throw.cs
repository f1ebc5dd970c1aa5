/*
 * Argument guards that take a lambda such as () => card, evaluate it, and throw
 * ArgumentNullException named after the member the lambda reads.
 */
using System;
using System.Linq.Expressions;

namespace JalvaLix.Core.Utility
{
    public static class Throw
    {
        public static void IfNull(Expression<Func<object>> expression)
        {
            // The expression is compiled on every call, which costs more than a direct null check.
            var func = expression.Compile();
            if (func() == null)
            {
                // The cast requires the lambda body to be a plain field or property access; any
                // other shape throws InvalidCastException here.
                var body = (MemberExpression)expression.Body;
                var name = body.Member.Name;
                throw new ArgumentNullException(name);
            }
            return;
        }

        public static void IfNullOrEmpty(Expression<Func<string>> expression)
        {
            var func = expression.Compile();
            var property = func();
            // An empty string throws ArgumentNullException as well, not ArgumentException.
            if (property == null || string.IsNullOrEmpty(property))
            {
                var body = (MemberExpression)expression.Body;
                var name = body.Member.Name;
                throw new ArgumentNullException(name);
            }
        }

        public static void IfAnyNull(params Expression<Func<object>>[] expressions)
        {
            // Checks run in argument order and stop at the first null.
            foreach(var expression in expressions)
                IfNull(expression);
        }
    }
}
