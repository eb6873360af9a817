// Stand-in for the Serialize.Linq package (not served here): makes the nodes of an expression tree.
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Serialize.Linq.Nodes
{
    internal static class NodeFactory
    {
        public static ExpressionNode Create(Expression expression)
        {
            if (expression == null)
            {
                return null;
            }

            // A sub-tree without parameters (a value captured by a closure, a constant computation) travels as its value.
            if (!(expression is ConstantExpression) && !(expression is LambdaExpression) && !(expression is ParameterExpression)
                && expression.NodeType != ExpressionType.Quote && IsEvaluable(expression) && expression is MemberExpression)
            {
                var value = Expression.Lambda(expression).Compile().DynamicInvoke();
                return Constant(value, expression.Type);
            }

            switch (expression)
            {
                case LambdaExpression lambda:
                    return new LambdaExpressionNode
                    {
                        NodeType = lambda.NodeType,
                        Type = lambda.Type.AssemblyQualifiedName,
                        Body = Create(lambda.Body),
                        Parameters = lambda.Parameters.Select(p => (ParameterExpressionNode)Create(p)).ToList()
                    };
                case ParameterExpression parameter:
                    return new ParameterExpressionNode
                    {
                        NodeType = parameter.NodeType,
                        Type = parameter.Type.AssemblyQualifiedName,
                        Name = parameter.Name
                    };
                case ConstantExpression constant:
                    return Constant(constant.Value, constant.Type);
                case MemberExpression member:
                    return new MemberExpressionNode
                    {
                        NodeType = member.NodeType,
                        Type = member.Type.AssemblyQualifiedName,
                        Expression = Create(member.Expression),
                        DeclaringType = member.Member.DeclaringType.AssemblyQualifiedName,
                        MemberName = member.Member.Name
                    };
                case UnaryExpression unary:
                    return new UnaryExpressionNode
                    {
                        NodeType = unary.NodeType,
                        Type = unary.Type.AssemblyQualifiedName,
                        Operand = Create(unary.Operand),
                        Method = MethodInfoNode.Create(unary.Method)
                    };
                case BinaryExpression binary:
                    return new BinaryExpressionNode
                    {
                        NodeType = binary.NodeType,
                        Type = binary.Type.AssemblyQualifiedName,
                        Left = Create(binary.Left),
                        Right = Create(binary.Right),
                        IsLiftedToNull = binary.IsLiftedToNull,
                        Method = MethodInfoNode.Create(binary.Method)
                    };
                case MethodCallExpression call:
                    return new MethodCallExpressionNode
                    {
                        NodeType = call.NodeType,
                        Type = call.Type.AssemblyQualifiedName,
                        Object = Create(call.Object),
                        Method = MethodInfoNode.Create(call.Method),
                        Arguments = call.Arguments.Select(Create).ToList()
                    };
                case ConditionalExpression conditional:
                    return new ConditionalExpressionNode
                    {
                        NodeType = conditional.NodeType,
                        Type = conditional.Type.AssemblyQualifiedName,
                        Test = Create(conditional.Test),
                        IfTrue = Create(conditional.IfTrue),
                        IfFalse = Create(conditional.IfFalse)
                    };
                case NewArrayExpression newArray:
                    return new NewArrayExpressionNode
                    {
                        NodeType = newArray.NodeType,
                        Type = newArray.Type.AssemblyQualifiedName,
                        Expressions = newArray.Expressions.Select(Create).ToList()
                    };
                case TypeBinaryExpression typeBinary:
                    return new TypeBinaryExpressionNode
                    {
                        NodeType = typeBinary.NodeType,
                        Type = typeBinary.Type.AssemblyQualifiedName,
                        Expression = Create(typeBinary.Expression),
                        TypeOperand = typeBinary.TypeOperand.AssemblyQualifiedName
                    };
                default:
                    throw new NotSupportedException($"Expression node type {expression.NodeType} ({expression.GetType().Name}) is not supported");
            }
        }

        private static ConstantExpressionNode Constant(object value, Type type)
        {
            return new ConstantExpressionNode
            {
                NodeType = ExpressionType.Constant,
                Type = type.AssemblyQualifiedName,
                Value = ValueSerializer.Write(type, value)
            };
        }

        private static bool IsEvaluable(Expression expression)
        {
            var finder = new ParameterFinder();
            finder.Visit(expression);
            return !finder.Found;
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }

    /// <summary>
    /// Writes and reads constant values with the DataContractSerializer of their type.
    /// </summary>
    internal static class ValueSerializer
    {
        public static string Write(Type type, object value)
        {
            if (value == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(type);
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, value);
            }
            return builder.ToString();
        }

        public static object Read(Type type, string text)
        {
            if (text == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(type);
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                return serializer.ReadObject(reader);
            }
        }
    }

    /// <summary>
    /// Finds a type by its assembly-qualified name among the loaded assemblies, whatever their version.
    /// </summary>
    internal static class TypeResolver
    {
        public static Type Resolve(string typeName)
        {
            var type = Type.GetType(
                typeName,
                assemblyName => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName.Name)
                                ?? Assembly.Load(assemblyName),
                (assembly, name, ignoreCase) => assembly != null ? assembly.GetType(name, false, ignoreCase) : Type.GetType(name, false, ignoreCase),
                false);

            if (type == null)
            {
                throw new TypeLoadException($"Type '{typeName}' cannot be found");
            }
            return type;
        }
    }
}
