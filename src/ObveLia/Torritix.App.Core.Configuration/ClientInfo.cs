using System.IO;

namespace Torritix.App.Core.Configuration
{
    /// <summary>Where the client keeps its files.</summary>
    public static class ClientInfo
    {
        /// <summary>The client's folder, relative to the machine's application data folder.</summary>
        public static readonly string RelativePath = Path.Combine("Torritix", "CommandUpdate");
    }
}
