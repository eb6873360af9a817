/*
 * Event argument type that takes an untyped value, casts it to Exception once in the constructor
 * and exposes it read-only. A null argument is stored as null, and any other non-Exception
 * argument throws InvalidCastException at construction.
 */
using System;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions
{
    #region Class ExceptionReachedEventArgs

    public sealed class ExceptionReachedEventArgs : EventArgs
    {
        private Exception _exception;
        public ExceptionReachedEventArgs(object original)
        {
            _exception = (Exception)original;
        }


        public Exception ExceptionDetails
        {
            get
            {
                return _exception;
            }
        }
    }

    #endregion
}
