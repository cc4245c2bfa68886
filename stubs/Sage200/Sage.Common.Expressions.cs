// Stands in for Sage 200's Sage.Common.Expressions: the expression interface that filters implement and the IN operators.
namespace Sage.Common.Expressions
{
    /// <summary>A condition of a query's WHERE clause.</summary>
    public interface IExpression { }

    public enum InOperator { In, IncludedIn = In, NotIn }
}
