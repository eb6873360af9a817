// Stand-in for the Serialize.Linq package (not served here): the extension that makes a node of an expression.
using System.Linq.Expressions;
using Serialize.Linq.Nodes;

namespace Serialize.Linq.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Converts an expression into a serializable node (see <see cref="ExpressionNode.ToExpression{TDelegate}"/>).
        /// </summary>
        public static ExpressionNode ToExpressionNode(this Expression expression)
        {
            return ExpressionNode.Create(expression);
        }
    }
}
