namespace Torritix.Obviria.Update.Verification
{
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.Verification;
    using System;

    /// <summary>
    /// Wraps Verification.VerificationProvider to allow all exceptions to be caught.
    /// </summary>
    public static class VerificationWrapper
    {
        /// <summary>
        /// Provides access to the logger for Torritix.Asimov.Update.Verification
        /// </summary>
        static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationWrapper));

        /// <summary>
        /// Safely determines whether or not the specified file is Torritix signed by returning false for all exceptions.
        /// </summary>
        public static bool SafeIsTorritixSigned(string path)
        {
            try
            {
                // An exception is logged as a warning and reported as false, so false means either
                // "not signed" or "check failed".
                return VerificationProvider.IsTorritixSigned(path);
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Safely determines whether or not the specified file is signed by a valid certificate authority.
        /// </summary>
        public static bool SafeIsSignedByValidCA(string path)
        {
            try
            {
                // Same mapping: any exception from the CA check becomes false.
                return VerificationProvider.IsSignedByValidCA(path);
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex.Message, ex);
            }
            return false;
        }
    }
}
