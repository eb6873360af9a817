using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Base of the results of the operations of the update service (IUpdate.GetOperationResult).
    /// </summary>
    /// <remarks>
    /// The service returns the derived result of each operation through this base type: every type of this
    /// assembly derived from it is a known type of the data contract.
    /// </remarks>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    [Serializable]
    public class OperationResult
    {
        public OperationResult()
        {
        }

        private static IEnumerable<Type> GetKnownTypes()
        {
            return UpdateKnownTypes.GetKnownTypes(null);
        }
    }

    /// <summary>
    /// Result of an operation that may install something: tells whether a reboot is needed.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ApplyOperationResult : OperationResult
    {
        public ApplyOperationResult()
        {
        }

        public ApplyOperationResult(bool isRebootRequired)
        {
            IsRebootRequired = isRebootRequired;
        }

        [DataMember]
        public bool IsRebootRequired { get; protected set; }
    }

    /// <summary>
    /// Known types of the update contract: the results and requests passed through their base types and the
    /// values the extended parameter and result dictionaries carry.
    /// </summary>
    public static class UpdateKnownTypes
    {
        private static readonly Lazy<Type[]> _KnownTypes = new Lazy<Type[]>(() =>
        {
            Type[] assemblyTypes;
            try
            {
                assemblyTypes = typeof(OperationResult).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                assemblyTypes = ex.Types.Where(t => t != null).ToArray();
            }

            var contractTypes = assemblyTypes
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition
                            && (typeof(OperationResult).IsAssignableFrom(t)
                                || typeof(Torritix.Obviria.Update.Operations.Requests.OperationRequest).IsAssignableFrom(t)));

            // values of the extended result dictionaries besides primitives (lists of codes and messages)
            var valueTypes = new[] { typeof(List<string>), typeof(List<int>) };

            return contractTypes.Concat(valueTypes).Distinct().ToArray();
        });

        /// <summary>
        /// Gets the known types (signature of [ServiceKnownType(methodName, type)]).
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(System.Reflection.ICustomAttributeProvider provider)
        {
            return _KnownTypes.Value;
        }
    }
}
