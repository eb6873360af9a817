using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>Gives the handler of one URI schema.</summary>
    public interface IUriPathHandlerFactory
    {
        IUriPathHandler GetUriPathHandler(string schema);
    }

    /// <summary>Handles the path of a URI (the method to call and its arguments).</summary>
    public interface IUriPathHandler
    {
        object Handle(Uri uri);
    }

    /// <summary>
    /// The client's protocol handler: binds a protocol name (e.g. "toasthandler") to the factory of the handlers of
    /// its schemas, and hands a URI of that protocol to its handler.
    /// </summary>
    public class UriHandler
    {
        private readonly Dictionary<string, IUriPathHandlerFactory> _bindings =
            new Dictionary<string, IUriPathHandlerFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Binds the protocol to the factory of its handlers.</summary>
        public void AddBinding(string protocol, IUriPathHandlerFactory factory)
        {
            if (string.IsNullOrWhiteSpace(protocol))
            {
                throw new ArgumentException("A protocol is required", nameof(protocol));
            }
            _bindings[protocol] = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>Hands protocol://schema/path to the handler of the schema bound to the protocol.</summary>
        public object Handle(Uri uri)
        {
            IUriPathHandlerFactory factory;
            if (uri == null || !_bindings.TryGetValue(uri.Scheme, out factory))
            {
                throw new ArgumentException("No handler is bound to '" + uri + "'", nameof(uri));
            }
            return factory.GetUriPathHandler(uri.Host).Handle(uri);
        }
    }
}
