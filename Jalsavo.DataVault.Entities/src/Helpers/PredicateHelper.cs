/*
 * Rewrites a predicate or selector lambda written against TEntity into the same lambda over TDto.
 * A new parameter of type TDto takes the place of the old one, and member accesses are rebound by
 * name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class PredicateHelper
{
    public static Expression<Func<TDto, bool>> ConvertBooleanExpression<TEntity, TDto>
        (Expression<Func<TEntity, bool>> expression)
    {
        // The new parameter keeps the original parameter's name, and the body is rebuilt around
        // it.
        var param = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);
        var body = new ReplaceVisitor(expression.Parameters[0], param).Visit(expression.Body);
        return Expression.Lambda<Func<TDto, bool>>(body, param);
    }

    public static Expression<Func<TDto, object>> ConvertObjectExpression<TEntity, TDto>
        (Expression<Func<TEntity, object>> expression)
    {
        var param = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);
        var body = new ReplaceVisitor(expression.Parameters[0], param).Visit(expression.Body);
        return Expression.Lambda<Func<TDto, object>>(body, param);
    }

    private class ReplaceVisitor : ExpressionVisitor
    {
        private readonly ParameterExpression _oldParam;
        private readonly ParameterExpression _newParam;

        public ReplaceVisitor(ParameterExpression oldParam, ParameterExpression newParam)
        {
            _oldParam = oldParam;
            _newParam = newParam;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Parameters are compared by reference, so only the lambda's own parameter is
            // replaced.
            return node == _oldParam ? _newParam : base.VisitParameter(node);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            // Only a member accessed directly on the parameter, such as x.Name, is looked up again
            // by name on TDto. Deeper accesses such as x.A.B are rebuilt by the base visitor.
            if (node.Expression != _oldParam)
                return base.VisitMember(node);

            var expr = Visit(node.Expression);
            // GetMember returns every public member with that name, and the first is used. If TDto
            // has no such member, First throws.
            var member = _newParam.Type.GetMember(node.Member.Name).First();
            return Expression.MakeMemberAccess(expr, member);
        }
    }
}
