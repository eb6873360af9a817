// Stand-in for the Serialize.Linq package (not served here): turns a LINQ expression tree into a tree of
// WCF data contracts (ExpressionNode) and back. Covers the node kinds a filter predicate is made of: lambda,
// parameter, constant, member access, unary, binary, method call, conditional, new array, type test.
// Values captured by closures are read when the node is made and travel as constants.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// A serializable node of an expression tree.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LambdaExpressionNode))]
    [KnownType(typeof(ParameterExpressionNode))]
    [KnownType(typeof(ConstantExpressionNode))]
    [KnownType(typeof(MemberExpressionNode))]
    [KnownType(typeof(UnaryExpressionNode))]
    [KnownType(typeof(BinaryExpressionNode))]
    [KnownType(typeof(MethodCallExpressionNode))]
    [KnownType(typeof(ConditionalExpressionNode))]
    [KnownType(typeof(NewArrayExpressionNode))]
    [KnownType(typeof(TypeBinaryExpressionNode))]
    public abstract class ExpressionNode
    {
        /// <summary>The kind of expression.</summary>
        [DataMember] public ExpressionType NodeType { get; set; }

        /// <summary>The assembly-qualified name of the expression's type.</summary>
        [DataMember] public string Type { get; set; }

        /// <summary>
        /// Rebuilds the expression.
        /// </summary>
        public Expression ToExpression()
        {
            return ToExpression(new ExpressionContext());
        }

        /// <summary>
        /// Rebuilds the expression as a lambda of the given delegate type.
        /// </summary>
        public Expression<TDelegate> ToExpression<TDelegate>()
        {
            var expression = ToExpression();
            var typed = expression as Expression<TDelegate>;
            if (typed != null)
            {
                return typed;
            }

            var lambda = expression as LambdaExpression;
            if (lambda != null)
            {
                return Expression.Lambda<TDelegate>(lambda.Body, lambda.Parameters);
            }

            throw new InvalidOperationException($"The node is a {NodeType} expression, not a lambda of {typeof(TDelegate)}");
        }

        internal abstract Expression ToExpression(ExpressionContext context);

        /// <summary>
        /// Makes the node of an expression.
        /// </summary>
        public static ExpressionNode Create(Expression expression)
        {
            return NodeFactory.Create(expression);
        }

        public override string ToString()
        {
            return ToExpression().ToString();
        }
    }

    /// <summary>
    /// Parameters by name while an expression is rebuilt.
    /// </summary>
    internal sealed class ExpressionContext
    {
        private readonly Dictionary<string, ParameterExpression> _Parameters = new Dictionary<string, ParameterExpression>();

        public ParameterExpression GetParameter(string name, Type type)
        {
            ParameterExpression parameter;
            var key = name + "|" + type.AssemblyQualifiedName;
            if (!_Parameters.TryGetValue(key, out parameter))
            {
                parameter = Expression.Parameter(type, name);
                _Parameters.Add(key, parameter);
            }
            return parameter;
        }
    }

    [DataContract]
    public class LambdaExpressionNode : ExpressionNode
    {
        [DataMember] public ExpressionNode Body { get; set; }

        [DataMember] public List<ParameterExpressionNode> Parameters { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var parameters = Parameters.Select(p => (ParameterExpression)p.ToExpression(context)).ToList();
            return Expression.Lambda(TypeResolver.Resolve(Type), Body.ToExpression(context), parameters);
        }
    }

    [DataContract]
    public class ParameterExpressionNode : ExpressionNode
    {
        [DataMember] public string Name { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return context.GetParameter(Name, TypeResolver.Resolve(Type));
        }
    }

    [DataContract]
    public class ConstantExpressionNode : ExpressionNode
    {
        /// <summary>The value, written by the DataContractSerializer of its type; null for a null value.</summary>
        [DataMember] public string Value { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var type = TypeResolver.Resolve(Type);
            return Expression.Constant(ValueSerializer.Read(type, Value), type);
        }
    }

    [DataContract]
    public class MemberExpressionNode : ExpressionNode
    {
        /// <summary>The instance whose member is read; null for a static member.</summary>
        [DataMember] public ExpressionNode Expression { get; set; }

        [DataMember] public string DeclaringType { get; set; }

        [DataMember] public string MemberName { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var declaringType = TypeResolver.Resolve(DeclaringType);
            var member = declaringType.GetMember(MemberName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static)
                .First(m => m is System.Reflection.PropertyInfo || m is System.Reflection.FieldInfo);
            return System.Linq.Expressions.Expression.MakeMemberAccess(Expression?.ToExpression(context), member);
        }
    }

    [DataContract]
    public class UnaryExpressionNode : ExpressionNode
    {
        [DataMember] public ExpressionNode Operand { get; set; }

        [DataMember] public MethodInfoNode Method { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.MakeUnary(NodeType, Operand.ToExpression(context), TypeResolver.Resolve(Type), Method?.ToMethodInfo());
        }
    }

    [DataContract]
    public class BinaryExpressionNode : ExpressionNode
    {
        [DataMember] public ExpressionNode Left { get; set; }

        [DataMember] public ExpressionNode Right { get; set; }

        [DataMember] public bool IsLiftedToNull { get; set; }

        [DataMember] public MethodInfoNode Method { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.MakeBinary(NodeType, Left.ToExpression(context), Right.ToExpression(context), IsLiftedToNull, Method?.ToMethodInfo());
        }
    }

    [DataContract]
    public class MethodCallExpressionNode : ExpressionNode
    {
        /// <summary>The instance the method is called on; null for a static method.</summary>
        [DataMember] public ExpressionNode Object { get; set; }

        [DataMember] public MethodInfoNode Method { get; set; }

        [DataMember] public List<ExpressionNode> Arguments { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.Call(Object?.ToExpression(context), Method.ToMethodInfo(), Arguments.Select(a => a.ToExpression(context)));
        }
    }

    [DataContract]
    public class ConditionalExpressionNode : ExpressionNode
    {
        [DataMember] public ExpressionNode Test { get; set; }

        [DataMember] public ExpressionNode IfTrue { get; set; }

        [DataMember] public ExpressionNode IfFalse { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.Condition(Test.ToExpression(context), IfTrue.ToExpression(context), IfFalse.ToExpression(context), TypeResolver.Resolve(Type));
        }
    }

    [DataContract]
    public class NewArrayExpressionNode : ExpressionNode
    {
        [DataMember] public List<ExpressionNode> Expressions { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var elementType = TypeResolver.Resolve(Type).GetElementType();
            var items = Expressions.Select(e => e.ToExpression(context));
            return NodeType == ExpressionType.NewArrayBounds
                ? Expression.NewArrayBounds(elementType, items)
                : Expression.NewArrayInit(elementType, items);
        }
    }

    [DataContract]
    public class TypeBinaryExpressionNode : ExpressionNode
    {
        [DataMember] public ExpressionNode Expression { get; set; }

        [DataMember] public string TypeOperand { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var operand = TypeResolver.Resolve(TypeOperand);
            return NodeType == ExpressionType.TypeEqual
                ? System.Linq.Expressions.Expression.TypeEqual(Expression.ToExpression(context), operand)
                : System.Linq.Expressions.Expression.TypeIs(Expression.ToExpression(context), operand);
        }
    }

    /// <summary>
    /// A method named by its declaring type, name, parameter types and generic arguments.
    /// </summary>
    [DataContract]
    public class MethodInfoNode
    {
        [DataMember] public string DeclaringType { get; set; }

        [DataMember] public string Name { get; set; }

        [DataMember] public List<string> ParameterTypes { get; set; }

        [DataMember] public List<string> GenericArguments { get; set; }

        public static MethodInfoNode Create(System.Reflection.MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }

            return new MethodInfoNode
            {
                DeclaringType = method.DeclaringType.AssemblyQualifiedName,
                Name = method.Name,
                ParameterTypes = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToList(),
                GenericArguments = method.IsGenericMethod
                    ? method.GetGenericArguments().Select(t => t.AssemblyQualifiedName).ToList()
                    : new List<string>()
            };
        }

        public System.Reflection.MethodInfo ToMethodInfo()
        {
            var declaringType = TypeResolver.Resolve(DeclaringType);
            var parameterTypes = ParameterTypes.Select(TypeResolver.Resolve).ToArray();
            var genericArguments = (GenericArguments ?? new List<string>()).Select(TypeResolver.Resolve).ToArray();
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                                                         System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;

            foreach (var candidate in declaringType.GetMethods(flags).Where(m => m.Name == Name))
            {
                var method = candidate;
                if (method.IsGenericMethodDefinition)
                {
                    if (method.GetGenericArguments().Length != genericArguments.Length)
                    {
                        continue;
                    }
                    try
                    {
                        method = method.MakeGenericMethod(genericArguments);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                }
                else if (genericArguments.Length != 0)
                {
                    continue;
                }

                if (method.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes))
                {
                    return method;
                }
            }

            throw new MissingMethodException(declaringType.FullName, Name);
        }
    }
}
