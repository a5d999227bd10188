using System;
using System.Linq.Expressions;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Names of members given as expressions, as the processing functions key their metadata:
    /// GetMemberName(() => Levels) is "Levels".
    /// </summary>
    public static class ReflectionHelper
    {
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            Expression body = memberExpression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            return ((MemberExpression)body).Member.Name;
        }
    }
}
