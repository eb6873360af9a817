// Stand-in for an update plugin (a maker's IUpdatePlugin assembly registered under
// HKLM\SOFTWARE\TORRITIX\UpdatePlugins\<name> with the values Location and Group). The update service loads it in its
// own AppDomain (PluginManager, PluginContainer, EmbeddedPluginContainer) and asks it for updates, hands it the
// downloaded files and lets it install them.
// This plugin offers one update, "Torritix Test Plugin Update" 1.0.0: its one file is the payload that the plugin
// serves from its own folder (TestUpdatePayload.txt, fetched by the service through a file:// URI into the plugin
// download folder, SHA-256 checked). Installing it writes a marker file: the path in the environment variable
// TORRITIX_PLUGIN_MARKER, else "TestUpdatePlugin.installed" in the plugin download folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Stubs.TestUpdatePlugin
{
    /// <summary>
    /// The test update plugin.
    /// </summary>
    public sealed class TestUpdatePlugin : IUpdatePlugin
    {
        private const string PayloadFileName = "TestUpdatePayload.txt";
        private const string ReleaseId = "TSTPLG01";
        private static readonly Version PayloadVersion = new Version(1, 0, 0);

        private IUpdatePluginContext _Context;
        private ComponentRequestMetadata _Metadata;

        public Guid UniqueID => new Guid("5f0b7c2e-3d4a-4b6e-9a51-7e2c1d8f0a11");

        public string DisplayName => "Torritix Test Update Plugin";

        private static string PayloadPath => Path.Combine(Path.GetDirectoryName(typeof(TestUpdatePlugin).Assembly.Location), PayloadFileName);

        public Task<bool> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken)
        {
            _Context = context;
            return Task.FromResult(File.Exists(PayloadPath));
        }

        /// <summary>No manifest is needed: the plugin knows its one update.</summary>
        public Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(new RequestInfo(new List<RequestItemInfo>().AsReadOnly()));
        }

        /// <summary>The one file of the one update: the payload, to be fetched into the plugin download folder.</summary>
        public Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var payload = new FileInfo(PayloadPath);
            byte[] hash;
            using (var sha256 = SHA256.Create())
            using (var stream = payload.OpenRead())
            {
                hash = sha256.ComputeHash(stream);
            }

            _Metadata = _Metadata ?? new ComponentRequestMetadata(ReleaseId, new DateTime(2026, 1, 1), PayloadVersion, "Torritix Test Plugin Update",
                payload.Length, ComponentType.Application, Category.Application, Criticality.Recommended,
                "Test update offered by the test update plugin", null);
            var item = new RequestItemInfo(new Uri(payload.FullName), Path.Combine(_Context.DownloadPath, "TestUpdatePlugin", PayloadFileName),
                null, new Hash(Torritix.Obviria.Update.Custom.HashAlgorithmName.SHA256, hash), _Metadata, payload.Length);
            return Task.FromResult(new RequestInfo(new List<RequestItemInfo> { item }.AsReadOnly()));
        }

        /// <summary>Installs the update: every file the service hands over verified is recorded in the marker file.</summary>
        public Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var files = fileInfo.ResponseItemList.Where(item => item.State == ResponseState.Succeeded && File.Exists(item.FilePathName)).ToList();
            var state = files.Count > 0 && files.Count == fileInfo.ResponseItemList.Count ? UpdateState.Succeeded : UpdateState.Failed;
            if (state == UpdateState.Succeeded)
            {
                var marker = Environment.GetEnvironmentVariable("TORRITIX_PLUGIN_MARKER");
                if (string.IsNullOrEmpty(marker))
                {
                    marker = Path.Combine(_Context.DownloadPath, "TestUpdatePlugin.installed");
                }
                File.WriteAllLines(marker, files.Select(item => ReleaseId + " " + PayloadVersion + " " + item.FilePathName));
            }
            progress?.Report(new UpdateProgressInfo(_Metadata?.UniqueID ?? Guid.Empty, 1, 1, "Torritix Test Plugin Update", state, 1.0f));
            var result = new UpdateItemInfo(_Metadata?.UniqueID ?? Guid.Empty, state, "Torritix Test Plugin Update", PayloadVersion);
            return Task.FromResult(new UpdateInfo(false, new List<UpdateItemInfo> { result }.AsReadOnly()));
        }

        public Task CleanupAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
