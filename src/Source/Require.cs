/*
 * Null check for an argument passed as a lambda such as () => url; the exception's parameter name
 * is read from the lambda's body.
 */
using System;
using System.Linq.Expressions;

namespace Atlassian.Hash.BCrypt
{
    internal static class Require
    {
        public static void ArgumentNotNull<T>(Expression<Func<T>> argument) where T : class
        {
            if (argument.Compile()() == null)
            {
                throw new ArgumentNullException(((MemberExpression)argument.Body).Member.Name);
            }
        }
    }
}
