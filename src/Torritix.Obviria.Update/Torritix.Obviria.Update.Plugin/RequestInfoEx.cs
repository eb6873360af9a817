namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.Update.Custom;

    /// <summary>
    /// Provides extension methods for <see cref="RequestInfo" /> instances.
    /// </summary>
    static class RequestInfoEx
    {
        /// <summary>
        /// Converts the supplied <see cref="RequestInfo" /> instance to the appropriate internal representation.
        /// </summary>
        internal static ComponentRequestInfo ToComponentRequestInfo(this RequestInfo requestInfo)
        {
            // A new instance is built on every call, so the grouping is recomputed each time.
            return new ComponentRequestInfo(requestInfo);
        }
    }
}
