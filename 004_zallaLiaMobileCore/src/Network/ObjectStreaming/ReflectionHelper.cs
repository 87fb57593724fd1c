/*
 * Turns a property-access lambda such as f => f.RecordID into the PropertyInfo it reads, so
 * configuration code can name properties without strings.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal static class ReflectionHelper
    {
        internal static PropertyInfo GetPropertyFromExpression<T, TProp>(Expression<Func<T, TProp>> getPropertyLambda)
        {
            MemberExpression expression = null;

            // A UnaryExpression appears when the compiler wraps the access in a conversion, such
            // as an int property read through a lambda that returns int?.
            if (getPropertyLambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression) getPropertyLambda.Body;

                if (unaryExpression.Operand is MemberExpression)
                {
                    expression = (MemberExpression) unaryExpression.Operand;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else if (getPropertyLambda.Body is MemberExpression)
            {
                expression = (MemberExpression) getPropertyLambda.Body;
            }
            else
            {
                throw new ArgumentException();
            }

            // A field access also passes the checks above but fails this cast.
            return (PropertyInfo) expression.Member;
        }
    }
}
