// Stand-in for the maker's Unified Agent host: the plugin contracts (Torritix.Client.Framework.Interfaces/.Common),
// the plugin annotations and the plugin log, with the members the plugins call.
using System;
using System.IO;
using Torritix.Client.Framework.Common.PluginLogging;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>Marker of a plugin class.</summary>
    public interface IBase
    {
    }

    /// <summary>A plugin that the agent starts and stops.</summary>
    public interface IFrameworkPlugin
    {
        void OnStartPlugin();

        void OnStopPlugin();
    }

    /// <summary>A plugin that describes itself.</summary>
    public interface IAgentPlugin
    {
        Common.AgentPluginInfo GetAgentPluginInfo();
    }

    /// <summary>The agent as a plugin sees it.</summary>
    public interface IAgent
    {
        IPluginManager PluginManager { get; }

        IPluginLog CreateLog(string name, Type type);
    }

    /// <summary>Finds the other plugins of the agent.</summary>
    public interface IPluginManager
    {
        object FindPluginByType(Type type);
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>What a plugin tells about itself.</summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }

        public Guid PluginGuid { get; set; }

        public string PluginVersion { get; set; }

        public string PluginApiVersion { get; set; }

        public string PluginDescription { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>Marks a plugin class with its id and name.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    /// <summary>Names a plugin that must be started before this one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
    }

    /// <summary>The publisher of a plugin.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PublisherAttribute : Attribute
    {
        public string Name { get; set; }

        public string Website { get; set; }

        public string Support { get; set; }
    }

    /// <summary>An interface the plugin publishes to callers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }
    }
}

namespace Torritix.Client.Framework.Common.PluginLogging
{
    /// <summary>A plugin's log.</summary>
    public interface IPluginLog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }

    /// <summary>Appends the lines of a plugin's log to the agent's log file.</summary>
    public class PluginLog : IPluginLog
    {
        private static readonly object _FileLock = new object();
        private readonly string _File;
        private readonly string _Name;

        public PluginLog(string file, string name, Type type)
        {
            _File = file;
            _Name = name ?? type?.Name;
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            try
            {
                lock (_FileLock)
                {
                    File.AppendAllText(_File, $"[{DateTime.Now:yy-MM-dd HH:mm:ss}] {{{_Name}->{level}}} {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
