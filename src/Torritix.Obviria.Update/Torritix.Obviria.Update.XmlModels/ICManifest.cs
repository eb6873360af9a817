/*
 * JSON model of an inventory collector manifest. It holds version and release data, a base
 * location and root directory, the root collector file, a diff file, and the core files, each with
 * a source, destination, size and hashes keyed by algorithm.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System.Collections.Generic;
    using Torritix.Obviria.Verification;

    using Newtonsoft.Json;

    using Newtonsoft.Json.Converters;

    public class ICManifest
    {
        public string HostExePath { get; set; }

        public string ICVersion { get; set; }

        public string ManifestVersion { get; set; }

        /// <summary>
        /// Written and read as the enum name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ReleaseType ReleaseType { get; set; }

        public string BaseLocation { get; set; }

        public string RootDir { get; set; }

        public CoreFile RootIC { get; set; }

        public CoreFile ICFilesDiff { get; set; }

        public List<CoreFile> CoreFiles { get; set; }
    }

    public class CoreFile
    {
        public string FileName { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public long Size { get; set; }

        public Dictionary<HashType, string> FileHash { get; set; }

        [JsonIgnore]
        public FileStatus FileStatus { get; set; }
    }
}
