using System;
using System.Linq.Expressions;

/// <summary>
/// 람다식으로 멤버 이름 얻기
/// </summary>
public static class StaticReflection
{
    /// <summary>
    /// 멤버 이름 (x => x.attack 이면 "attack")
    /// </summary>
    public static string GetMemberName<T>(Expression<Func<T, object>> expression)
    {
        Expression body = expression.Body;
        if (body is UnaryExpression)
        {
            body = ((UnaryExpression)body).Operand;
        }
        return ((MemberExpression)body).Member.Name;
    }
}
