using System;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Binding needs a service contract declares for its endpoint (read by <see cref="ModuleScanner"/>,
    /// applied by <see cref="BindingEndpointFactory"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    [Serializable]
    public sealed class BindingBehaviorAttribute : Attribute
    {
        /// <summary>
        /// Transfer mode of the endpoint (buffered by default; streamed for contracts that pass large streams).
        /// </summary>
        public TransferMode TransferMode { get; set; } = TransferMode.Buffered;
    }
}
