using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Adds a message inspector to the dispatcher of the endpoint it is added to.
    /// </summary>
    public class MessageInspectorBehavior : IEndpointBehavior
    {
        private readonly IDispatchMessageInspector _Inspector;

        public MessageInspectorBehavior(IDispatchMessageInspector inspector)
        {
            _Inspector = inspector ?? throw new ArgumentNullException(nameof(inspector));
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(_Inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
