using System;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions
{
    #region Class ExceptionReachedEventArgs

    public sealed class ExceptionReachedEventArgs : EventArgs
    {
        private Exception _exception;
        public ExceptionReachedEventArgs(object original)
        {
            _exception = original as Exception ?? (Exception)original?.GetType().GetProperty("Exception")?.GetValue(original);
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
