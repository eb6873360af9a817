// Stand-in for the maker's Unified Agent host: its plugin manager (finds, creates, starts and stops plugins).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginLogging;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    internal class PluginManager : IPluginManager
    {
        private readonly Agent _Agent;
        private readonly IPluginLog _Log;
        private readonly List<LoadedPlugin> _Plugins = new List<LoadedPlugin>();

        private class LoadedPlugin
        {
            public Guid Id;
            public string Name;
            public object Instance;
            public List<Guid> Requires = new List<Guid>();
            public List<Type> Published = new List<Type>();
            public bool Started;
        }

        public PluginManager(Agent agent)
        {
            _Agent = agent;
            _Log = agent.CreateLog("PluginManager", typeof(PluginManager));
        }

        /// <summary>Loads each assembly of <paramref name="folder"/> matching a wildcard and creates its plugin classes.</summary>
        public void LoadPlugins(string folder, IEnumerable<string> wildcards)
        {
            var files = wildcards.SelectMany(w => Directory.GetFiles(folder, w)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var file in files)
            {
                Type[] types;
                try
                {
                    types = Load(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception e)
                {
                    _Log.Warn($"Skipping {file}: {e.Message}");
                    continue;
                }
                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract))
                {
                    var pluginAttribute = type.GetCustomAttribute<PluginAttribute>(false);
                    if (pluginAttribute == null || _Plugins.Any(p => p.Id == new Guid(pluginAttribute.Id)))
                    {
                        continue;
                    }
                    try
                    {
                        var ctor = type.GetConstructor(new[] { typeof(IAgent) });
                        var instance = ctor != null ? ctor.Invoke(new object[] { _Agent }) : Activator.CreateInstance(type);
                        var plugin = new LoadedPlugin { Id = new Guid(pluginAttribute.Id), Name = pluginAttribute.Name, Instance = instance };
                        plugin.Requires.AddRange(type.GetCustomAttributes<PluginRequiresAttribute>(false).Select(r => new Guid(r.Id)));
                        plugin.Published.AddRange(type.GetCustomAttributes<PublishedInterfaceAttribute>(false).Select(a => a.InterfaceType));
                        _Plugins.Add(plugin);
                        _Log.Info($"Loaded plugin {plugin.Name} {plugin.Id} from {Path.GetFileName(file)}");
                    }
                    catch (Exception e)
                    {
                        _Log.Error($"Unable to create plugin {type.FullName}: {e}");
                    }
                }
            }
        }

        /// <summary>The assembly of <paramref name="file"/>: the one of that identity already loaded, else loaded from the file.</summary>
        private static Assembly Load(string file)
        {
            var name = AssemblyName.GetAssemblyName(file).FullName;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name) ?? Assembly.LoadFrom(file);
        }

        /// <summary>Starts each plugin after the plugins it requires; a plugin whose requirement is missing is not started.</summary>
        public void StartPlugins()
        {
            foreach (var plugin in _Plugins.ToList())
            {
                Start(plugin, new HashSet<Guid>());
            }
        }

        private bool Start(LoadedPlugin plugin, HashSet<Guid> visiting)
        {
            if (plugin.Started)
            {
                return true;
            }
            if (!visiting.Add(plugin.Id))
            {
                _Log.Error($"Plugin {plugin.Name}: circular requirement");
                return false;
            }
            foreach (var id in plugin.Requires)
            {
                var required = _Plugins.FirstOrDefault(p => p.Id == id);
                if (required == null || !Start(required, visiting))
                {
                    _Log.Error($"Plugin {plugin.Name} not started: required plugin {id} is missing");
                    return false;
                }
            }
            try
            {
                (plugin.Instance as IFrameworkPlugin)?.OnStartPlugin();
                plugin.Started = true;
                _Log.Info($"Started plugin {plugin.Name}");
            }
            catch (Exception e)
            {
                _Log.Error($"Plugin {plugin.Name} failed to start: {e}");
            }
            return plugin.Started;
        }

        public void StopPlugins()
        {
            foreach (var plugin in Enumerable.Reverse(_Plugins).Where(p => p.Started))
            {
                try
                {
                    (plugin.Instance as IFrameworkPlugin)?.OnStopPlugin();
                }
                catch (Exception e)
                {
                    _Log.Error($"Plugin {plugin.Name} failed to stop: {e}");
                }
                plugin.Started = false;
            }
        }

        /// <summary>Finds a started plugin that publishes (or implements) <paramref name="type"/>.</summary>
        public object FindPluginByType(Type type)
        {
            return _Plugins.FirstOrDefault(p => p.Started && type.IsInstanceOfType(p.Instance))?.Instance;
        }

        /// <summary>Finds a started plugin of the config's PluginsToPublish that publishes <paramref name="interfaceType"/>.</summary>
        internal object FindPublished(Type interfaceType)
        {
            var toPublish = _Agent.Config.PluginsToPublish ?? new List<Guid>();
            return _Plugins.FirstOrDefault(p => p.Started && toPublish.Contains(p.Id) && p.Published.Contains(interfaceType))?.Instance;
        }
    }
}
