using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Obtanix.Utility
{
    /// <summary>
    /// Raises PropertyChanged with the property named by a lambda such as <c>() => Name</c>, so
    /// the name follows renames. The sender is the object that holds the property.
    /// </summary>
    public static class NotificationExtensions
    {
        public static void Notify(this PropertyChangedEventHandler handler, Expression<Func<object>> property)
        {
            if (handler == null)
                return;
            var member = GetMember(property);
            object sender = null;
            if (member.Expression != null)
                sender = Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            handler(sender, new PropertyChangedEventArgs(member.Member.Name));
        }

        public static string GetPropertyName(Expression<Func<object>> property)
        {
            return GetMember(property).Member.Name;
        }

        private static MemberExpression GetMember(Expression<Func<object>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            if (body is MemberExpression member)
                return member;
            throw new ArgumentException("The expression must name a property, as in () => Name.", nameof(property));
        }
    }
}
