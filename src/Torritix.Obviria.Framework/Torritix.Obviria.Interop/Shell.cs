using System.Text.RegularExpressions;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// shlwapi.dll path functions, written in managed code (the same answers on every host).
    /// </summary>
    public static class Shell
    {
        private static readonly Regex URL_SCHEME = new Regex(@"^[A-Za-z][A-Za-z0-9+.\-]+:", RegexOptions.Compiled);

        /// <summary>
        /// PathIsURL: true when the string starts with a URL scheme ("https:", "file:", …); a drive letter
        /// ("C:") is not a scheme.
        /// </summary>
        public static bool PathIsURL(string path)
        {
            return !string.IsNullOrEmpty(path) && URL_SCHEME.IsMatch(path);
        }
    }
}
